using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The system tables held in memory. Each is a read-only snapshot that is swapped for a fresh one
    /// after every change; while the logging connection is down an empty "(disconnected)" table
    /// stands in for it.
    /// </summary>
    public static class TableHelper
    {
        private static volatile DataTable _users;
        private static volatile DataTable _roles;
        private static volatile DataTable _links;

        /// <summary>The user accounts, keyed by USER (case-insensitive).</summary>
        public static DataTable Users
        {
            get { return LogTableHelper.LoggingConnectionOK && _users != null ? _users : Disconnected("Users", "USER", "ROLE", "APIKEYHASH"); }
        }

        /// <summary>The roles with their HIERARCHY (0 = highest) and a column per Permission, keyed by ROLE.</summary>
        public static DataTable Roles
        {
            get { return LogTableHelper.LoggingConnectionOK && _roles != null ? _roles : Disconnected("Roles", "ROLE", "HIERARCHY"); }
        }

        /// <summary>The iCalendar feeds (CalendarTableHelper); null while the logging connection is down.</summary>
        public static DataTable ICalendarData => CalendarTableHelper.Data;

        /// <summary>The product table read from the data source, keyed by the configured key columns; null before the first read.</summary>
        public static DataTable Products { get; internal set; }

        /// <summary>The event actions keyed by ID (EventActionHelper reads them); null while the logging connection is down.</summary>
        public static DataTable EventActions { get { return LogTableHelper.LoggingConnectionOK ? _eventActions : null; } internal set { _eventActions = value; } }
        private static volatile DataTable _eventActions;

        /// <summary>The link table of the logging connection, read once it exists; null while it cannot be read.</summary>
        public static DataTable Links
        {
            get
            {
                string table = DatabaseSettings.Default.Settings.Tables.Link;
                return _links ??= LinkTableHelper.LinkStagingAndTriggersOK ? Load(table, table, null) : null;
            }
        }

        /// <summary>The label status table (LABELSTATUS, LabelStatusHelper writes it), keyed by MAC; empty while the logging connection is down.</summary>
        public static DataTable LabelStatus
        {
            get { return LogTableHelper.LoggingConnectionOK && _labelStatus != null ? _labelStatus : Disconnected("LabelStatus", "MAC", LabelStatusHelper.LabelStatusColumns.Skip(1).ToArray()); }
        }
        private static volatile DataTable _labelStatus;
        private static readonly object LabelStatusLock = new();

        internal static void ReloadLabelStatus()
        {
            lock (LabelStatusLock)
            {
                _labelStatus = Load(LabelStatusHelper.LabelStatusTable, "LabelStatus", "MAC");
            }
        }

        /// <summary>Puts a label's row (the values in the order of the columns) into a fresh copy of the label status table.</summary>
        internal static void SetLabelStatus(object[] values)
        {
            lock (LabelStatusLock)
            {
                if (_labelStatus == null)
                {
                    return;
                }
                DataTable copy = _labelStatus.Copy();
                copy.LoadDataRow(values, LoadOption.OverwriteChanges);
                _labelStatus = copy;
            }
        }

        /// <summary>Reads the link table anew (null when it cannot be read) and returns it.</summary>
        internal static DataTable ReloadLinks()
        {
            string table = DatabaseSettings.Default.Settings.Tables.Link;
            return _links = LinkTableHelper.LinkStagingAndTriggersOK ? Load(table, table, null) : null;
        }

        internal static void ReloadAccounts()
        {
            _users = Load(DatabaseHelper.UsersTable, "Users", "USER");
            _roles = Load(DatabaseHelper.RolesTable, "Roles", "ROLE");
        }

        private static DataTable Load(string table, string name, string key)
        {
            DataTable loaded = DatabaseHelper.Query("SELECT * FROM " + DatabaseHelper.Quote(table));
            loaded.TableName = name;
            loaded.CaseSensitive = false;
            if (key != null)
            {
                loaded.PrimaryKey = new[] { loaded.Columns[key] };
            }
            loaded.AcceptChanges();
            return loaded;
        }

        private static DataTable Disconnected(string name, string key, params string[] columns)
        {
            var table = new DataTable(name + " (disconnected)");
            table.PrimaryKey = new[] { table.Columns.Add(key) };
            foreach (string column in columns)
            {
                table.Columns.Add(column, column == "HIERARCHY" ? typeof(long) : typeof(string));
            }
            return table;
        }
    }
}
