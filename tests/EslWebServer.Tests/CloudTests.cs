/*
 * Exercises the /Cloud controller of a signed-in first admin against a CloudDashboard server
 * started in the same process. Each test links the system by posting the settings form, then
 * checks two things: the dashboard's own registry (Systems, keyed by system name) and the values
 * persisted in Settings.Default. LinkedAsync returns the factory, admin client and dashboard so
 * that the test disposes them. Stored API keys are encrypted, so Plain decrypts them before they
 * are compared with what the dashboard issued.
 */
using System.Net;
using EslCoreWebApplication;
using EslCoreWebApplication.Controllers;
using HttpStandIns;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another; these tests must not overlap
    /// because they read and write the process-wide Settings.Default and the static
    /// CloudCommController.
    /// </summary>
    [Collection("Statics")]
    public class CloudTests
    {
        /// <summary>
        /// The default API key handed to the dashboard and posted with every link; the app stores
        /// it upper-cased, which is why assertions compare against Key.ToUpperInvariant().
        /// </summary>
        private const string Key = "0a1b2c3d-0000-4000-8000-00000000abcd";

        /// <summary>
        /// Reverses the app's storage of a key setting, DecryptString and then ToInsecureString, so
        /// a stored key can be compared with the plain key the dashboard holds.
        /// </summary>
        private static string Plain(string encrypted) => encrypted.DecryptString().ToInsecureString();

        /// <summary>
        /// Posts the cloud settings form to /Cloud/{action} and returns the raw response so callers
        /// can check codes such as 302 or 429; by default it saves new settings with a five-minute
        /// interval and posting switched off.
        /// </summary>
        private static Task<HttpResponseMessage> Link(HttpClient admin, CloudDashboard cloud, string name, string interval = "00:05:00", bool active = false, string action = "SaveSettings")
        {
            // Active is sent as bool.ToString(), that is "True" or "False", for the form binder.
            return admin.PostAsync("/Cloud/" + action, Form(("CloudDashboardEndpoint", cloud.Root), ("CloudDashboardDefaultApiKey", Key),
                ("SystemName", name), ("TimeUntilNextPoll", interval), ("Active", active.ToString())));
        }

        /// <summary>
        /// Gives back a fresh app, its first admin and a dashboard on which "shop-1" is already
        /// linked; the caller owns the factory and the dashboard and must dispose both.
        /// </summary>
        private static async Task<(AppFactory, HttpClient, CloudDashboard)> LinkedAsync(string name)
        {
            AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Start is called with port 0, and the server it returns is cast back to
            // CloudDashboard so that Systems, Root and MinimumPollSpeed can be reached.
            CloudDashboard cloud = (CloudDashboard)new CloudDashboard(Key).Start(0);
            // Asserting OK here stops a test at once if linking fails, before it checks anything
            // that depends on the link.
            Assert.Equal(HttpStatusCode.OK, (await Link(admin, cloud, name)).StatusCode);
            return (factory, admin, cloud);
        }

        [Fact]
        public async Task CloudPageRenders()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            string page = await admin.GetStringAsync("/Cloud");
            Assert.Contains("id=\"cloudSettingsModal\"", page);
            Assert.Contains("id=\"confirmPopupModal\"", page);
            Assert.Contains("value=\"http://127.0.0.1:8083/\"", page);
        }

        [Fact]
        public async Task LinkingRegistersTheSystemAndStoresItsKeysEncrypted()
        {
            // Linking "shop-1" registers it with the dashboard, which records this machine's
            // LicenseController.Fingerprint and issues a system key.
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                string systemKey = cloud.Systems["shop-1"].Key;
                Assert.Equal(LicenseController.Fingerprint, cloud.Systems["shop-1"].Fingerprint);
                // The endpoint, the name and the "00:05:00" interval from Link are all saved, the
                // interval as a TimeSpan of five minutes.
                Assert.Equal((cloud.Root, "shop-1", TimeSpan.FromMinutes(5)), (Settings.Default.CloudEndpoint, Settings.Default.CloudSystemName, Settings.Default.CloudPushInterval));
                Assert.Equal((systemKey, Key.ToUpperInvariant()), (Plain(Settings.Default.CloudSystemApiKey), Plain(Settings.Default.CloudDefaultApiKey)));
                string saved = File.ReadAllText(SettingsManager.FilePath);
                // The settings file on disk must contain neither key in plain text, only the
                // encrypted form.
                Assert.DoesNotContain(systemKey, saved);
                Assert.DoesNotContain(Key.ToUpperInvariant(), saved);
                // The page lists the linked name in quotes, as a value rendered into its markup.
                Assert.Contains("\"shop-1\"", await admin.GetStringAsync("/Cloud"));
            }
        }

        [Fact]
        public async Task LinkingFollowsTheDashboardsNameAndMinimumInterval()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                // The name is held by another machine: the dashboard gives another one (302)
                cloud.Systems["shop-1"].Fingerprint = "another machine";
                HttpResponseMessage renamed = await Link(admin, cloud, "shop-1");
                Assert.Equal(HttpStatusCode.Redirect, renamed.StatusCode);
                // The 302 body carries the name the dashboard chose, and the app saves that name
                // along with the key issued for it.
                Assert.Equal("shop-1-2", await renamed.Content.ReadAsStringAsync());
                Assert.Equal(("shop-1-2", cloud.Systems["shop-1-2"].Key), (Settings.Default.CloudSystemName, Plain(Settings.Default.CloudSystemApiKey)));

                // A changed interval below the dashboard's minimum is raised to it (429)
                Assert.Equal(HttpStatusCode.TooManyRequests, (await Link(admin, cloud, "shop-1-2", "00:00:10", action: "UpdateSettings")).StatusCode);
                // The requested 10 seconds is not kept; the saved interval becomes the dashboard's
                // one-minute minimum.
                Assert.Equal(TimeSpan.FromMinutes(1), Settings.Default.CloudPushInterval);
            }
        }

        [Fact]
        public async Task IsAliveSavesAnEndpointThatAnswers()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using StandInServer cloud = new CloudDashboard(Key).Start(0);
            // Nothing is expected to answer on loopback port 9, so the check answers "false" and
            // the saved endpoint stays at its default.
            Assert.Equal("false", await (await admin.PostAsync("/Cloud/IsAlive", Form(("cloudEndpoint", "http://127.0.0.1:9/")))).Content.ReadAsStringAsync());
            Assert.Equal("http://127.0.0.1:8083/", Settings.Default.CloudEndpoint);
            // A GET that reaches the dashboard answers "true" but does not save the endpoint; only
            // the POST on the next line stores it.
            Assert.Equal("true", await admin.GetStringAsync("/Cloud/IsAlive?cloudEndpoint=" + Uri.EscapeDataString(cloud.Root)));
            Assert.Equal("http://127.0.0.1:8083/", Settings.Default.CloudEndpoint);
            Assert.Equal("true", await (await admin.PostAsync("/Cloud/IsAlive", Form(("cloudEndpoint", cloud.Root)))).Content.ReadAsStringAsync());
            Assert.Equal(cloud.Root, Settings.Default.CloudEndpoint);
        }

        [Fact]
        public async Task NamesAreCheckedWithTheDashboard()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                // The existence check uses the stored default key: a registered name gives 200, an
                // unknown one 404.
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Cloud/CheckIfNameExists?name=shop-1")).StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/Cloud/CheckIfNameExists?name=shop-9")).StatusCode);
                // A default key passed in the query overrides the stored one; a fresh Guid is
                // unknown to the dashboard, so the answer is 401.
                Assert.Equal(HttpStatusCode.Unauthorized, (await admin.GetAsync("/Cloud/CheckIfNameExists?name=shop-1&defaultApiKey=" + Guid.NewGuid())).StatusCode);
                // Uniqueness is the inverse of existence: a taken name gives 409, a free one 200.
                Assert.Equal(HttpStatusCode.Conflict, (await admin.GetAsync("/Cloud/CheckIfNameUnique?name=shop-1")).StatusCode);
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Cloud/CheckIfNameUnique?name=shop-9")).StatusCode);
            }
        }

        [Fact]
        public async Task SystemKeyAndFingerprintAreVerified()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                // With the stored key and this machine's fingerprint both matching, the check
                // passes.
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Cloud/CheckSystemApiKeyAndFingerprint")).StatusCode);

                // The dashboard issued a new key (308): it is stored
                cloud.Systems["shop-1"].Key = "NEWKEY";
                // The app still answers OK to the browser after the dashboard reports a new key,
                // and it saves that key.
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Cloud/CheckSystemApiKeyAndFingerprint")).StatusCode);
                Assert.Equal("NEWKEY", Plain(Settings.Default.CloudSystemApiKey));

                // A copy on another machine gets a name and key of its own (410)
                cloud.Systems["shop-1"].Fingerprint = "another machine";
                HttpResponseMessage clone = await admin.GetAsync("/Cloud/CheckSystemApiKeyAndFingerprint");
                Assert.Equal(HttpStatusCode.Gone, clone.StatusCode);
                // The 410 body holds the new name, and the key the dashboard issued for "shop-1-2"
                // replaces the stored one.
                Assert.Equal("shop-1-2", await clone.Content.ReadAsStringAsync());
                Assert.Equal(cloud.Systems["shop-1-2"].Key, Plain(Settings.Default.CloudSystemApiKey));
            }
        }

        [Fact]
        public async Task SystemIsRenamedInTheCloud()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                // A rename is a PATCH with a form body; the dashboard drops the old entry, and the
                // settings take the new name together with the key held for it.
                HttpResponseMessage response = await admin.PatchAsync("/Cloud/RenameSystem", Form(("newName", "shop-2")));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.False(cloud.Systems.ContainsKey("shop-1"));
                Assert.Equal(("shop-2", cloud.Systems["shop-2"].Key), (Settings.Default.CloudSystemName, Plain(Settings.Default.CloudSystemApiKey)));

                // A name in use is refused and nothing changes
                cloud.Systems["taken"] = new CloudDashboard.CloudSystem();
                Assert.Equal(HttpStatusCode.Conflict, (await admin.PatchAsync("/Cloud/RenameSystem", Form(("newName", "taken")))).StatusCode);
                Assert.Equal("shop-2", Settings.Default.CloudSystemName);
            }
        }

        [Fact]
        public async Task SystemIsRemovedFromTheCloudAndSettingsCleared()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                // Removing the system empties the dashboard registry and blanks the stored name
                // and key, but the endpoint is kept.
                Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/Cloud/CloudRemoveSystemFromCloud")).StatusCode);
                Assert.Empty(cloud.Systems);
                Assert.Equal(("", "", cloud.Root), (Settings.Default.CloudSystemName, Settings.Default.CloudSystemApiKey, Settings.Default.CloudEndpoint));

                // Removing all settings then blanks the endpoint and the default key too.
                Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/Cloud/CloudRemoveAllSettings")).StatusCode);
                Assert.Equal(("", ""), (Settings.Default.CloudEndpoint, Settings.Default.CloudDefaultApiKey));
            }
        }

        [Fact]
        public async Task StatusIsPostedInTheBackground()
        {
            var (factory, admin, cloud) = await LinkedAsync("shop-1");
            using (factory) using (cloud)
            {
                try
                {
                    // With the minimum cleared, the one-second interval below is accepted with OK
                    // rather than being raised with 429.
                    cloud.MinimumPollSpeed = null;
                    Assert.Equal(HttpStatusCode.OK, (await Link(admin, cloud, "shop-1", "00:00:01", true, "UpdateSettings")).StatusCode);
                    CloudDashboard.CloudSystem system = cloud.Systems["shop-1"];
                    // Waits at most 100 × 100 ms, about ten seconds, for the first partial post,
                    // and stops waiting as soon as one arrives.
                    for (int i = 0; i < 100 && system.PartialPosts == 0; i++)
                    {
                        await Task.Delay(100);
                    }
                    // A full status first, then the changes since
                    Assert.True(system.StatusPosts > 0);
                    Assert.True(system.PartialPosts > 0);
                    // Checks fields of the last full status the dashboard received.
                    Assert.Equal("V1.5", (string)system.Status["ClientMetaData"]["Version"]);
                    Assert.False((bool)system.Status["ExtraMetaData"]["IsEbs50"]);
                    Assert.NotNull(system.Status["OverView"]);
                    // The static flag tells whether the background posting succeeded.
                    Assert.True(CloudCommController.PostingSuccesfull);
                }
                finally
                {
                    // Switches posting off and stops the background poster, so it does not keep
                    // posting after the dashboard is disposed or during the next test of the
                    // collection.
                    Settings.Default.CloudActive = false;
                    CloudCommController.Stop();
                }
            }
        }
    }
}
