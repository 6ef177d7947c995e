using Renci.SshNet;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The SFTP servers of the connections (data, templates, backups) through SSH.NET.
    /// </summary>
    public static partial class SftpHelper
    {
        /// <summary>True when the latest imported product file was rejected.</summary>
        public static bool LastImportRejected { get; internal set; }

        /// <summary>
        /// An unconnected client for the SSH part of connection: a key file (with its pass phrase) when
        /// UseKeyFile, else the password. With checkHostKey and VerifyHostKey set, the server's key must
        /// have the fingerprint HostKeyFingerprint (SHA256 base64, with or without "SHA256:", or MD5 hex).
        /// </summary>
        public static SftpClient GetSftpClient(Connection connection, bool checkHostKey)
        {
            Ssh ssh = connection.Ssh;
            AuthenticationMethod auth = ssh.UseKeyFile
                ? new PrivateKeyAuthenticationMethod(ssh.UserName, string.IsNullOrEmpty(ssh.KeyFilePassword)
                    ? new PrivateKeyFile(ssh.KeyFilePath) : new PrivateKeyFile(ssh.KeyFilePath, ssh.KeyFilePassword))
                : new PasswordAuthenticationMethod(ssh.UserName, ssh.Password ?? "");
            SftpClient client = new SftpClient(new ConnectionInfo(ssh.Host, ssh.Port, ssh.UserName, auth) { Timeout = TimeSpan.FromSeconds(15) });
            if (checkHostKey && ssh.VerifyHostKey)
            {
                string expected = (ssh.HostKeyFingerprint ?? "").Trim();
                client.HostKeyReceived += (sender, e) => e.CanTrust =
                    string.Equals(expected.Replace("SHA256:", "").TrimEnd('='), e.FingerPrintSHA256.TrimEnd('='), StringComparison.Ordinal)
                    || string.Equals(expected.Replace("MD5:", "").Replace(":", ""), e.FingerPrintMD5.Replace(":", ""), StringComparison.OrdinalIgnoreCase);
            }
            return client;
        }

        /// <summary>
        /// Connects to the SFTP server of connection and lists its home folder; false with the reason when that fails.
        /// </summary>
        public static bool TestConnection(Connection connection, out string message)
        {
            try
            {
                using SftpClient client = GetSftpClient(connection, true);
                client.Connect();
                client.ListDirectory(".");
                message = "Connection successful";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The remote path of fileName in folder (SFTP paths use '/').
        /// </summary>
        public static string CombineRemotePath(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return fileName;
            }
            return folder.TrimEnd('/') + "/" + fileName.TrimStart('/');
        }
    }
}
