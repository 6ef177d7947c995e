using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Text.Json;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// An iCalendar feed (a row of TableHelper.ICalendarData) with the upcoming events of its last
    /// synchronisation. Labels link to it by CalendarLinkTablePrefix + Uid.
    /// </summary>
    public class ICalendarModel
    {
        /// <summary>One occurrence of an event, in local time.</summary>
        public record EventInfo(string Summary, string Location, DateTime Start, DateTime End);

        public int ID { get; set; }

        public string Uid { get; set; }

        [Required]
        public string CalendarName { get; set; }

        [Required]
        public string CalendarUrl { get; set; }

        /// <summary>How far ahead the events of the feed are kept.</summary>
        public TimeSpan LookaheadTimeSpan { get; set; } = TimeSpan.FromDays(7);

        public DateTime? LastSync { get; set; }

        /// <summary>Why the last synchronisation failed; null when it worked.</summary>
        public string SyncError { get; set; }

        /// <summary>The occurrences that had not ended at the last synchronisation and start within the lookahead, earliest first.</summary>
        public List<EventInfo> Events { get; set; } = new();

        public EventInfo NextEvent => Events.FirstOrDefault(e => e.End > DateTime.Now);

        public ICalendarModel()
        {
        }

        public ICalendarModel(DataRow row)
        {
            ID = Convert.ToInt32(row["ID"]);
            Uid = row["UID"] as string;
            CalendarName = row["NAME"] as string;
            CalendarUrl = row["URL"] as string;
            LookaheadTimeSpan = TimeSpan.FromSeconds(Convert.ToInt64(row["LOOKAHEAD"]));
            LastSync = row["LASTSYNC"] is string time ? DateTime.Parse(time, System.Globalization.CultureInfo.InvariantCulture) : null;
            SyncError = row["SYNCERROR"] as string;
            Events = row["EVENTS"] is string events ? JsonSerializer.Deserialize<List<EventInfo>>(events) : new();
        }

        /// <summary>Adds the calendar (ID 0; it gets its ID and Uid) or saves its name, URL and lookahead.</summary>
        public void StoreCalendarToDb()
        {
            if (ID == 0)
            {
                ID = CalendarTableHelper.Insert(CalendarName, CalendarUrl, LookaheadTimeSpan, out string uid);
                Uid = uid;
            }
            else
            {
                CalendarTableHelper.Update(ID, CalendarName, CalendarUrl, LookaheadTimeSpan);
            }
        }

        /// <summary>Saves the outcome of the last synchronisation.</summary>
        public void StoreSyncToDb()
        {
            CalendarTableHelper.StoreSync(ID, LastSync ?? DateTime.Now, SyncError, JsonSerializer.Serialize(Events));
        }

        public void RemoveCalendarFromDb()
        {
            CalendarTableHelper.Delete(ID);
        }
    }
}
