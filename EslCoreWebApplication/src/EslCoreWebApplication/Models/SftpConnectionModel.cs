using Mivanix.EslControl;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// An SFTP server as the SFTP wizards post it back: the login (password encrypted with the
    /// settings key), the folder chosen and the interval of the periodic job.
    /// </summary>
    public class SftpConnectionModel
    {
        public SftpConnectionModel()
        {
        }

        public SftpConnectionModel(Connection connection)
        {
            Hostname = connection?.Ssh?.Host;
            Port = connection?.Ssh?.Port ?? 22;
            Username = connection?.Ssh?.UserName;
            Password = SecureStringExt.EncryptString((connection?.Ssh?.Password ?? "").ToSecureString());
        }

        public string Hostname { get; set; }

        public int Port { get; set; } = 22;

        public string Username { get; set; }

        public string Password { get; set; }

        public string Path { get; set; }

        public int? IntervalValue { get; set; }

        public TemplateHelper.IntervalUnits? IntervalUnit { get; set; }
    }
}
