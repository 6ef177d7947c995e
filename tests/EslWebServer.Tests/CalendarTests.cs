using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class CalendarTests
    {
        /// <summary>Serves one .ics text (changeable) on a loopback port.</summary>
        private sealed class IcsFeed : IDisposable
        {
            private readonly HttpListener _listener = new();

            public string Content { get; set; }

            public string Url { get; }

            public IcsFeed(params (string Summary, int Hours)[] events)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/cal.ics";
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                Set(events);
                _ = Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                        byte[] body = Encoding.UTF8.GetBytes(Content);
                        context.Response.ContentType = "text/calendar";
                        await context.Response.OutputStream.WriteAsync(body);
                        context.Response.Close();
                    }
                });
            }

            /// <summary>One-hour events starting the given number of hours from now.</summary>
            public void Set(params (string Summary, int Hours)[] events)
            {
                string Time(int hours) => DateTime.UtcNow.AddHours(hours).ToString("yyyyMMdd'T'HHmmss'Z'");
                Content = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n" + string.Concat(events.Select(e =>
                    $"BEGIN:VEVENT\r\nUID:{Guid.NewGuid()}\r\nDTSTAMP:{Time(0)}\r\nDTSTART:{Time(e.Hours)}\r\nDTEND:{Time(e.Hours + 1)}\r\nSUMMARY:{e.Summary}\r\nLOCATION:Room 1\r\nEND:VEVENT\r\n")) + "END:VCALENDAR\r\n";
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        private static (string, string)[] Fields(string name, string url) => new[] { ("CalendarName", name), ("CalendarUrl", url), ("LookaheadTimeSpan", "1.00:00:00") };

        private static async Task<DataRow> AddCalendar(HttpClient admin, string name, string url)
        {
            HttpResponseMessage submitted = await admin.PostAsync("/ICalendar/SubmitCalendar", Form(Fields(name, url)));
            Assert.Equal(HttpStatusCode.Redirect, submitted.StatusCode);
            return TableHelper.ICalendarData.Rows.Cast<DataRow>().Last();
        }

        [Fact]
        public async Task ACalendarIsAddedAfterAPreviewOfItsFirstEventAndListed()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Review", 5), ("Standup", 2), ("Far away", 24 * 30));

            Assert.Contains("value=\"Room\"", await admin.GetStringAsync("/ICalendar/Create?CalendarName=Room"));
            string preview = await (await admin.PostAsync("/ICalendar/Create", Form(Fields("Room", feed.Url)))).Content.ReadAsStringAsync();
            Assert.Contains("Standup", preview);
            Assert.DoesNotContain("NOTE", preview);
            Assert.Matches(" - [^<]+<br", preview);
            Assert.Contains(feed.Url, await (await admin.PostAsync("/ICalendar/CreateFinish", Form(Fields("Room", feed.Url)))).Content.ReadAsStringAsync());

            DataRow row = await AddCalendar(admin, "Room", feed.Url);
            Assert.Contains("Standup", (string)row["EVENTS"]);
            Assert.DoesNotContain("Far away", (string)row["EVENTS"]);
            string list = await admin.GetStringAsync("/ICalendar");
            Assert.Contains("Room", list);
            Assert.Contains("CAL_" + row["UID"], list);
            Assert.Contains("Standup", list);
        }

        [Fact]
        public async Task ThePreviewFallsBackToLaterEventsAndReportsAFeedThatCannotBeRead()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Far away", 24 * 30));

            string preview = await (await admin.PostAsync("/ICalendar/Create", Form(Fields("Room", feed.Url)))).Content.ReadAsStringAsync();
            Assert.Contains("Far away", preview);
            Assert.Contains("beyond", preview);
            feed.Dispose();
            preview = await (await admin.PostAsync("/ICalendar/Create", Form(Fields("Room", feed.Url)))).Content.ReadAsStringAsync();
            Assert.Contains("Connection failed", preview);
        }

        [Fact]
        public async Task AnEditedCalendarIsStoredAndReadFromItsNewUrl()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Standup", 2));
            using IcsFeed other = new(("Planning", 3));
            DataRow row = await AddCalendar(admin, "Room", feed.Url);
            int id = Convert.ToInt32(row["ID"]);

            Assert.Contains(feed.Url, await admin.GetStringAsync($"/ICalendar/Edit/{id}"));
            HttpResponseMessage edited = await admin.PostAsync($"/ICalendar/Edit/{id}", Form(Fields("Hall", other.Url)));
            Assert.Equal(HttpStatusCode.OK, edited.StatusCode);
            Assert.Contains("Planning", await edited.Content.ReadAsStringAsync());
            DataRow stored = TableHelper.ICalendarData.Rows.Find((long)id);
            Assert.Equal("Hall", stored["NAME"]);
            Assert.Equal(row["UID"], stored["UID"]);
            Assert.DoesNotContain("Standup", (string)stored["EVENTS"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/ICalendar/Edit/{id + 1}", Form(Fields("Hall", other.Url)))).StatusCode);
            // A post without a URL stores nothing
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync($"/ICalendar/Edit/{id}", Form(Fields("Gone", "")))).StatusCode);
            Assert.Equal("Hall", TableHelper.ICalendarData.Rows.Find((long)id)["NAME"]);
        }

        [Fact]
        public async Task ADeletedCalendarLeavesTheTable()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Standup", 2));
            int id = Convert.ToInt32((await AddCalendar(admin, "Room", feed.Url))["ID"]);

            Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/ICalendar/Delete?id={id}")).StatusCode);
            Assert.Equal(0, TableHelper.ICalendarData.Rows.Count);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync($"/ICalendar/Delete?id={id}")).StatusCode);
        }

        [Fact]
        public async Task TurningSyncOnReadsTheFeedsInTheBackgroundAndSyncNowNeedsItOn()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Standup", 2));
            int id = Convert.ToInt32((await AddCalendar(admin, "Room", feed.Url))["ID"]);
            string Events() => (string)TableHelper.ICalendarData.Rows.Find((long)id)["EVENTS"];

            feed.Set(("Moved", 3));
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/ICalendar/SyncCalendarsNow", null)).StatusCode);
            try
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ICalendar/CalendarSyncEnabledSetting", Form(("settingVal", "true")))).StatusCode);
                Assert.Contains("\"CalendarSyncActive\": true", File.ReadAllText(SettingsManager.FilePath));
                for (int i = 0; i < 100 && !Events().Contains("Moved"); i++)
                {
                    await Task.Delay(100);
                }
                Assert.Contains("Moved", Events());

                feed.Set(("Later", 4));
                Assert.Equal(HttpStatusCode.Redirect, (await admin.PostAsync("/ICalendar/SyncCalendarsNow", null)).StatusCode);
                Assert.Contains("Later", Events());
            }
            finally
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ICalendar/CalendarSyncEnabledSetting", Form(("settingVal", "false")))).StatusCode);
            }
            Assert.False(Settings.Default.CalendarSyncActive);
        }

        [Fact]
        public async Task ALabelLinkedToACalendarShowsItsCurrentEventUntilTheCalendarIsDeleted()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using IcsFeed feed = new(("Standup", 0), ("Review", 2));
            var mac = new MAC_Address("4800000000000001");
            string Layout(string text) => "<Layouts><Template Variant=\"H\"><Text X=\"2\" Y=\"2\" Size=\"20\">" + text + "</Text></Template></Layouts>";
            Directory.CreateDirectory(Settings.Default.NormalizedTemplateFolder);
            File.WriteAllText(Path.Combine(Settings.Default.NormalizedTemplateFolder, "room.xml"), Layout("%SUMMARY%"));
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/Save", Form(("fileName", "room.xml"), ("page", "0"), ("or", "false"), ("_default", "false"),
                ("unlinked", "false"), ("conditions[0][0]", "NAME"), ("conditions[0][1]", "="), ("conditions[0][2]", "Room"), ("conditions[0][3]", "")))).StatusCode);
            string expected = Path.Combine(factory.DataRoot, "expected.xml");
            byte[] Showing(string summary)
            {
                File.WriteAllText(expected, Layout(summary));
                return Template.Preview(EslImgLayout.ParseTemplateFile(expected));
            }
            byte[] Stored() => ImageTableHelper.GetImageFromDatabase(mac, out DataRow row) ? (byte[])row["Image"] : null;

            string id = "CAL_" + (await AddCalendar(admin, "Room", feed.Url))["UID"];
            Assert.Contains(id, await admin.GetStringAsync("/ICalendar/QuickLinkCalendar"));
            // The label is linked already: relinking it is not held by the unlicensed label limit.
            EslLink.LinkEsls(new List<EslLink> { new("P1", EslNetworkController.EslVariantByAddress(mac), mac, null) });
            await admin.PostAsync("/Link/Link", Form(("MAC", mac.ToString()), ("id", id), ("forced", "false")));
            Assert.Equal(id, LinkTableHelper.FindLinkRow(mac.ToString(), null)?["ID"]);
            Assert.Equal(Showing("Standup"), Stored());

            feed.Set(("Retro", 0), ("Review", 2));
            try
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ICalendar/CalendarSyncEnabledSetting", Form(("settingVal", "true")))).StatusCode);
                Assert.Equal(HttpStatusCode.Redirect, (await admin.PostAsync("/ICalendar/SyncCalendarsNow", null)).StatusCode);
                Assert.Equal(Showing("Retro"), Stored());
            }
            finally
            {
                await admin.PostAsync("/ICalendar/CalendarSyncEnabledSetting", Form(("settingVal", "false")));
            }

            int calendar = Convert.ToInt32(TableHelper.ICalendarData.Rows[0]["ID"]);
            Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/ICalendar/Delete?id={calendar}")).StatusCode);
            Assert.Null(Stored());
            Assert.Null(LinkTableHelper.FindLinkRow(mac.ToString(), null));
        }

        [Fact]
        public async Task TheLinkPrefixMustBeLettersDigitsUnderscoresOrDashes()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();

            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/ICalendar/IsCalendarPrefixValid?prefix=ROOM-1_")).StatusCode);
            HttpResponseMessage spaced = await admin.GetAsync("/ICalendar/IsCalendarPrefixValid?prefix=A%20B");
            Assert.Equal(HttpStatusCode.Conflict, spaced.StatusCode);
            Assert.Contains("letters", await spaced.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Conflict, (await admin.GetAsync("/ICalendar/IsCalendarPrefixValid?prefix=")).StatusCode);

            Assert.Contains("CAL_", await admin.GetStringAsync("/ICalendar/PrefixEdit"));
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/ICalendar/PrefixEdit", Form(("newPrefix", "A B"), ("turnOnCalendarSync", "false")))).StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await admin.PostAsync("/ICalendar/PrefixEdit", Form(("newPrefix", "ROOM_"), ("turnOnCalendarSync", "false")))).StatusCode);
            Assert.Equal("ROOM_", Settings.Default.CalendarLinkTablePrefix);
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/ICalendar/RemoveCalendarPrefix", null)).StatusCode);
            Assert.Equal("CAL_", Settings.Default.CalendarLinkTablePrefix);
        }
    }
}
