namespace Mivanix.EslControl
{
    /// <summary>
    /// The log tables of the system database: user actions go to the event log, exceptions and
    /// messages to the log messages.
    /// </summary>
    public static class LogTableHelper
    {
        public const string EventLogTable = "EVENTLOG";
        public const string LogMessagesTable = "LOGMESSAGES";

        /// <summary>True while the logging connection (the system database) is open.</summary>
        public static bool LoggingConnectionOK
        {
            get { return DatabaseHelper.SystemDatabaseOpen; }
        }

        internal static void CreateLogTables()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + EventLogTable + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, TIME TEXT NOT NULL, USER TEXT, ACTION TEXT)");
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + LogMessagesTable + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, TIME TEXT NOT NULL, TYPE TEXT, MESSAGE TEXT)");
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
            }
            catch (System.Data.Common.DbException)
            {
            }
        }
    }
}
