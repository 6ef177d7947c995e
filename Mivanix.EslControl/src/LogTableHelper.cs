using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The log tables of the system database: user actions go to the event log, exceptions and
    /// messages to the log messages; beside them the change log and the label, base-station,
    /// image and ESL key tables, all readable page by page.
    /// </summary>
    public static partial class LogTableHelper
    {
        public const string EventLogTable = "EVENTLOG";
        public const string LogMessagesTable = "LOGMESSAGES";

        /// <summary>The tables a log reader can choose; the member name is the name a client sends.</summary>
        public enum LoggingTables
        {
            EventLog,
            ChangeLog,
            LogMessages,
            LabelStatus,
            BaseStationStatus,
            Images,
            EslKeys,
        }

        private static readonly Dictionary<LoggingTables, string> TableNames = new()
        {
            [LoggingTables.EventLog] = EventLogTable,
            [LoggingTables.ChangeLog] = "CHANGELOG",
            [LoggingTables.LogMessages] = LogMessagesTable,
            [LoggingTables.LabelStatus] = "LABELSTATUS",
            [LoggingTables.BaseStationStatus] = "BASESTATIONSTATUS",
            [LoggingTables.Images] = "IMAGES",
            [LoggingTables.EslKeys] = "ESLKEYS",
        };

        /// <summary>True while the logging connection (the system database) is open.</summary>
        public static bool LoggingConnectionOK
        {
            get { return DatabaseHelper.SystemDatabaseOpen; }
        }

        internal static void CreateLogTables()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + EventLogTable + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, TIME TEXT NOT NULL, USER TEXT, ACTION TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + LogMessagesTable + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, TIME TEXT NOT NULL, TYPE TEXT, MESSAGE TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS CHANGELOG (ID INTEGER PRIMARY KEY AUTOINCREMENT, TIME TEXT NOT NULL, USER TEXT, TABLENAME TEXT, ROWKEY TEXT, CHANGE TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LABELSTATUS (MAC TEXT NOT NULL PRIMARY KEY, VARIANT TEXT, BASESTATION TEXT, SIGNAL INTEGER, BATTERY TEXT, STATUS TEXT, LASTSEEN TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS BASESTATIONSTATUS (MAC TEXT NOT NULL PRIMARY KEY, NAME TEXT, IP TEXT, VARIANT TEXT, VERSION TEXT, CONNECTED INTEGER, LASTSEEN TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS IMAGES (MAC TEXT NOT NULL PRIMARY KEY, Image BLOB, MD5 TEXT, IMAGE_ID INTEGER, LED TEXT, TIME TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS ESLKEYS (MAC TEXT NOT NULL PRIMARY KEY, ESLKEY TEXT, TIME TEXT)");
        }

        /// <summary>
        /// True when the table may be shown: the ESL keys only on BLE-only systems; a value
        /// outside the enum never.
        /// </summary>
        public static bool IsLogTableVisible(LoggingTables table)
        {
            return Enum.IsDefined(table) && (table != LoggingTables.EslKeys || SystemHelper.IsBleOnly);
        }

        /// <summary>
        /// Reads one page (currentPage from 0) of a log table: with dataAdapter 1 the change log, else the
        /// table logName names. Sorted by the column at sortColumn when it is in range, else latest first:
        /// by receive time (the LASTSEEN or TIME column) with useReceiveTime, otherwise by ID (insertion
        /// order where there is none). A search term keeps the rows that hold it (case-insensitive)
        /// in the column at searchColumn, or in any column when that is out of range (-1). A page
        /// size below 1 becomes 1 and a page past the last becomes the last; both are handed back
        /// with the number of matching rows and pages. Null for an unknown log or without the
        /// logging connection.
        /// </summary>
        public static DataTable GetLog(string logName, int dataAdapter, bool useReceiveTime, ref int currentPage, ref int itemsPerPage,
            out int nItems, out int nPages, string searchTerm, int searchColumn, int sortColumn = -1, bool sortAscending = false)
        {
            nItems = 0;
            nPages = 0;
            if (!Enum.TryParse(logName, true, out LoggingTables log) || !Enum.IsDefined(log) || !LoggingConnectionOK)
            {
                return null;
            }
            if (dataAdapter == 1)
            {
                log = LoggingTables.ChangeLog;
            }
            string table = DatabaseHelper.Quote(TableNames[log]);
            string[] names = DatabaseHelper.Query("SELECT * FROM " + table + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string[] columns = names.Select(DatabaseHelper.Quote).ToArray();
            string where = "";
            var values = new List<object>();
            if (!string.IsNullOrEmpty(searchTerm))
            {
                string[] searched = searchColumn >= 0 && searchColumn < columns.Length ? new[] { columns[searchColumn] } : columns;
                where = " WHERE " + string.Join(" OR ", searched.Select(c => "CAST(" + c + " AS TEXT) LIKE @p0 ESCAPE '\\'"));
                values.Add("%" + searchTerm.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
            }
            nItems = Convert.ToInt32(DatabaseHelper.Query("SELECT COUNT(*) FROM " + table + where, values.ToArray()).Rows[0][0]);
            itemsPerPage = Math.Max(itemsPerPage, 1);
            nPages = (nItems + itemsPerPage - 1) / itemsPerPage;
            currentPage = Math.Max(Math.Min(currentPage, nPages - 1), 0);
            string direction = sortAscending ? " ASC" : " DESC";
            if (sortColumn < 0 || sortColumn >= columns.Length)
            {
                string latest = useReceiveTime ? new[] { "RECEIVETIME", "LASTSEEN", "TIME" }.FirstOrDefault(n => names.Contains(n, StringComparer.OrdinalIgnoreCase)) : null;
                latest ??= names.FirstOrDefault(n => n.Equals("ID", StringComparison.OrdinalIgnoreCase));
                sortColumn = latest == null ? -1 : Array.FindIndex(names, n => n.Equals(latest, StringComparison.OrdinalIgnoreCase));
                direction = " DESC";
            }
            string order = (sortColumn >= 0 ? columns[sortColumn] + direction + ", " : "") + "rowid" + direction;
            values.Add(itemsPerPage);
            values.Add((long)currentPage * itemsPerPage);
            DataTable page = DatabaseHelper.Query("SELECT * FROM " + table + where + " ORDER BY " + order +
                " LIMIT @p" + (values.Count - 2) + " OFFSET @p" + (values.Count - 1), values.ToArray());
            page.TableName = log.ToString();
            return page;
        }

        /// <summary>
        /// Adds a log row when the database is open; a failure is left to the file log.
        /// </summary>
        internal static void WriteLog(DateTime time, string kind, string user, string message)
        {
            if (!LoggingConnectionOK)
            {
                return;
            }
            try
            {
                string stamp = time.ToString("yyyy-MM-dd HH:mm:ss.fff");
                if (user != null)
                {
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO " + EventLogTable + " (TIME, USER, ACTION) VALUES (@p0, @p1, @p2)", stamp, user, message);
                }
                else
                {
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO " + LogMessagesTable + " (TIME, TYPE, MESSAGE) VALUES (@p0, @p1, @p2)", stamp, kind, message);
                }
                // keep the newest MaxLogRecords rows
                DatabaseHelper.ExecuteNonQuery("DELETE FROM " + (user != null ? EventLogTable : LogMessagesTable) + " WHERE ID <= (SELECT MAX(ID) FROM " +
                    (user != null ? EventLogTable : LogMessagesTable) + ") - @p0", (long)Properties.Settings.Default.MaxLogRecords);
            }
            catch (System.Data.Common.DbException)
            {
            }
        }
    }
}
