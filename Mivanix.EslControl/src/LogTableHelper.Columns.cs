using System.Data;
using System.Data.Common;

namespace Mivanix.EslControl
{
    public static partial class LogTableHelper
    {
        public static string[] EventLogColumns => ColumnsOf(LoggingTables.EventLog);

        public static string[] ChangeLogColumns => ColumnsOf(LoggingTables.ChangeLog);

        public static string[] LogMessageColumns => ColumnsOf(LoggingTables.LogMessages);

        public static string[] EslKeysLogColumns => ColumnsOf(LoggingTables.EslKeys);

        /// <summary>The column names of a log table as the logging connection has it; none while it is not open.</summary>
        internal static string[] ColumnsOf(LoggingTables log)
        {
            if (!LoggingConnectionOK)
            {
                return Array.Empty<string>();
            }
            return DatabaseHelper.Query("SELECT * FROM " + DatabaseHelper.Quote(TableNames[log]) + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        /// <summary>Opens the logging connection once; false with the reason when it cannot be opened.</summary>
        public static bool CheckLoggingConnection(out string error)
        {
            error = null;
            try
            {
                using DbConnection connection = DatabaseHelper.OpenLoggingConnection();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// At start, when the logging page asked for it: empties the log tables (clean-up option 1: event
        /// log, log messages, change log) and the status tables (option 2: label and base-station status), once.
        /// </summary>
        internal static void CleanUpOnStart()
        {
            Properties.Settings settings = Properties.Settings.Default;
            if (!settings.CleanUpOnNextStartup)
            {
                return;
            }
            var tables = new List<LoggingTables>();
            if ((settings.CleanUpOptions & 1) != 0)
            {
                tables.AddRange(new[] { LoggingTables.EventLog, LoggingTables.LogMessages, LoggingTables.ChangeLog });
            }
            if ((settings.CleanUpOptions & 2) != 0)
            {
                tables.AddRange(new[] { LoggingTables.LabelStatus, LoggingTables.BaseStationStatus });
            }
            foreach (LoggingTables table in tables)
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM " + DatabaseHelper.Quote(TableNames[table]));
            }
            settings.CleanUpOnNextStartup = false;
            settings.CleanUpOptions = 0;
            Properties.SettingsManager.Save();
        }

        /// <summary>After the logging connection answers again: opens the system database on it (accounts, links, logs).</summary>
        public static void CompleteLoggingRecovery()
        {
            DatabaseHelper.OpenSystemDatabase();
        }
    }
}
