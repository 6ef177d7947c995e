using System.Data;
using EslCoreWebApplication.Controllers;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// Calendars by ID or by link id (Settings.CalendarLinkTablePrefix followed by the calendar's Uid),
    /// and the rules for that prefix.
    /// </summary>
    public static class CalendarHelper
    {
        public const string DefaultPrefix = "CAL_";

        /// <summary>
        /// A prefix must be letters, digits, '_' or '-', and no product id may start with it (a label
        /// linked to such a product would count as linked to a calendar).
        /// </summary>
        public static bool IsPrefixValid(string prefix, out string errorType)
        {
            errorType = string.Empty;
            if (string.IsNullOrWhiteSpace(prefix))
            {
                errorType = "The prefix may not be empty.";
            }
            else if (!prefix.All(c => char.IsAsciiLetterOrDigit(c) || c == '_' || c == '-'))
            {
                errorType = "The prefix may only hold letters, digits, '_' and '-'.";
            }
            else if (TableHelper.Products is DataTable products && products.Columns.Contains(DatabaseSettings.Default.Settings.Data.Columns.Id) &&
                products.Rows.Cast<DataRow>().Any(r => Convert.ToString(r[DatabaseSettings.Default.Settings.Data.Columns.Id]).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                errorType = "Product ids already start with this prefix.";
            }
            return errorType.Length == 0;
        }

        /// <summary>True when the id is the link id of a stored calendar.</summary>
        public static bool IsValidICalendarLink(string id)
        {
            return FindByLinkId(id) != null;
        }

        /// <summary>The name of the calendar a link id names, with the start of its Uid; empty when none does.</summary>
        public static string UidToShortString(string id)
        {
            DataRow row = FindByLinkId(id);
            return row == null ? string.Empty : $"{row["NAME"]} ({((string)row["UID"])[..8]})";
        }

        /// <summary>The link id of a stored calendar; null when there is none with this ID.</summary>
        public static string LinkId(int id)
        {
            DataRow row = TableHelper.ICalendarData?.Rows.Find((long)id);
            return row == null ? null : Settings.Default.CalendarLinkTablePrefix + row["UID"];
        }

        /// <summary>
        /// The row a label linked to the calendar is drawn with (Template.CalendarData): the columns
        /// Condition.GetColumns(true), with the event going on now and the next one to start; null
        /// when the id names no calendar.
        /// </summary>
        public static DataRow GetLinkData(string id)
        {
            DataRow row = FindByLinkId(id);
            if (row == null)
            {
                return null;
            }
            var calendar = new ICalendarModel(row);
            DateTime now = DateTime.Now;
            ICalendarModel.EventInfo current = calendar.Events.FirstOrDefault(e => e.Start <= now && e.End > now);
            ICalendarModel.EventInfo next = calendar.Events.FirstOrDefault(e => e.Start > now);
            var table = new DataTable(Template.CalendarTable);
            Condition.GetColumns(true).ForEach(c => table.Columns.Add(c));
            return table.Rows.Add(id, calendar.Uid, calendar.CalendarName, calendar.CalendarUrl, calendar.LastSync?.ToString("g"), calendar.SyncError,
                current?.Summary, current?.Location, current?.Start.ToString("g"), current?.End.ToString("g"),
                next?.Summary, next?.Location, next?.Start.ToString("g"), next?.End.ToString("g"));
        }

        public static bool TryGetModelById(int id, out ICalendarModel? model)
        {
            DataRow row = TableHelper.ICalendarData?.Rows.Find((long)id);
            model = row == null ? null : new ICalendarModel(row);
            return model != null;
        }

        private static DataRow FindByLinkId(string id)
        {
            string prefix = Settings.Default.CalendarLinkTablePrefix;
            if (string.IsNullOrEmpty(prefix) || id == null || !id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || TableHelper.ICalendarData == null)
            {
                return null;
            }
            string uid = id[prefix.Length..];
            return TableHelper.ICalendarData.Rows.Cast<DataRow>().FirstOrDefault(r => string.Equals(r["UID"] as string, uid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
