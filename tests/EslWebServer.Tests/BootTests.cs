/*
 * Tests of the startup phase. While the boot runs, page requests are redirected to a waiting page
 * and a status endpoint reports whether a retry is allowed. A failed boot leads to a BootFailed
 * page whose restart, sent with the page's antiforgery header, brings the controller up once the
 * cause is removed.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class BootTests
    {
        [Fact]
        public async Task PageRequestsWaitWhileTheBootRunsThenTheControllerIsReady()
        {
            using AppFactory factory = new();
            // The boot waits for the system database while another connection holds it locked.
            var blocker = new SqliteConnection("Data Source=" + Path.Combine(factory.DataRoot, "esl.db"));
            // An exclusive transaction on the system database makes the boot wait on the lock, so
            // the test can see the waiting state reliably.
            blocker.Open();
            using (SqliteCommand begin = blocker.CreateCommand())
            {
                begin.CommandText = "BEGIN EXCLUSIVE";
                begin.ExecuteNonQuery();
            }
            HttpClient client = factory.CreatePlainClient();

            // Redirects are not followed by this client, so the Location header shows where a page
            // request is sent during the boot.
            HttpResponseMessage early = await client.GetAsync("/Home/Index");
            Assert.Equal(HttpStatusCode.Redirect, early.StatusCode);
            Assert.Equal("/Home/Waiting", early.Headers.Location?.OriginalString);
            string waiting = await client.GetStringAsync("/Home/Waiting");
            Assert.Contains("CheckIfRetryPossible", waiting);
            Assert.Contains("\"retryAllowed\":false", await client.GetStringAsync("/Home/CheckIfRetryPossible"));

            blocker.Close();
            // Closing returns the connection to the pool; clearing the pools also closes the
            // pooled connection so the database file is fully released.
            SqliteConnection.ClearAllPools();
            await factory.WaitUntilReadyAsync(client);
            Assert.True(File.Exists(Path.Combine(factory.DataRoot, "Logs", "ews.log")));
            HttpResponseMessage ready = await client.GetAsync("/Home/Index");
            // Once ready, with no user signed in, the index redirects to the login page.
            Assert.StartsWith("/Account/Login", ready.Headers.Location?.OriginalString);
            Assert.Contains("ESL API ONLINE", await client.GetStringAsync("/api"));
        }

        [Fact]
        public async Task AFailedBootShowsBootFailedUntilARestartSucceeds()
        {
            using AppFactory factory = new();
            string settingsFile = Path.Combine(factory.DataRoot, "settings.json");
            // Unreadable settings JSON makes the boot fail in its settings phase.
            File.WriteAllText(settingsFile, "{ not json");
            HttpClient client = factory.CreatePlainClient();

            string state = "";
            // Polls every 100 ms for up to about 10 s until the boot has failed and a retry is
            // allowed.
            for (int i = 0; i < 100 && !state.Contains("\"retryAllowed\":true"); i++)
            {
                await Task.Delay(100);
                state = await client.GetStringAsync("/Home/CheckIfRetryPossible");
            }
            Assert.Contains("\"bootPhase\":\"Loading settings\"", state);
            HttpResponseMessage page = await client.GetAsync("/Home/Index");
            Assert.Equal("/Home/BootFailed", page.Headers.Location?.OriginalString);
            string bootFailed = await client.GetStringAsync("/Home/BootFailed");
            Assert.Contains("RestartEslController", bootFailed);

            File.Delete(settingsFile);
            var restart = new HttpRequestMessage(HttpMethod.Post, "/Home/RestartEslController");
            // The header name and the token are read from the page's csrfH and csrfT script
            // variables; the restart is refused without them.
            restart.Headers.Add(Regex.Match(bootFailed, "var csrfH = \"([^\"]+)\"").Groups[1].Value, Regex.Match(bootFailed, "var csrfT = \"([^\"]+)\"").Groups[1].Value);
            Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(restart)).StatusCode);
            await factory.WaitUntilReadyAsync(client);
        }

        [Fact]
        public async Task TheDashboardShowsTheOverview()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();

            string dashboard = await admin.GetStringAsync("/Home");

            Assert.Contains("dashboardConnection", dashboard);
            Assert.Contains("updatedashboard(", dashboard);
        }
    }
}
