using System.Data;
using System.Data.Common;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Oracle.ManagedDataAccess.Client;
using Renci.SshNet;
using Microsoft.Extensions.Primitives;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The system database on the logging connection: users, roles and logs. Opened (and its tables
    /// created at first start) by EslController.Start; values always go in as parameters.
    /// </summary>
    public static partial class DatabaseHelper
    {
        public const string UsersTable = "USERS";
        public const string RolesTable = "ROLES";
        private static readonly object DbLock = new();

        /// <summary>True once the system tables could be opened.</summary>
        public static bool SystemDatabaseOpen { get; private set; }

        /// <summary>
        /// The ADO.NET connection of a connection profile, by how it connects (SqlConnectionFormat): SQL Server,
        /// Oracle, ODBC (Generic too; the driver by the SqlFormat dialect) or SQLite, a file under the data
        /// root named after its database (the logging connection's default "esl" is esl.db).
        /// </summary>
        private static DbConnection CreateConnection(Connection connection, string host, int port)
        {
            Sql sql = connection.Sql;
            switch (sql.SqlConnectionFormat)
            {
                case DBaseType.SQLite:
                    string file = Path.HasExtension(sql.Database) ? sql.Database : sql.Database + ".db";
                    return new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(PathHelper.GetPersistentDataRoot(), file) }.ToString());
                case DBaseType.SQLServer:
                    return new SqlConnection(new SqlConnectionStringBuilder
                    {
                        DataSource = port > 0 ? host + "," + port : host, InitialCatalog = sql.Database, UserID = sql.UserName,
                        Password = sql.Password ?? "", TrustServerCertificate = true, ConnectTimeout = 10,
                        Pooling = sql.ConnectionMethod != ConnectionMethod.OverSSH
                    }.ToString());
                case DBaseType.Oracle:
                    return new OracleConnection(new OracleConnectionStringBuilder
                    {
                        DataSource = host + ":" + (port > 0 ? port : 1521) + "/" + sql.Database, UserID = sql.UserName, Password = sql.Password ?? "", ConnectionTimeout = 10,
                        Pooling = sql.ConnectionMethod != ConnectionMethod.OverSSH
                    }.ToString());
                case DBaseType.ODBC:
                case DBaseType.Generic:
                    var odbc = new OdbcConnectionStringBuilder { Driver = OdbcDriver(sql.SqlFormat) };
                    odbc["Server"] = host;
                    if (port > 0)
                    {
                        odbc["Port"] = port;
                    }
                    odbc["Database"] = sql.Database;
                    odbc["Uid"] = sql.UserName;
                    odbc["Pwd"] = sql.Password ?? "";
                    if (Dialect(sql) == DBaseType.Generic)
                    {
                        odbc["InitStmt"] = "SET sql_mode = CONCAT(@@sql_mode, ',ANSI_QUOTES')";
                    }
                    return new OdbcConnection(odbc.ToString());
                default:
                    throw new NotSupportedException("No database provider for " + sql.SqlConnectionFormat);
            }
        }

        /// <summary>The ODBC driver of a dialect; a generic source is a MariaDB/MySQL server.</summary>
        private static string OdbcDriver(DBaseType format)
        {
            return format switch
            {
                DBaseType.SQLServer => "ODBC Driver 18 for SQL Server",
                DBaseType.Oracle => "Oracle",
                DBaseType.Db2 => "Db2",
                DBaseType.SQLite => "SQLite3",
                _ => "MariaDB Unicode"
            };
        }

        /// <summary>The SQL dialect of a connection: SqlFormat over ODBC, else how it connects.</summary>
        private static DBaseType Dialect(Sql sql)
        {
            DBaseType dialect = sql.SqlConnectionFormat == DBaseType.ODBC || sql.SqlConnectionFormat == DBaseType.Generic ? sql.SqlFormat : sql.SqlConnectionFormat;
            return dialect == DBaseType.None || dialect == DBaseType.ODBC ? DBaseType.Generic : dialect;
        }

        /// <summary>
        /// Opens a connection. Over SSH the SQL server (Sql.Host and the port as entered, as seen from the SSH
        /// server) is reached through a local port forwarded by the SSH server of the connection, closed with it.
        /// </summary>
        public static DbConnection OpenConnection(Connection connection)
        {
            Sql sql = connection.Sql;
            string host = string.IsNullOrWhiteSpace(sql.Host) ? "127.0.0.1" : sql.Host;
            SshClient ssh = null;
            DbConnection opened = null;
            try
            {
                if (sql.ConnectionMethod == ConnectionMethod.OverSSH && sql.SqlConnectionFormat != DBaseType.SQLite)
                {
                    ssh = OpenTunnel(connection, host, sql.InitPort > 0 ? sql.InitPort : DefaultPort(Dialect(sql)), out int local);
                    opened = CreateConnection(connection, "127.0.0.1", local);
                    SshClient tunnel = ssh;
                    opened.Disposed += (sender, e) => tunnel.Dispose();
                }
                else
                {
                    opened = CreateConnection(connection, host, sql.Port > 0 ? sql.Port : sql.InitPort);
                }
                opened.Open();
            }
            catch
            {
                opened?.Dispose();
                ssh?.Dispose();
                throw;
            }
            return opened;
        }

        private static int DefaultPort(DBaseType dialect)
        {
            return dialect switch { DBaseType.SQLServer => 1433, DBaseType.Oracle => 1521, DBaseType.Db2 => 50000, _ => 3306 };
        }

        /// <summary>Connects to the SSH server of connection (its host key checked) and forwards a free local port to host:port.</summary>
        private static SshClient OpenTunnel(Connection connection, string host, int port, out int local)
        {
            using SftpClient settings = SftpHelper.GetSftpClient(connection, false);
            var ssh = new SshClient(settings.ConnectionInfo);
            Ssh known = connection.Ssh;
            if (known.VerifyHostKey)
            {
                string expected = (known.HostKeyFingerprint ?? "").Trim();
                ssh.HostKeyReceived += (sender, e) => e.CanTrust =
                    string.Equals(expected.Replace("SHA256:", "").TrimEnd('='), e.FingerPrintSHA256.TrimEnd('='), StringComparison.Ordinal)
                    || string.Equals(expected.Replace("MD5:", "").Replace(":", ""), e.FingerPrintMD5.Replace(":", ""), StringComparison.OrdinalIgnoreCase);
            }
            try
            {
                ssh.Connect();
                var forwarded = new ForwardedPortLocal("127.0.0.1", 0, host, (uint)port);
                ssh.AddForwardedPort(forwarded);
                forwarded.Start();
                local = (int)forwarded.BoundPort;
                return ssh;
            }
            catch
            {
                ssh.Dispose();
                throw;
            }
        }

        public static DbConnection OpenLoggingConnection()
        {
            return OpenConnection(DatabaseSettings.Default.LoggingConnection);
        }

        /// <summary>
        /// Opens the system database, creates the missing system tables, adds a column for every
        /// permission that is new since the roles table was made (left NULL, so admin roles hold
        /// it), seeds the roles of a new system and loads the account tables.
        /// </summary>
        public static void OpenSystemDatabase()
        {
            SystemDatabaseOpen = false;
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS USERS (USER TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, PASSWORD TEXT, PERMISSIONS INTEGER NOT NULL DEFAULT 0, " +
                "ROLE TEXT, IMG BLOB, APIKEYHASH TEXT, STATUS TEXT, LANGUAGE TEXT, AUTOUPDATE INTEGER, COLORBLIND INTEGER)");
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ROLES (ROLE TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, HIERARCHY INTEGER NOT NULL DEFAULT 0)");
            LogTableHelper.CreateLogTables();
            CalendarTableHelper.CreateTable();
            DataTable roles = Query("SELECT * FROM ROLES");
            foreach (string permission in Enum.GetValues<Permission>().Distinct().Select(p => p.ToString()).Where(p => !roles.Columns.Contains(p)))
            {
                ExecuteNonQuery("ALTER TABLE ROLES ADD COLUMN " + Quote(permission) + " INTEGER");
            }
            if (roles.Rows.Count == 0)
            {
                SeedRoles();
            }
            EventActionHelper.CreateEventActionTable();
            LinkTableHelper.CreateTable();
            SystemDatabaseOpen = true;
            TableHelper.ReloadAccounts();
            ReadStatusTables();
            LinkTableHelper.ReloadLinks(true);
        }

        /// <summary>
        /// Makes the log and status tables that are missing on the logging connection and reads the
        /// label status table into TableHelper.LabelStatus.
        /// </summary>
        public static void ReadStatusTables()
        {
            LogTableHelper.CreateLogTables();
            TableHelper.ReloadLabelStatus();
        }

        /// <summary>
        /// The roles of a new system: Admin (every right) and User (daily work on labels).
        /// </summary>
        private static void SeedRoles()
        {
            ExecuteNonQuery("INSERT INTO ROLES (ROLE, HIERARCHY, \"Admin\") VALUES (@p0, 0, 1)", "Admin");
            Permission[] user = { Permission.Account, Permission.GATEWAY_ACCESS_DASHBOARD, Permission.ChangeOwnPasswordEqual, Permission.ManageESL,
                Permission.FIND, Permission.LINK, Permission.UNLINK, Permission.ViewProducts, Permission.DisplayTemplates, Permission.ViewPage };
            ExecuteNonQuery("INSERT INTO ROLES (ROLE, HIERARCHY, \"Admin\", " + string.Join(", ", user.Select(p => Quote(p.ToString()))) +
                ") VALUES (@p0, 1, 0" + string.Concat(user.Select(p => ", 1")) + ")", "User");
        }

        public static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Runs a statement on the logging connection; values bind to @p0, @p1, ...
        /// </summary>
        public static int ExecuteNonQuery(string sql, params object[] values)
        {
            lock (DbLock)
            {
                using DbConnection connection = OpenLoggingConnection();
                using DbCommand command = CreateCommand(connection, sql, values);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads a query on the logging connection into a table.
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            lock (DbLock)
            {
                using DbConnection connection = OpenLoggingConnection();
                using DbCommand command = CreateCommand(connection, sql, values);
                using DbDataReader reader = command.ExecuteReader();
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// Reads a query on a connection into a table; values bind to @p0, @p1, ...
        /// </summary>
        public static DataTable Query(Connection connection, string sql, params object[] values)
        {
            using DbConnection opened = OpenConnection(connection);
            using DbCommand command = CreateCommand(opened, sql, values);
            using DbDataReader reader = command.ExecuteReader();
            var table = new DataTable();
            table.Load(reader);
            return table;
        }

        /// <summary>
        /// Reads a table (the given columns, rows matching the where clause if any, at most limit
        /// rows unless limit is negative) of a connection.
        /// </summary>
        public static DataTable GetSqlTable(string table, string columns, string where, int limit, Connection connection)
        {
            DBaseType dialect = Dialect(connection.Sql);
            string sql = "SELECT " + (limit >= 0 && dialect == DBaseType.SQLServer ? "TOP " + limit + " " : "") + (string.IsNullOrWhiteSpace(columns) ? "*" : columns) + " FROM " + Quote(table) +
                (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where) +
                (limit < 0 || dialect == DBaseType.SQLServer ? "" : dialect == DBaseType.Oracle ? " FETCH FIRST " + limit + " ROWS ONLY" : " LIMIT " + limit);
            using DbConnection opened = OpenConnection(connection);
            using DbCommand command = CreateCommand(opened, sql, Array.Empty<object>());
            using DbDataReader reader = command.ExecuteReader();
            var result = new DataTable(table);
            result.Load(reader);
            return result;
        }

        public static bool TableExists(string table, Connection connection)
        {
            using DbConnection opened = OpenConnection(connection);
            string sql = Dialect(connection.Sql) switch
            {
                DBaseType.SQLite => "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE",
                DBaseType.Oracle => "SELECT COUNT(*) FROM ALL_TABLES WHERE TABLE_NAME = @p0",
                _ => "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @p0"
            };
            using DbCommand command = CreateCommand(opened, sql, new object[] { table });
            return Convert.ToInt64(command.ExecuteScalar()) > 0;
        }

        /// <summary>The number of triggers on a table of a connection.</summary>
        public static int TriggerCount(string table, Connection connection)
        {
            using DbConnection opened = OpenConnection(connection);
            string sql = Dialect(connection.Sql) switch
            {
                DBaseType.SQLite => "SELECT COUNT(*) FROM sqlite_master WHERE type = 'trigger' AND tbl_name = @p0 COLLATE NOCASE",
                DBaseType.SQLServer => "SELECT COUNT(*) FROM sys.triggers WHERE parent_id = OBJECT_ID(@p0)",
                DBaseType.Oracle => "SELECT COUNT(*) FROM ALL_TRIGGERS WHERE TABLE_NAME = @p0",
                _ => "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TRIGGERS WHERE EVENT_OBJECT_TABLE = @p0"
            };
            using DbCommand command = CreateCommand(opened, sql, new object[] { table });
            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>True while the product synchronisation is paused.</summary>
        public static bool Paused
        {
            get { return EslDatabaseWatcher.Paused; }
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (connection is OdbcConnection)
            {
                if (connection.ConnectionString.Contains("MariaDB", StringComparison.OrdinalIgnoreCase))
                {
                    sql = ToMariaDb(sql);
                }
                // ODBC binds by position: each @pN becomes a ? with its value in order of appearance
                var order = new List<int>();
                command.CommandText = Regex.Replace(sql, @"@p(\d+)", m => { order.Add(int.Parse(m.Groups[1].Value)); return "?"; });
                foreach (int i in order)
                {
                    command.Parameters.Add(new OdbcParameter("p" + i, values[i] ?? DBNull.Value));
                }
                return command;
            }
            if (command is OracleCommand oracle)
            {
                oracle.BindByName = true;
                command.CommandText = Regex.Replace(sql, @"@p(\d+)", ":p$1");
            }
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (command is OracleCommand ? "p" : "@p") + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// The system tables' SQL (written for SQLite) as MariaDB takes it, for system tables kept on a MariaDB server:
        /// text keys become VARCHAR(255), AUTOINCREMENT AUTO_INCREMENT, BLOB LONGBLOB, CAST AS TEXT CAST AS CHAR; NOCASE
        /// collations and the rowid go (MariaDB compares case-insensitively), and the reserved words CHANGE and SIGNAL are quoted.
        /// </summary>
        private static string ToMariaDb(string sql)
        {
            sql = Regex.Replace(sql, @"\bTEXT NOT NULL PRIMARY KEY", "VARCHAR(255) NOT NULL PRIMARY KEY");
            sql = Regex.Replace(sql, @"\b(MAC|ID|UID) TEXT NOT NULL\b", "$1 VARCHAR(255) NOT NULL");
            sql = sql.Replace(" COLLATE NOCASE", "").Replace("AUTOINCREMENT", "AUTO_INCREMENT").Replace(" AS TEXT)", " AS CHAR)").Replace(" BLOB", " LONGBLOB").Replace("ESCAPE '\\'", "ESCAPE '\\\\'");
            sql = Regex.Replace(Regex.Replace(sql, @", rowid (ASC|DESC)", ""), @"ORDER BY rowid (ASC|DESC)", "ORDER BY 1 $1");
            return Regex.Replace(sql, @"(?<![""\w])(CHANGE|SIGNAL)(?![""\w])", "\"$1\"");
        }

        /// <summary>
        /// Writes one row of a table on the logging connection: inserted, updated (found by its
        /// original key) or deleted, by the table's primary key.
        /// </summary>
        public static void UpdateData(string table, DataRow row, DataRowState state)
        {
            lock (DbLock)
            {
                using DbConnection connection = OpenLoggingConnection();
                UpdateData(connection, null, table, row, state);
            }
        }

        /// <summary>
        /// UpdateData on an open connection (of any source), within the transaction if one is given.
        /// </summary>
        public static void UpdateData(DbConnection connection, DbTransaction transaction, string table, DataRow row, DataRowState state)
        {
            DataColumn[] key = row.Table.PrimaryKey;
            DataRowVersion keyVersion = row.HasVersion(DataRowVersion.Original) ? DataRowVersion.Original : DataRowVersion.Current;
            string where = string.Join(" AND ", key.Select((c, i) => Quote(c.ColumnName) + " = @p" + i));
            List<object> values = key.Select(c => row[c, keyVersion]).ToList();
            List<DataColumn> columns = row.Table.Columns.Cast<DataColumn>().ToList();
            string sql = null;
            switch (state)
            {
                case DataRowState.Added:
                    sql = "INSERT INTO " + Quote(table) + " (" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) + ") VALUES (" +
                        string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                    values = columns.Select(c => row[c]).ToList();
                    break;
                case DataRowState.Modified:
                    values.AddRange(columns.Select(c => row[c]));
                    sql = "UPDATE " + Quote(table) + " SET " + string.Join(", ", columns.Select((c, i) => Quote(c.ColumnName) + " = @p" + (key.Length + i))) +
                        " WHERE " + where;
                    break;
                case DataRowState.Deleted:
                    sql = "DELETE FROM " + Quote(table) + " WHERE " + where;
                    break;
            }
            if (sql != null)
            {
                using DbCommand command = CreateCommand(connection, sql, values.ToArray());
                command.Transaction = transaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the rows of a table (no header line) as CSV with the field separator of the
        /// database settings; values in invariant culture.
        /// </summary>
        public static void CreateCSVFile(DataTable table, string path)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = DatabaseSettings.Default.Settings.FieldSeparatorChar.ToString() };
            using var writer = new StreamWriter(path);
            using var csv = new CsvWriter(writer, config);
            foreach (DataRow row in table.Rows)
            {
                foreach (object value in row.ItemArray)
                {
                    csv.WriteField(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                csv.NextRecord();
            }
        }

        /// <summary>
        /// Reads a yes/no value as the databases store it: 0/1, true/false, "Y"/"N", "1"/"0".
        /// </summary>
        public static bool ReadDatabaseBool(object value)
        {
            switch (value)
            {
                case null:
                case DBNull:
                    return false;
                case bool b:
                    return b;
                case string s:
                    s = s.Trim();
                    return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("y", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
                default:
                    return Convert.ToDecimal(value) != 0;
            }
        }

        /// <summary>
        /// The user that owns the API key sent in a request header (exactly one value), or null.
        /// </summary>
        public static string RetrieveApiUserName(StringValues apiKey, out DataRow user)
        {
            user = null;
            return apiKey.Count == 1 ? AccountTableHelper.RetrieveApiUserName(apiKey[0], out user) : null;
        }
    }
}
