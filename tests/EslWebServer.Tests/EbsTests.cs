/*
 * Integration tests for base-station handling, run against a booted web app and a local EbsStandIn
 * station listening on loopback. Each test starts an app with an administrator, adds a station
 * through EbsController, and watches its effects through the page, the API, the SignalR hub and
 * Settings.Default. Controller lists and settings are static, so every test removes its stations
 * in a finally block. The collection attribute keeps these tests from running alongside others
 * that touch the same statics.
 */
using System.Net;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;

namespace EslWebServer.Tests
{
    /// <summary>
    /// xUnit runs classes in one collection one after another, so the static station list and
    /// settings are never shared by two tests at once.
    /// </summary>
    [Collection("Statics")]
    public class EbsTests
    {
        /// <summary>
        /// Routes take this colon form, while the list, page and JSON show the same address with
        /// dots, as in 00.1A.B6.00.00.01.
        /// </summary>
        private const string Mac = "00:1A:B6:00:00:01";

        /// <summary>
        /// A booted app with an administrator, and an API client with that administrator's key.
        /// </summary>
        private static async Task<(HttpClient Page, HttpClient Api, string Key)> StartAsync(AppFactory factory)
        {
            HttpClient page = await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            // The key is read back from the client's default header so that hub connections can
            // send the same header.
            return (page, api, api.DefaultRequestHeaders.GetValues("x-api-key").First());
        }

        /// <summary>
        /// Adds the stand-in behind the licence check and waits until it has told its settings.
        /// </summary>
        private static EslBaseStation AddStandIn(EbsStandIn.Station ebs)
        {
            // The lookup by IPAddress.Loopback on the next line only works while this is the sole
            // station on loopback; the two-station test looks stations up by MAC instead.
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
            // Waits up to 15 s for a connection and for MAC, Channel and Name to be known; a
            // timeout fails the assertion, not the helper.
            Assert.True(SpinWait.SpinUntil(() => bs.Connected && bs.MAC != null && bs.Channel != null && bs.Name != null, 15000));
            return bs;
        }

        [Fact]
        public async Task EbsPageRendersAndTheHubPushesTheStationList()
        {
            using AppFactory factory = new();
            var (page, _, key) = await StartAsync(factory);
            string html = await page.GetStringAsync("/EBS");
            Assert.Contains("id=\"ebsList\"", html);
            Assert.Contains("/EBSHub", html);

            // An unbounded channel keeps every push, so none is lost between reads.
            var pushes = Channel.CreateUnbounded<string>();
            await using HubConnection hub = new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "EBSHub"), o =>
            {
                o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                // Long polling is used because it runs over the plain HTTP handler that the test
                // server gives.
                o.Transports = HttpTransportType.LongPolling;
                o.Headers["x-api-key"] = key;
            }).Build();
            hub.On<string>("UpdateEBSList", s => pushes.Writer.TryWrite(s));
            await hub.StartAsync();
            // A single 20 s budget covers every read that follows, including the loop below.
            using var timeout = new CancellationTokenSource(20000);
            // The first push after connecting already holds the rendered table, even before any
            // station exists.
            Assert.Contains("<table", await pushes.Reader.ReadAsync(timeout.Token));

            using var ebs = new EbsStandIn.Station { Name = "Aisle 7" }.Start(0);
            EslBaseStation bs = AddStandIn(ebs);
            try
            {
                string list;
                // Earlier pushes can predate the station's settings, so reads go on until one
                // contains the station's name.
                do
                {
                    list = await pushes.Reader.ReadAsync(timeout.Token);
                }
                while (!list.Contains("Aisle 7"));
                Assert.Contains("00.1A.B6.00.00.01", list);
                Assert.Contains("baseStationRemoveButton", list);
                // The page route returns a JSON array of [MAC, name] pairs, one per online
                // station.
                Assert.Equal("[[\"00.1A.B6.00.00.01\",\"Aisle 7\"]]", await page.GetStringAsync("/EBS/GetOnlineBaseStations"));
            }
            finally
            {
                // Removing the station in finally keeps it out of the static list that the next
                // test sees.
                EbsController.RemoveBaseStation(bs);
            }
        }

        [Fact]
        public async Task StationBehindTheLicenceIsListedReadSetAndResetThroughTheApi()
        {
            using AppFactory factory = new();
            var (_, api, _) = await StartAsync(factory);
            using var ebs = new EbsStandIn.Station().Start(0);
            EslBaseStation bs = AddStandIn(ebs);
            try
            {
                Assert.Contains("00.1A.B6.00.00.01", await api.GetStringAsync("/api/EBS"));
                // The channel reads 11 before any change; both the lowercase and uppercase setting
                // names are accepted.
                Assert.Equal("11", await api.GetStringAsync($"/api/EBS/{Mac}/channel"));

                Assert.Equal(HttpStatusCode.OK, (await api.PostAsync($"/api/EBS/{Mac}/CHANNEL/15", null)).StatusCode);
                // The versioned route and the plain route reach the same handler.
                Assert.Equal(HttpStatusCode.OK, (await api.PostAsync($"/api/v1.0/EBS/{Mac}/LOCAL_NAME/Aisle7", null)).StatusCode);
                // The API returns before the station confirms, so the test waits until the station
                // object reports both new values.
                Assert.True(SpinWait.SpinUntil(() => bs.Channel == 15 && bs.Name == "Aisle7", 5000));
                // The EbsStandIn station itself holds the new channel, not only the controller's
                // copy.
                Assert.Equal(15, ebs.Channel);
                Assert.Equal("Aisle7", await api.GetStringAsync($"/api/EBS/{Mac}/LOCAL_NAME"));

                // A channel out of range, an unknown setting and a MAC that is no base station's are refused.
                Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync($"/api/EBS/{Mac}/CHANNEL/40", null)).StatusCode);
                Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync($"/api/EBS/{Mac}/COLOUR/red", null)).StatusCode);
                // An unknown MAC is refused with Forbidden, while a bad value or setting on a
                // known MAC gives BadRequest.
                Assert.Equal(HttpStatusCode.Forbidden, (await api.PostAsync("/api/EBS/01:00:5E:00:00:01/CHANNEL/15", null)).StatusCode);
                // None of the refused posts changed the channel that was set to 15 earlier.
                Assert.Equal(15, ebs.Channel);

                Assert.Contains("\"OK\"", await (await api.PostAsync($"/api/EBS/{Mac}/RESET", null)).Content.ReadAsStringAsync());
                // The reset reaches the station as the received line "RX B RESET".
                Assert.True(SpinWait.SpinUntil(() => ebs.Lines.Contains("RX B RESET"), 5000));
                Assert.True(SpinWait.SpinUntil(() => bs.Connected, 15000), "The station reconnects after its reset");
            }
            finally
            {
                EbsController.RemoveBaseStation(bs);
            }
        }

        [Fact]
        public async Task TwoStationsOnOneHostAreKeptApartAndOneIsRemovedThroughThePage()
        {
            using AppFactory factory = new();
            var (page, _, _) = await StartAsync(factory);
            using var one = new EbsStandIn.Station().Start(0);
            using var two = new EbsStandIn.Station { Mac = 0x001AB6000002 }.Start(0);
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)one.Port, EslBaseStationVariant.EBS40, null);
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)two.Port, EslBaseStationVariant.EBS40, null);
            try
            {
                // Each added station is saved as its own ';'-separated entry in BaseStationList.
                Assert.Equal(2, Settings.Default.BaseStationList.Split(';').Length);
                Assert.True(SpinWait.SpinUntil(() => EslNetworkController.FindBaseStation(new MAC_Address("00:1A:B6:00:00:02")) != null, 15000));
                Assert.Equal(HttpStatusCode.OK, (await page.PostAsync("/EBS/Remove", AppFactory.Form(("mac", "00:1A:B6:00:00:02"), ("ip", "127.0.0.1")))).StatusCode);
                // After the removal only the first station's entry is left, in the form
                // ip|port|variant| with an empty last field.
                Assert.Equal("127.0.0.1|" + one.Port + "|EBS40|", Settings.Default.BaseStationList);
            }
            finally
            {
                // ToList takes a snapshot, so stations are removed without enumerating the live
                // collection.
                EslNetworkController.BaseStations.ToList().ForEach(EbsController.RemoveBaseStation);
            }
        }

        [Fact]
        public async Task ReactivationShowsOnTheStationFromStartToStop()
        {
            using AppFactory factory = new();
            var (_, api, _) = await StartAsync(factory);
            using var ebs = new EbsStandIn.Station().AddLabels("AA:BB:CC:DD:EE:01").Start(0);
            EslBaseStation bs = AddStandIn(ebs);
            int raised = 0;
            // Interlocked makes sure that a raise from another thread is still counted.
            Action changed = () => Interlocked.Increment(ref raised);
            EbsController.ReactivationStateChanged += changed;
            try
            {
                Assert.Contains("\"OK\"", await (await api.PostAsync($"/api/EBS/{Mac}/REACTIVATE_START/5", null)).Content.ReadAsStringAsync());
                // The start call sets Reactivating and raises the event once before the response
                // returns.
                Assert.Equal((true, 1), (bs.Reactivating, raised));
                Assert.Contains("\"OK\"", await (await api.PostAsync($"/api/EBS/{Mac}/REACTIVATE_STOP", null)).Content.ReadAsStringAsync());
                // The stop call clears Reactivating and raises the event a second time.
                Assert.Equal((false, 2), (bs.Reactivating, raised));
            }
            finally
            {
                // Unsubscribing keeps this counter from being raised in later tests through the
                // static event.
                EbsController.ReactivationStateChanged -= changed;
                EbsController.RemoveBaseStation(bs);
            }
        }

        [Fact]
        public async Task RoamingSwitchedOnThePageReachesTheLabelsAtOnce()
        {
            using AppFactory factory = new();
            var (page, _, _) = await StartAsync(factory);
            Assert.Equal(HttpStatusCode.OK, (await page.PostAsync("/EBS/SetRoaming", AppFactory.Form(("roamingEnabled", "true")))).StatusCode);
            // The page writes both the saved setting and the live Config value.
            Assert.True(Settings.Default.RoamingEnabled && Config.RoamingEnabled);
            Assert.Equal(HttpStatusCode.OK, (await page.PostAsync("/EBS/SetRoaming", AppFactory.Form(("roamingEnabled", "false")))).StatusCode);
            Assert.False(Config.RoamingEnabled);
        }

        [Fact]
        public async Task AddingAStationThroughTheApiOrThePageIsRefusedByTheLicence()
        {
            using AppFactory factory = new();
            var (page, api, _) = await StartAsync(factory);
            // The licence error text, prefixed with "ERROR: ", is expected from every add route.
            string refused = "ERROR: " + Strings.CantConnectEBSLicense;

            // API responses carry the message as a JSON string, so it is compared in its
            // serialized, escaped form.
            Assert.Contains(Json(refused), await (await api.PostAsync($"/api/EBS/{Mac}/ADD/127.0.0.1/11002/EBS40", null)).Content.ReadAsStringAsync());
            Assert.Contains(Json(refused), await (await api.PostAsync("/api/v2.0/EBS/ADD/127.0.0.1/11002/EBS40", null)).Content.ReadAsStringAsync());
            HttpResponseMessage response = await page.PostAsync("/EBS/Add", AppFactory.Form(("ip", "127.0.0.1"), ("port", "11002"), ("variant", "EBS40")));
            // The page route answers NotFound, with the plain message as its body.
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal(refused, await response.Content.ReadAsStringAsync());
            // Nor can the list the stations are restored from at start be written over the settings API.
            Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync("/api/Settings/Application/BaseStationList/127.0.0.1|11002|EBS40|", null)).StatusCode);

            Assert.Empty(EslNetworkController.BaseStations);
            // Nothing was added by any route and the saved list stays empty.
            Assert.True(string.IsNullOrEmpty(Settings.Default.BaseStationList));
        }

        /// <summary>
        /// Serializes the text as a JSON string literal, quotes and escapes included.
        /// </summary>
        private static string Json(string s) => System.Text.Json.JsonSerializer.Serialize(s);
    }
}
