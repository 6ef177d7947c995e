using System.Data;
using System.Data.Common;
using Mivanix.EslControl.Properties;
using Renci.SshNet;

namespace Mivanix.EslControl
{
    public static partial class ProductTableHelper
    {
        /// <summary>The column of the staging table that says what a row does to the product table: U (insert or update) or D (delete).</summary>
        public const string StagingActionColumn = "ESL_ACTION";

        private static DataTable _localChanges;
        private static DataTable _localShadow;

        /// <summary>The product file of an uploaded CSV source.</summary>
        public static string CsvSourcePath
        {
            get { return Path.Combine(Settings.Default.NormalizedOutputFolder, "dbase.csv"); }
        }

        /// <summary>The rows of the local change table, read again after being set to null.</summary>
        public static DataTable LocalChangesDataTable
        {
            get
            {
                if (_localChanges == null)
                {
                    CreateLocalChangesTable();
                    _localChanges = DatabaseHelper.Query("SELECT * FROM " + LocalChangesTable);
                }
                return _localChanges;
            }
            set { _localChanges = value; }
        }

        /// <summary>The source rows as they were before their first local change, by product key; read again after being set to null.</summary>
        public static DataTable LocalShadowDataTable
        {
            get
            {
                if (_localShadow == null)
                {
                    CreateLocalChangesTable();
                    DataTable shadow = DatabaseHelper.Query("SELECT PRODUCTKEY, SHADOW FROM " + LocalChangesTable);
                    shadow.PrimaryKey = new[] { shadow.Columns[0] };
                    _localShadow = shadow;
                }
                return _localShadow;
            }
            set { _localShadow = value; }
        }

        /// <summary>Drops the local changes made to a read-only source.</summary>
        public static void DeleteLocalTables()
        {
            DatabaseHelper.ExecuteNonQuery("DROP TABLE IF EXISTS " + LocalChangesTable);
            LocalChangesDataTable = LocalShadowDataTable = null;
        }

        /// <summary>Empties the loaded product table (the source changes).</summary>
        public static void ClearProductsTable()
        {
            lock (DataTableLockObject)
            {
                TableHelper.Products = null;
                IndexedIDs = null;
            }
            ProductSyncResult.Latest = new ProductSyncResult();
            ProductTableReset?.Invoke();
        }

        /// <summary>Null when the source other than SQL can be read (without reading it), else why not.</summary>
        private static string CheckFileSource(DatabaseSettings settings)
        {
            switch (settings.Settings.Data.RefreshMethod)
            {
                case DataRefreshMethod.Disabled:
                case null:
                    return null;
                case DataRefreshMethod.Csv:
                    return File.Exists(CsvSourcePath) ? null : "The product file " + CsvSourcePath + " does not exist.";
                case DataRefreshMethod.Sftp:
                    return SftpHelper.TestConnection(settings.DataConnection, out string message) ? null : message;
                case DataRefreshMethod.Api:
                    return string.IsNullOrWhiteSpace(settings.DataConnection?.ApiCsv?.Url) ? "No address of the CSV is set." : null;
                default:
                    return "No product data source is configured.";
            }
        }

        /// <summary>
        /// The product table of a CSV source: the uploaded file, the file on the SFTP server (kept when
        /// unchanged since its latest import) or the answer of the HTTP API. Null when it cannot be read or
        /// is rejected (SftpHelper.LastImportError tells why).
        /// </summary>
        private static DataTable ReadFileSource(DatabaseSettings settings)
        {
            Data data = settings.Settings.Data;
            string path = CsvSourcePath;
            string temp = null;
            SftpHelper.LastImportRejected = false;
            SftpHelper.LastImportError = null;
            try
            {
                if (data.RefreshMethod == DataRefreshMethod.Disabled)
                {
                    SftpHelper.LastImportError = "The product data is not read from a source (manual / CMS mode).";
                    return null;
                }
                if (data.RefreshMethod == DataRefreshMethod.Sftp)
                {
                    using SftpClient client = SftpHelper.GetSftpClient(settings.DataConnection, true);
                    client.Connect();
                    DateTime changed = client.GetLastWriteTimeUtc(settings.Settings.Tables.Data);
                    if (changed == SftpHelper.LatestDbaseDownload && TableHelper.Products != null)
                    {
                        return TableHelper.Products;
                    }
                    temp = path = Path.Combine(Settings.GetTempPath(), "sftp_" + Guid.NewGuid().ToString("N") + ".csv");
                    using (var file = File.Create(temp))
                    {
                        SftpHelper.DownloadFile(client, settings.Settings.Tables.Data, file);
                    }
                    DataTable read = ReadCsvSource(settings, path, true);
                    SftpHelper.LatestDbaseDownload = changed;
                    return read;
                }
                if (data.RefreshMethod == DataRefreshMethod.Api)
                {
                    string text = ApiCsvHelper.Download(out string error);
                    if (text == null)
                    {
                        SftpHelper.LastImportError = error;
                        return null;
                    }
                    temp = path = Path.Combine(Settings.GetTempPath(), "api_" + Guid.NewGuid().ToString("N") + ".csv");
                    File.WriteAllText(temp, text);
                }
                return ReadCsvSource(settings, path, false);
            }
            catch (Exception ex) when (ex is FormatException or ConstraintException)
            {
                SftpHelper.LastImportRejected = true;
                SftpHelper.LastImportError = "The product file was rejected: " + ex.Message;
                EslController.LogException(SftpHelper.LastImportError);
                return null;
            }
            catch (Exception ex)
            {
                SftpHelper.LastImportError = ex.Message;
                EslController.LogException("Reading the product file failed: " + ex.Message);
                return null;
            }
            finally
            {
                if (temp != null)
                {
                    File.Delete(temp);
                }
            }
        }

        private static DataTable ReadCsvSource(DatabaseSettings settings, string path, bool sftp)
        {
            Data data = settings.Settings.Data;
            return DatabaseHelper.LoadCsvDataTable(path, settings.Settings.Tables.Data, settings.Settings.FieldSeparatorChar, data.PrimaryKey,
                data.Columns.DisplayNames, data.Columns.ParsedNames, sftp && data.RequireCsvHeader, sftp && data.StrictCsvValidation, data.Columns.Id).Table;
        }

        /// <summary>
        /// Makes the staging table of the product table (DataStaging): its columns with StagingActionColumn
        /// after them, and no rows.
        /// </summary>
        public static void CreateProductStagingTable(DatabaseSettings settings, Connection connection)
        {
            string product = DatabaseHelper.Quote(settings.Settings.Tables.Data);
            string staging = DatabaseHelper.Quote(settings.Settings.Tables.DataStaging);
            using DbConnection opened = DatabaseHelper.OpenConnection(connection);
            Execute(opened, connection.Sql.SqlFormat == DBaseType.SQLServer
                ? "SELECT * INTO " + staging + " FROM " + product + " WHERE 1 = 0"
                : "CREATE TABLE " + staging + " AS SELECT * FROM " + product + " WHERE 1 = 0");
            Execute(opened, "ALTER TABLE " + staging + " ADD " + DatabaseHelper.Quote(StagingActionColumn) + " CHAR(1)");
        }

        /// <summary>
        /// Makes the trigger that carries each row written to the staging table over to the product table:
        /// an ESL_ACTION of D deletes the product with its key, any other replaces (or adds) it.
        /// </summary>
        public static void CreateProductTableTriggers(Connection connection, DatabaseSettings settings, DataTable stagingTable)
        {
            string product = DatabaseHelper.Quote(settings.Settings.Tables.Data);
            string staging = DatabaseHelper.Quote(settings.Settings.Tables.DataStaging);
            string action = "NEW." + DatabaseHelper.Quote(StagingActionColumn);
            string[] columns = stagingTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != StagingActionColumn).Select(DatabaseHelper.Quote).ToArray();
            string key = string.Join(" AND ", settings.Settings.Data.PrimaryKey.Select(k => product + "." + DatabaseHelper.Quote(k) + " = NEW." + DatabaseHelper.Quote(k)));
            string name = DatabaseHelper.Quote(settings.Settings.Tables.DataStaging + "_apply");
            string body = "DELETE FROM " + product + " WHERE " + action + " = 'D' AND " + key + "; " +
                (connection.Sql.SqlFormat == DBaseType.SQLite ? "INSERT OR REPLACE INTO " : "REPLACE INTO ") + product + " (" + string.Join(", ", columns) + ") SELECT " +
                string.Join(", ", columns.Select(c => "NEW." + c)) + (connection.Sql.SqlFormat == DBaseType.SQLite ? "" : " FROM DUAL") + " WHERE " + action + " <> 'D'; ";
            string sql = connection.Sql.SqlFormat switch
            {
                DBaseType.SQLite => "CREATE TRIGGER " + name + " AFTER INSERT ON " + staging + " BEGIN " + body + "END",
                // MariaDB's ODBC driver takes a compound body for several statements (and crashes) unless it starts as CREATE DEFINER
                DBaseType.Generic or DBaseType.None or DBaseType.ODBC => "CREATE DEFINER = CURRENT_USER TRIGGER " + name + " AFTER INSERT ON " + staging + " FOR EACH ROW BEGIN " + body + "END",
                _ => throw new NotSupportedException("Staging triggers are made on MariaDB/MySQL and SQLite sources only; make them by hand on " + connection.Sql.SqlFormat + ".")
            };
            using DbConnection opened = DatabaseHelper.OpenConnection(connection);
            Execute(opened, sql);
        }

        private static void Execute(DbConnection connection, string sql)
        {
            using DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }
}
