using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The calendar table of the system database (TableHelper.ICalendarData): one row per iCalendar
    /// feed with its link UID, and the upcoming events (JSON) of its last synchronisation.
    /// </summary>
    public static class CalendarTableHelper
    {
        public const string Table = "ICALENDARS";
        private static volatile DataTable _data;

        /// <summary>A read-only snapshot keyed by ID, read again after each change; null while the logging connection is down.</summary>
        public static DataTable Data
        {
            get { return LogTableHelper.LoggingConnectionOK ? _data ??= Load() : null; }
        }

        internal static void CreateTable()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Table + " (ID INTEGER PRIMARY KEY AUTOINCREMENT, UID TEXT NOT NULL, NAME TEXT, URL TEXT, " +
                "LOOKAHEAD INTEGER NOT NULL DEFAULT 0, LASTSYNC TEXT, SYNCERROR TEXT, EVENTS TEXT)");
            _data = null;
        }

        /// <summary>Adds a calendar under a new UID (32 hex digits) and returns its ID.</summary>
        public static int Insert(string name, string url, TimeSpan lookahead, out string uid)
        {
            uid = Guid.NewGuid().ToString("N").ToUpperInvariant();
            DatabaseHelper.ExecuteNonQuery("INSERT INTO " + Table + " (UID, NAME, URL, LOOKAHEAD) VALUES (@p0, @p1, @p2, @p3)", uid, name, url, (long)lookahead.TotalSeconds);
            _data = null;
            return Convert.ToInt32(DatabaseHelper.Query("SELECT ID FROM " + Table + " WHERE UID = @p0", uid).Rows[0][0]);
        }

        public static void Update(int id, string name, string url, TimeSpan lookahead)
        {
            DatabaseHelper.ExecuteNonQuery("UPDATE " + Table + " SET NAME = @p1, URL = @p2, LOOKAHEAD = @p3 WHERE ID = @p0", id, name, url, (long)lookahead.TotalSeconds);
            _data = null;
        }

        /// <summary>Keeps the outcome of a synchronisation: its time, the error (null when it worked) and the events.</summary>
        public static void StoreSync(int id, DateTime time, string error, string events)
        {
            DatabaseHelper.ExecuteNonQuery("UPDATE " + Table + " SET LASTSYNC = @p1, SYNCERROR = @p2, EVENTS = @p3 WHERE ID = @p0",
                id, time.ToString("yyyy-MM-dd HH:mm:ss"), error, events);
            _data = null;
        }

        public static void Delete(int id)
        {
            DatabaseHelper.ExecuteNonQuery("DELETE FROM " + Table + " WHERE ID = @p0", id);
            _data = null;
        }

        private static DataTable Load()
        {
            DataTable loaded = DatabaseHelper.Query("SELECT * FROM " + Table + " ORDER BY ID");
            loaded.TableName = "ICalendarData";
            loaded.PrimaryKey = new[] { loaded.Columns["ID"] };
            loaded.AcceptChanges();
            return loaded;
        }
    }
}
