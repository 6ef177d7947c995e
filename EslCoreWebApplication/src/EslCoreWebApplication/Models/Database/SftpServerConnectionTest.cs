/*
 * Runs an SFTP connection check inside the constructor and exposes the outcome as read-only
 * properties. The steps run in order: host configured, key file present, connect, path present.
 * The first failing step sets Message and stops, so the flags for later steps stay false. Each
 * subclass only chooses which connection and path are checked. SftpServersStatusModel applies the
 * same host test without connecting.
 */
using Mivanix.EslControl;

namespace EslCoreWebApplication.Models.Database
{
    /// <summary>Connects to the SFTP server of a connection and tells how that went.</summary>
    public class SftpServerConnectionTest
    {
        public SftpServerConnectionTest(Connection connection, string path)
        {
            Connection = connection;
            Path = path;
            // A null connection or a null Ssh counts as not configured, so the code below always
            // has a non-null connection.Ssh.
            Configured = !string.IsNullOrWhiteSpace(connection?.Ssh?.Host);
            if (!Configured)
            {
                Message = "No SFTP server is configured.";
                return;
            }
            // The file check runs only when UseKeyFile is set; connections that don't use a key
            // file skip it.
            KeyFileMissing = connection.Ssh.UseKeyFile && !File.Exists(connection.Ssh.KeyFilePath);
            if (KeyFileMissing)
            {
                Message = "The key file " + connection.Ssh.KeyFilePath + " is missing.";
                return;
            }
            try
            {
                using var client = SftpHelper.GetSftpClient(connection, true);
                client.Connect();
                Connected = true;
                // A null or empty path counts as found. The template and backup tests pass null,
                // so for them a successful connect alone makes OK true.
                PathFound = string.IsNullOrEmpty(path) || client.Exists(path);
                Message = PathFound ? "Connection successful" : path + " was not found on the server.";
            }
            catch (Exception ex)
            {
                // If Connect throws, Connected stays false. If Exists throws, Connected is true
                // but PathFound is false. Either way OK is false and Message holds the exception
                // text.
                Message = ex.Message;
            }
        }

        public Connection Connection { get; }

        public string Path { get; }

        public bool Configured { get; }

        public bool KeyFileMissing { get; }

        public bool Connected { get; }

        public bool PathFound { get; }

        public string Message { get; }

        public bool OK => Connected && PathFound;
    }

    /// <summary>The SFTP server the product CSV comes from, and the file on it.</summary>
    public class DataSftpServerConnectionTest : SftpServerConnectionTest
    {
        public DataSftpServerConnectionTest(DatabaseSettings settings)
            : base(settings.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp ? settings.DataConnection : null, settings.Settings.Tables.Data)
        {
            // This is a snapshot taken at construction; later import errors don't change it.
            LastImportError = SftpHelper.LastImportError;
        }

        public string LastImportError { get; }
    }

    /// <summary>The SFTP server templates are fetched from.</summary>
    public class TemplateSftpServerConnectionTest : SftpServerConnectionTest
    {
        public TemplateSftpServerConnectionTest(Connection connection) : base(connection, null)
        {
        }
    }

    /// <summary>The SFTP server backups go to.</summary>
    public class BackupSftpServerConnectionTest : SftpServerConnectionTest
    {
        public BackupSftpServerConnectionTest(Connection connection) : base(connection, null)
        {
        }
    }

    /// <summary>Which of the data, template and backup connections use an SFTP server.</summary>
    public class SftpServersStatusModel
    {
        public SftpServersStatusModel(DatabaseSettings settings)
        {
            // Data follows the refresh method alone, while Template and Backup follow whether a
            // host is set.
            Data = settings.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp;
            Template = !string.IsNullOrWhiteSpace(settings.TemplateConnection?.Ssh?.Host);
            Backup = !string.IsNullOrWhiteSpace(settings.BackupConnection?.Ssh?.Host);
        }

        public bool Data { get; }

        public bool Template { get; }

        public bool Backup { get; }
    }
}
