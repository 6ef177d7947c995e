using Renci.SshNet;

namespace Mivanix.EslControl
{
    /// <summary>
    /// SFTP clients (SSH.NET) for the SSH part of a connection.
    /// </summary>
    public static partial class SftpHelper
    {
        /// <summary>
        /// A client (not connected) for the connection: password or key file login; with checkHostKey
        /// and VerifyHostKey set, the server's key must have the stored SHA-256 fingerprint.
        /// </summary>
        public static SftpClient GetSftpClient(Connection connection, bool checkHostKey)
        {
            Ssh ssh = connection?.Ssh ?? throw new ArgumentException("No SSH settings.");
            var methods = new List<AuthenticationMethod>();
            if (ssh.UseKeyFile && !string.IsNullOrEmpty(ssh.KeyFilePath))
            {
                methods.Add(new PrivateKeyAuthenticationMethod(ssh.UserName, string.IsNullOrEmpty(ssh.KeyFilePassword)
                    ? new PrivateKeyFile(ssh.KeyFilePath) : new PrivateKeyFile(ssh.KeyFilePath, ssh.KeyFilePassword)));
            }
            if (!string.IsNullOrEmpty(ssh.Password))
            {
                methods.Add(new PasswordAuthenticationMethod(ssh.UserName, ssh.Password));
            }
            var client = new SftpClient(new ConnectionInfo(ssh.Host, ssh.Port, ssh.UserName, methods.ToArray()));
            if (checkHostKey && ssh.VerifyHostKey)
            {
                client.HostKeyReceived += (_, e) => e.CanTrust = Normalize(e.FingerPrintSHA256) == Normalize(ssh.HostKeyFingerprint);
            }
            return client;
        }

        private static string Normalize(string fingerprint) => (fingerprint ?? "").Trim().Replace("SHA256:", "").TrimEnd('=');

        /// <summary>Connects and lists the root folder; false with the reason when that fails.</summary>
        public static bool TestConnection(Connection connection, out string message)
        {
            try
            {
                using SftpClient client = GetSftpClient(connection, true);
                client.Connect();
                client.ListDirectory("");
                message = "";
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }
    }
}
