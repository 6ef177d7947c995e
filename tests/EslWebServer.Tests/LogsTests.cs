/*
 * Tests reading log and status tables: through the Logs API with its paging headers, through
 * LogTableHelper.GetLog with text search, and through a base station reporting label status. It
 * also covers the logging page, whose settings take effect at the next start. Each test starts its
 * own AppFactory, and most sign in the first administrator before making an API client. Rows are
 * written directly through EslController or DatabaseHelper, then read back to check order, paging,
 * filtering and which tables can be read.
 */
using System.Net;
using System.Text.Json;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class LogsTests
    {
        [Fact]
        public async Task UserActionsAndExceptionsAreReadPageByPageOverTheLogsApi()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Two user actions are logged, then a failed upload adds an exception entry prefixed
            // with UploadProfile, which the LogMessages check below finds.
            EslController.LogUserAction("admin1", "relinked a label");
            EslController.LogUserAction("admin1", "unlinked a label");
            var upload = new MultipartFormDataContent { { new ByteArrayContent("not an image"u8.ToArray()), "file", "photo.png" } };
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/Account/UploadProfile", upload)).StatusCode);
            HttpClient api = factory.CreateApiClient();

            // Latest first; a page past the last gives the last page, and the headers say so.
            HttpResponseMessage page = await api.GetAsync("/api/Logs/eventlog/1/5");
            Assert.Equal("1", page.Headers.GetValues("x-page-number").Single());
            Assert.Equal("1", page.Headers.GetValues("x-items-per-page").Single());
            // Rows come back inside wrappedData; ACTION holds the action text.
            JsonElement rows = JsonDocument.Parse(await page.Content.ReadAsStringAsync()).RootElement.GetProperty("wrappedData");
            Assert.Equal("relinked a label", rows.EnumerateArray().Single().GetProperty("ACTION").GetString());
            // The exception of the failed upload is listed under LogMessages on the v1.0 route.
            Assert.Contains("UploadProfile: ", await api.GetStringAsync("/api/v1.0/Logs/LogMessages"));
            Assert.Equal(HttpStatusCode.OK, (await api.GetAsync("/api/Logs/LabelStatus")).StatusCode);

            // EslKeys and Audit answer 404, like the unknown name 42, so these tables cannot be
            // read over this API.
            Assert.Equal(HttpStatusCode.NotFound, (await api.GetAsync("/api/Logs/EslKeys")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await api.GetAsync("/api/Logs/42")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await api.GetAsync("/api/Logs/Audit")).StatusCode);
        }

        [Fact]
        public async Task SearchFindsTheTermAsTextInOneColumnOrInAny()
        {
            using AppFactory factory = new();
            // Only the boot is awaited: no administrator or client is needed, because GetLog is
            // called directly.
            await factory.WaitForBootAsync();
            EslController.LogException("Price 50% OFF");
            EslController.LogException("500 offers");
            // This line is written while message logging is off, so it is not stored; the count of
            // 1 below depends on that.
            EslController.LogMessage("50% off, but message logging is switched off");
            // Both values are passed by ref, so GetLog can change them, and the later calls reuse
            // whatever it left.
            int pageNr = 0, perPage = 10;

            // Column -1 searches all columns. The term matches regardless of case and treats % as
            // text: Price 50% OFF is found, but 500 offers is not, though a LIKE wildcard would
            // let 50...off match it.
            var found = LogTableHelper.GetLog("LogMessages", 0, true, ref pageNr, ref perPage, out int items, out _, "50% off", -1);
            Assert.Equal(1, items);
            Assert.Equal("Price 50% OFF", found.Rows[0]["MESSAGE"]);
            // Searching column 3 finds the one row containing offers; searching column 2 finds
            // none, and an empty result reports 0 pages.
            Assert.Single(LogTableHelper.GetLog("LogMessages", 0, true, ref pageNr, ref perPage, out _, out _, "offers", 3).Rows);
            Assert.Empty(LogTableHelper.GetLog("LogMessages", 0, true, ref pageNr, ref perPage, out items, out int pages, "offers", 2).Rows);
            Assert.Equal(0, pages);
        }
   
        [Fact]
        public async Task LabelAndStationStatusAreWrittenAsTheStandInReports()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            // Start(0) lets the station choose its port, which is read back through Port when the
            // base station is added on loopback.
            using var ebs = new EbsStandIn.Station { Name = "Aisle 3" }.AddLabels("AA:BB:CC:DD:EE:07").Start(0);
            EbsController.AddBaseStation(System.Net.IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(System.Net.IPAddress.Loopback);
            try
            {
                // Status arrives asynchronously, so the test waits up to 15 seconds for the
                // label's row; its key is the six-byte address written as 16 hex digits with
                // leading zeros.
                Assert.True(SpinWait.SpinUntil(() => TableHelper.LabelStatus.Rows.Find("0000AABBCCDDEE07") != null, 15000));
                JsonElement label = JsonDocument.Parse(await api.GetStringAsync("/api/Logs/LabelStatus")).RootElement.GetProperty("wrappedData").EnumerateArray().Single();
                Assert.Equal("0000AABBCCDDEE07", label.GetProperty("MAC").GetString());
                Assert.Equal("Aisle 3", label.GetProperty("BASESTATION").GetString());
                Assert.Contains("Aisle 3", await api.GetStringAsync("/api/Logs/BaseStationStatus"));
            }
            finally
            {
                // Removing the base station in finally keeps it from outliving a failed check in
                // the shared statics.
                EbsController.RemoveBaseStation(bs);
            }
            // Once the base station is removed, the label's status row reads Offline.
            Assert.Equal(LabelStatusHelper.Offline, TableHelper.LabelStatus.Rows.Find("0000AABBCCDDEE07")["STATUS"]);
        }

        /// <summary>The change log and the status tables come latest first over the API, not oldest first or by MAC.</summary>
        [Fact]
        public async Task ChangeLogAndStatusTablesComeLatestFirst()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            // The rows are inserted oldest first, so the API has to reorder them to put the later
            // change first.
            DatabaseHelper.ExecuteNonQuery("INSERT INTO CHANGELOG (TIME, USER, TABLENAME, ROWKEY, CHANGE) VALUES ('2026-01-01 10:00:00', 'admin1', 'P', '1', 'first')");
            DatabaseHelper.ExecuteNonQuery("INSERT INTO CHANGELOG (TIME, USER, TABLENAME, ROWKEY, CHANGE) VALUES ('2026-01-02 10:00:00', 'admin1', 'P', '2', 'second')");
            DatabaseHelper.ExecuteNonQuery("INSERT INTO LABELSTATUS (MAC, LASTSEEN) VALUES ('AA00000000000001', '2026-01-01 10:00:00')");
            DatabaseHelper.ExecuteNonQuery("INSERT INTO LABELSTATUS (MAC, LASTSEEN) VALUES ('BB00000000000002', '2026-01-02 10:00:00')");
            HttpClient api = factory.CreateApiClient();

            JsonElement changes = JsonDocument.Parse(await api.GetStringAsync("/api/Logs/ChangeLog")).RootElement.GetProperty("wrappedData");
            Assert.Equal("second", changes[0].GetProperty("CHANGE").GetString());
            // Label status also comes newest first: BB precedes AA, though AA would come first by
            // MAC.
            JsonElement labels = JsonDocument.Parse(await api.GetStringAsync("/api/Logs/LabelStatus")).RootElement.GetProperty("wrappedData");
            Assert.Equal("BB00000000000002", labels[0].GetProperty("MAC").GetString());
        }

        /// <summary>The logging page pages through a log table, and its settings empty the log tables at the next start.</summary>
        [Fact]
        public async Task LoggingPagePagesALogAndItsSettingsEmptyTheLogsAtTheNextStart()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Twelve actions, so a page of five cannot hold them all.
            for (int i = 1; i <= 12; i++)
            {
                EslController.LogUserAction("admin1", "action " + i);
            }
            Assert.Contains("logChooser", await admin.GetStringAsync("/Database/Logging"));
            string wrapper = await admin.GetStringAsync("/Database/GetPagination?paginationController=Database&logName=EventLog");
            Assert.Contains("EventLogPaginationRequest", wrapper);
            Assert.Matches(@"requestPaginatorUpdate\('paginator\w+'\);", wrapper); // the page opens with its rows
            // Five rows a page, sorted descending on column 0 and filtered to rows containing
            // "action"; the page asked for must show action 7 but not the newest, action 12.
            var request = new StringContent("{\"ItemsPerPage\":5,\"CurrentPage\":1,\"SortColumn\":0,\"SortAscending\":false,\"SearchColumn\":-1,\"SearchTerm\":\"action\"}",
                System.Text.Encoding.UTF8, "application/json");
            string page = await (await admin.PostAsync("/Database/EventLogPaginationRequest", request)).Content.ReadAsStringAsync();
            Assert.Contains("action 7", page);
            Assert.DoesNotContain("action 12", page);

            // deleteLogTables empties the log tables at the next start, while deleteStatusTables
            // false keeps the status tables.
            HttpResponseMessage saved = await admin.PostAsync("/Database/SaveLogSettings", AppFactory.Form(("logExceptions", "true"), ("logMessages", "false"),
                ("maxLogRecords", "1000"), ("deleteLogTables", "true"), ("deleteStatusTables", "false")));
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // Stopping and starting the controller is the next start, at which the saved delete
            // setting is applied.
            EslController.Stop();
            EslController.Start(false, "test");
            int pageNr = 0, perPage = 100;
            // No row logged above survives the restart in EventLog.
            Assert.DoesNotContain(LogTableHelper.GetLog("EventLog", 0, false, ref pageNr, ref perPage, out _, out _, null, -1).Rows.Cast<System.Data.DataRow>(),
                r => r["ACTION"].ToString().StartsWith("action "));
        }
    }
}
