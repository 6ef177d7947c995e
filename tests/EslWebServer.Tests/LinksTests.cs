/*
 * Tests the v2.0 Links REST API with an API client. It covers reading links, linking and unlinking
 * by request headers, turning layering on and off, change notices over server-sent events, and CSV
 * and JSON bulk changes. StartAsync signs in the first administrator before making the client,
 * because the client uses that administrator's key. It then links two labels directly through
 * EslLink.LinkEsls. SendAsync builds requests under the Links route, requires 200 and parses the
 * JSON body. Results are checked both in that body and in the service's link store through
 * Program().GetLink and TableHelper.Links.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class LinksTests
    {
        private const string Mac1 = "4300000000000001", Mac2 = "4300000000000002", Unlinked = "4300000000000003";

        /// <summary>An app signed in as the first administrator, with an API client of its key and labels 1 and 2 linked to P1 and P2.</summary>
        private static async Task<(AppFactory Factory, HttpClient Api)> StartAsync()
        {
            var factory = new AppFactory();
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            // Links are put in place behind the licence check, which no unlicensed system passes.
            Assert.Equal(2, EslLink.LinkEsls(new List<EslLink> { Link(Mac1, "P1", null), Link(Mac2, "P2", null) }));
            return (factory, api);
        }

        /// <summary>
        /// Builds an EE200 link; a null layer gives an unlayered link.
        /// </summary>
        private static EslLink Link(string mac, string id, string layer) => new(id, EslVariant.EE200, new MAC_Address(mac), layer);

        /// <summary>
        /// The API takes its arguments as request headers such as x-mac-or-id; the tuple list lets
        /// a call pass none, one or several.
        /// </summary>
        private static async Task<JsonElement> SendAsync(HttpClient api, HttpMethod method, string url, params (string Name, string Value)[] headers)
        {
            var request = new HttpRequestMessage(method, "/api/v2.0/Links" + url);
            foreach (var (name, value) in headers)
            {
                request.Headers.Add(name, value);
            }
            HttpResponseMessage response = await api.SendAsync(request);
            // Every call made here must answer 200, so refusals are read from the result field of
            // the JSON, not from the status code.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// The ids are sorted so that comparisons do not depend on the order in which the API lists
        /// links.
        /// </summary>
        private static string[] Ids(JsonElement links) => links.EnumerateArray().Select(l => l.GetProperty("uniqueId").GetString()).OrderBy(i => i).ToArray();

        [Fact]
        public async Task LinksAreReadAllByMacByIdAndInBatches()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // With no header, the API returns every link.
                Assert.Equal(new[] { "P1", "P2" }, Ids(await SendAsync(api, HttpMethod.Get, "")));
                // x-mac-or-id matches a MAC here, and a unique id in the next call.
                JsonElement byMac = await SendAsync(api, HttpMethod.Get, "", ("x-mac-or-id", Mac1));
                Assert.Equal(Mac1, byMac[0].GetProperty("mac").GetString());
                Assert.Equal(new[] { "P2" }, Ids(await SendAsync(api, HttpMethod.Get, "", ("x-mac-or-id", "P2"))));
                // The batch accepts MACs with or without colons. The repeated Mac1 and the
                // unlinked label add nothing, so exactly P1 and P2 come back, once each.
                Assert.Equal(new[] { "P1", "P2" }, Ids(JsonDocument.Parse(await (await api.PostAsJsonAsync("/api/v2.0/Links/batch",
                    new[] { Mac1, "43:00:00:00:00:00:00:02", Mac1, Unlinked })).Content.ReadAsStringAsync()).RootElement));
                // One entry that is not a MAC fails the whole batch with 400.
                Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsJsonAsync("/api/v2.0/Links/batch", new[] { Mac1, "nomac" })).StatusCode);
            }
        }

        [Fact]
        public async Task ANewLinkIsRefusedByTheLicenceAndALinkedLabelIsRelinked()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // The licence refusal arrives as 200, with "ERROR: " and the licence text in
                // result, and nothing is linked.
                JsonElement refused = await SendAsync(api, HttpMethod.Post, "/link", ("x-mac", Unlinked), ("x-id", "P3"));
                Assert.Equal("ERROR: " + Mivanix.EslControl.Languages.Strings.CantLinkLicense, refused.GetProperty("result").GetString());
                Assert.Empty(Program().GetLink(Unlinked));

                // Relinking an already linked label succeeds and replaces its id, leaving a single
                // link.
                Assert.Equal("OK", (await SendAsync(api, HttpMethod.Post, "/link", ("x-mac", Mac1), ("x-id", "P9"))).GetProperty("result").GetString());
                Assert.Equal("P9", Assert.Single(Program().GetLink(Mac1)).UniqueId);
            }
        }

        /// <summary>
        /// Short name for the running service whose link store the tests inspect.
        /// </summary>
        private static EslService Program() => EslCoreWebApplication.Program.MainService;

        [Fact]
        public async Task LinksAreUnlinkedByMacById()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // DELETE /link and POST /unlink both unlink: the first is given a MAC here, the
                // second a unique id.
                Assert.Equal("OK", (await SendAsync(api, HttpMethod.Delete, "/link", ("x-mac-or-id", Mac1))).GetProperty("result").GetString());
                Assert.Equal("OK", (await SendAsync(api, HttpMethod.Post, "/unlink", ("x-mac-or-id", "P2"))).GetProperty("result").GetString());
                Assert.Empty(Program().GetLink(null));
                // The links table is emptied as well, not only the service's view of the links.
                Assert.Empty(TableHelper.Links.Rows);
                // Unlinking a label that has no link answers 200 with an ERROR result.
                Assert.StartsWith("ERROR", (await SendAsync(api, HttpMethod.Post, "/unlink", ("x-mac-or-id", Mac1))).GetProperty("result").GetString());
            }
        }

        [Fact]
        public async Task LayeringIsTurnedOnAndOffAndLayersAreUnlinkedOneByOne()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // Layering starts disabled, and while it is, unlinking a layer is refused.
                Assert.Equal("Disabled", (await SendAsync(api, HttpMethod.Get, "/Layering/config")).GetProperty("result").GetString());
                Assert.StartsWith("ERROR", (await SendAsync(api, HttpMethod.Post, "/unlinklayer", ("x-mac-or-id", Mac1), ("x-layer", "promo"))).GetProperty("result").GetString());
                // Enabling layering sets the Layering setting and adds a Layer column to the links
                // table. A second enable has nothing to change and answers 204.
                Assert.Equal(HttpStatusCode.OK, (await api.PostAsJsonAsync("/api/v2.0/Links/Layering/config", new { enable = true })).StatusCode);
                Assert.True(Settings.Default.Layering);
                Assert.True(TableHelper.Links.Columns.Contains("Layer"));
                Assert.Equal(HttpStatusCode.NoContent, (await api.PostAsJsonAsync("/api/v2.0/Links/Layering/config", new { enable = true })).StatusCode);

                // Mac1 now has three links: the unlayered P1 plus the promo and price layers.
                EslLink.LinkEsls(new List<EslLink> { Link(Mac1, "P5", "promo"), Link(Mac1, "P6", "price") });
                Assert.Equal(3, Program().GetLink(Mac1).Count);
                // DELETE /linklayer removes only the named layer.
                Assert.Equal("OK", (await SendAsync(api, HttpMethod.Delete, "/linklayer", ("x-mac-or-id", Mac1), ("x-layer", "promo"))).GetProperty("result").GetString());
                // The unlayered link reads back as an empty layer string, which sorts before
                // price.
                Assert.Equal(new[] { "", "price" }, Program().GetLink(Mac1).Select(l => l.Layer).OrderBy(l => l));

                // Disabling layering drops the column and the layered links, leaving Mac1 with its
                // unlayered P1 only.
                Assert.Equal(HttpStatusCode.OK, (await api.DeleteAsync("/api/v2.0/Links/Layering/config")).StatusCode);
                Assert.False(Settings.Default.Layering);
                Assert.False(TableHelper.Links.Columns.Contains("Layer"));
                Assert.Equal("P1", Assert.Single(Program().GetLink(Mac1)).UniqueId);
            }
        }

        [Fact]
        public async Task ChangesAreReportedOverSseAndChangedAt()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // changedat answers with a plain-text number, which must grow after a change.
                long before = long.Parse(await api.GetStringAsync("/api/v2.0/Links/changedat"));
                using HttpResponseMessage stream = await api.GetAsync("/api/v2.0/Links/sse/links-changes", HttpCompletionOption.ResponseHeadersRead);
                // The request above returned on headers alone, leaving the event stream open to be
                // read while the unlink below takes place; its type must be text/event-stream.
                Assert.Equal("text/event-stream", stream.Content.Headers.ContentType.MediaType);
                using var reader = new StreamReader(await stream.Content.ReadAsStreamAsync());

                // The unlink runs only after the stream is open, so its change event is sent on
                // that stream.
                await SendAsync(api, HttpMethod.Post, "/unlink", ("x-mac-or-id", Mac2));
                // The ten-second token makes the read throw instead of hanging if no delete event
                // ever arrives.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                string line;
                // Lines are read until one contains a delete event, skipping every other line the
                // stream sends first.
                do
                {
                    line = await reader.ReadLineAsync(timeout.Token);
                }
                while (!line.Contains("\"delete\""));
                // The delete event names the MAC that was unlinked.
                Assert.Contains(Mac2, line);
                Assert.True(long.Parse(await api.GetStringAsync("/api/v2.0/Links/changedat")) > before);
            }
        }

        [Fact]
        public async Task CsvChangesAndReplacementsAreAppliedOrRefusedAsTheLicenceAllows()
        {
            var (factory, api) = await StartAsync();
            using (factory)
            {
                // changestrings takes CSV lines with a header. One unlinked label fails the whole
                // call, so Mac1 keeps P1.
                JsonElement refused = JsonDocument.Parse(await (await api.PostAsJsonAsync("/api/v2.0/Links/changestrings",
                    new[] { "MAC,ID", Mac1 + ",P7", Unlinked + ",P8" })).Content.ReadAsStringAsync()).RootElement;
                Assert.StartsWith("ERROR: " + Mivanix.EslControl.Languages.Strings.CantLinkLicense, refused.GetProperty("result").GetString());
                Assert.Equal("P1", Program().GetLink(Mac1)[0].UniqueId);

                // changelinks takes JSON objects instead of CSV, and relinks Mac1 to P7.
                HttpResponseMessage changed = await api.PostAsJsonAsync("/api/v2.0/Links/changelinks", new[] { new { mac = Mac1, uniqueId = "P7" } });
                Assert.Equal("OK", JsonDocument.Parse(await changed.Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetString());
                Assert.Equal("P7", Program().GetLink(Mac1)[0].UniqueId);

                // replacestrings, given a line without a header, replaces every link with the
                // listed ones. param2 reports one link made, and only P8 remains, with Mac1's P7
                // gone.
                JsonElement replaced = JsonDocument.Parse(await (await api.PostAsJsonAsync("/api/v2.0/Links/replacestrings",
                    new[] { Mac2 + ",P8" })).Content.ReadAsStringAsync()).RootElement;
                Assert.Equal("1", replaced.GetProperty("param2").GetString());
                Assert.Equal(new[] { "P8" }, Program().GetLink(null).Select(l => l.UniqueId));
            }
        }
    }
}
