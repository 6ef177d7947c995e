namespace Mivanix.EslControl
{
    /// <summary>
    /// Where the data lives: the product source (DataConnection), the system tables (LoggingConnection,
    /// by default the local SQLite database "esl", file esl.db under the data root), the SFTP servers of
    /// templates and backups, and the product-table settings. Saved as JSON under the data root; Test
    /// holds the copy the database wizard works on.
    /// </summary>
    public class DatabaseSettings
    {
        public const string FileName = "databasesettings.json";

        public static DatabaseSettings Default { get; set; } = new DatabaseSettings();

        public static DatabaseSettings Test { get; set; } = new DatabaseSettings();

        public static string FilePath
        {
            get { return Path.Combine(PathHelper.GetPersistentDataRoot(), FileName); }
        }

        public Connection DataConnection { get; set; } = new Connection();

        public Connection LoggingConnection { get; set; } = new Connection
        {
            Sql = new Sql { SqlFormat = DBaseType.SQLite, SqlConnectionFormat = DBaseType.SQLite, Database = "esl" }
        };

        public Connection TemplateConnection { get; set; }

        public Connection BackupConnection { get; set; }

        public DbConfig Settings { get; set; } = new DbConfig();

        public static DatabaseSettings FromJson(string json)
        {
            return Serialize.FromJson<DatabaseSettings>(json);
        }

        public void Save()
        {
            Serialize.ToFile(FilePath, this);
        }

        /// <summary>
        /// Reads the saved file into Default; without a file Default has the first-start defaults.
        /// </summary>
        public static void Load()
        {
            Default = Serialize.FromFile<DatabaseSettings>(FilePath) ?? new DatabaseSettings();
        }
    }
}
