using Mivanix.EslControl;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The SFTP wizard's state as the pages send it: the server, the password (encrypted with the
    /// settings key), the chosen folder and the fetch interval.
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
            Password = (connection?.Ssh?.Password ?? "").ToSecureString().EncryptString();
        }

        public string Hostname { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }
        public int? IntervalValue { get; set; }
        public TemplateHelper.IntervalUnits? IntervalUnit { get; set; }
    }
}
