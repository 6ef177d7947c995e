/*
 * Integration tests for the label list, the image preview, quick linking and the product modals,
 * run against an app seeded with three products from a SQLite source. Labels come from a local
 * EbsStandIn station and are linked through EslLink.LinkEsls, and then the page, the ESLHub
 * SignalR hub and the form routes are checked. The hub is driven by a filter call followed by one
 * read from a push channel, so each call is paired with exactly one push in order. Stations are
 * removed in finally because the controller lists are static.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Shares the "Statics" collection with the other test classes, so none of them runs at the
    /// same time as these tests.
    /// </summary>
    [Collection("Statics")]
    public class EslTests
    {
        /// <summary>
        /// Labels on the EbsStandIn station; Hex turns AA:BB:CC:DD:EE:01 into 0000AABBCCDDEE01, the
        /// form the list shows.
        /// </summary>
        private const string Label1 = "AA:BB:CC:DD:EE:01", Label2 = "AA:BB:CC:DD:EE:02", Label3 = "AA:BB:CC:DD:EE:03";

        /// <summary>An administrator's app with products P1 Apple, P10 Banana and P2 Cherry from a SQLite source.</summary>
        private static async Task<(AppFactory Factory, HttpClient Admin)> StartAsync()
        {
            var factory = new AppFactory();
            // The IDs are chosen so that "P1" is a prefix of "P10" but not of "P2"; the quick-link
            // test relies on this.
            return (factory, await factory.WithProductsAsync("('P1', 'Apple', 1.5), ('P10', 'Banana', 0.99), ('P2', 'Cherry', 3)"));
        }

        /// <summary>The label's address as the list shows it (the stand-in's labels have 8-byte addresses).</summary>
        private static string Hex(string mac) => "0000" + mac.Replace(":", "");

        [Fact]
        public async Task TheLabelListShowsLinkedLabelsSearchesFiltersAndUpdatesLive()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // The page is rendered with a search and a filter in its query, and still has to
                // contain the list container and the hub path.
                string page = await admin.GetStringAsync("/ESL?search=Apple&filter=Linked");
                Assert.Contains("id=\"esllocal\"", page);
                Assert.Contains("/ESLHub", page);
                Assert.Contains("\"Description\"", await admin.GetStringAsync("/ESL/GetColumnNames"));

                // PollSeconds = 1 makes the station poll its labels often enough that a poll
                // arrives within the read timeout.
                using var ebs = new EbsStandIn.Station { Name = "Aisle 5", PollSeconds = 1 }.AddLabels(Label1, Label2, Label3).Start(0);
                EbsController.AddBaseStation(IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
                EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
                try
                {
                    // Labels can only be linked once the image updater lists them as active; this
                    // waits up to 15 s for all three.
                    Assert.True(SpinWait.SpinUntil(() => new[] { Label1, Label2, Label3 }.All(m => EslImageUpdater.EslList.GetItem(new MAC_Address(m))?.IsActive == true), 15000));
                    // LinkEsls returns the number of links made, here three: P1 to Label1, P10 to
                    // Label2 and P2 to Label3.
                    Assert.Equal(3, EslLink.LinkEsls(new[] { ("P1", Label1), ("P10", Label2), ("P2", Label3) }
                        .Select(l => new EslLink(l.Item1, EslImageUpdater.EslList.GetItem(new MAC_Address(l.Item2)).Variant, new MAC_Address(l.Item2), null)).ToList()));

                    var pushes = Channel.CreateUnbounded<string>();
                    string key = factory.CreateApiClient().DefaultRequestHeaders.GetValues("x-api-key").First();
                    await using HubConnection hub = new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "ESLHub"), o =>
                    {
                        o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                        o.Transports = HttpTransportType.LongPolling;
                        o.Headers["x-api-key"] = key;
                    }).Build();
                    hub.On<string>("UpdateESLList", s => pushes.Writer.TryWrite(s));
                    await hub.StartAsync();
                    using var timeout = new CancellationTokenSource(30000);
                    // Sends the filter options and returns the next push; a call that pushes
                    // nothing would wait until the 30 s timeout runs out.
                    async Task<string> Filter(string search, string[] filters, bool not = false)
                    {
                        await hub.InvokeAsync("UpdateFilterOptions", search, filters, false, false, false, false, not);
                        return await pushes.Reader.ReadAsync(timeout.Token);
                    }

                    string all = await Filter("", Array.Empty<string>());
                    Assert.All(new[] { Label1, Label2, Label3 }, m => Assert.Contains(Hex(m), all));
                    // Asks for the listed columns of the given addresses only; the returned rows
                    // carry the product description and the station name.
                    string rows = await hub.InvokeAsync<string>("GetESLList", new[] { "MAC", "ID", "Description", "Status", "BaseStation" }, new[] { Hex(Label1) });
                    Assert.Contains("Apple", rows);
                    Assert.Contains("Aisle 5", rows);
                    // The signal status of a freshly polled label is rendered as either good or
                    // medium.
                    Assert.Matches("eslstatus (good|medium)", rows);

                    string banana = await Filter("banana", Array.Empty<string>());
                    Assert.Contains(Hex(Label2), banana);
                    Assert.DoesNotContain(Hex(Label1), banana);
                    // With not set, the search and filter are inverted: Label1, linked to Apple,
                    // is left out and Label3 (Cherry) is shown.
                    string notApple = await Filter("Apple", new[] { "Linked" }, not: true);
                    Assert.DoesNotContain(Hex(Label1), notApple);
                    Assert.Contains(Hex(Label3), notApple);
                    // All three labels are active, so the Offline filter gives no rows at all.
                    Assert.DoesNotContain("eslrow", await Filter("", new[] { "Offline" }));

                    // A poll of a label in view is pushed without asking.
                    await Filter("", Array.Empty<string>());
                    // The filter reset just before this consumed its own push, so the next push
                    // read here comes from the poll of the label in view.
                    await hub.InvokeAsync("SetVisibleMACs", new[] { Hex(Label3) });
                    string update = await pushes.Reader.ReadAsync(timeout.Token);
                    Assert.Contains(Hex(Label3), update);
                    Assert.Contains("Cherry", update);
                }
                finally
                {
                    EbsController.RemoveBaseStation(bs);
                }
            }
        }

        [Fact]
        public async Task ThePreviewShowsTheProductAsTheTemplateDrawsIt()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                const string mac = "4800000000000001";
                const string layout = "<Layouts><Template Variant=\"H\"><Text X=\"2\" Y=\"20\" Size=\"20\">%DESCRIPTION%</Text></Template></Layouts>";
                // The layout prints the product description, so two products give different
                // images; it is uploaded under the default template file name for type EPD_290.
                var upload = new MultipartFormDataContent { { new StringContent("EPD_290"), "type" }, { new ByteArrayContent(Encoding.UTF8.GetBytes(layout)), "files", Settings.Default.DefaultTemplateFile } };
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/Upload", upload)).StatusCode);

                // The preview is returned as a PNG data URL; the bytes after the comma are Base64
                // decoded.
                async Task<byte[]> Preview(string uid)
                {
                    HttpResponseMessage response = await admin.PostAsync("/ESL/Preview", Form(("uids", uid), ("MACs", mac)));
                    string dataUrl = await response.Content.ReadAsStringAsync();
                    Assert.StartsWith("data:image/png;base64,", dataUrl);
                    return Convert.FromBase64String(dataUrl.Substring(dataUrl.IndexOf(',') + 1));
                }
                byte[] apple = await Preview("P1");
                // The page preview and the API preview of the same label and product give
                // identical bytes.
                Assert.Equal(await factory.CreateApiClient().GetByteArrayAsync("/api/Templates/preview/" + mac + "/P1"), apple);
                Assert.NotEqual(apple, await Preview("P2"));
                // Previewing an image does not store it in the image table for that address.
                Assert.False(ImageTableHelper.GetImageFromDatabase(new MAC_Address(mac), out _));
            }
        }

        [Fact]
        public async Task AQuickLinkIdMatchingTwoProductsOffersBothAndLinksTheChosenOne()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                const string mac = "4300000000000001";
                // The address is first linked to P2, so the link made at the end of the test has
                // to replace that link.
                Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("P2", EslVariant.EE200, new MAC_Address(mac), null) }));
                // The ID P1 matches both P1 and P10 as candidates, which is why the chooser is
                // offered.
                Assert.Contains("2", await admin.GetStringAsync("/Link/GetLinkProductCandidatesForID?id=P1"));
                HttpResponseMessage chooser = await admin.PostAsync("/Link/GetMultipleProductsTable", Form(("id", "P1"), ("MAC", mac)));
                Assert.Contains("/ESL/GetProductTable", await chooser.Content.ReadAsStringAsync());
                string chooserFor = await (await admin.PostAsync("/Link/GetMultipleProductsTable", Form(("id", "P1 & P2"), ("MAC", mac)))).Content.ReadAsStringAsync();
                // An ID with spaces and '&' is URL-encoded into the chooser's script, so it
                // reaches the table route as one search value.
                Assert.Contains("'?originalSearch=' + 'P1%20%26%20P2'", chooserFor);

                HttpResponseMessage table = await admin.GetAsync("/ESL/GetProductTable?originalSearch=P1&searchFilter=P1");
                string html = await table.Content.ReadAsStringAsync();
                Assert.Contains("Apple", html);
                Assert.Contains("Banana", html);
                // The search filter P1 matches Apple (P1) and Banana (P10) but not Cherry (P2).
                Assert.DoesNotContain("Cherry", html);
                // The TableId header from the table response ties this pagination request to that
                // table; sorting column 1 descending puts Banana before Apple.
                HttpResponseMessage page = await admin.PostAsJsonAsync("/ESL/QuickLinkSimplePaginationRequest?originalSearch=P1",
                    new { ItemsPerPage = 10, SortColumn = 1, SortAscending = false, TableId = table.Headers.GetValues("TableId").Single(), PaginationController = "ESL" });
                Assert.Matches("(?s)Banana.*Apple", await page.Content.ReadAsStringAsync());
                // the chooser's rows-per-page choice is stored (its action carries the search) and it opens with it
                Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync("/Account/ItemsPerPagePaginator", Form(("itemsPerPage", "25"), ("paginationController", "ESL"),
                    ("paginationAction", "QuickLinkSimplePaginationRequest?originalSearch=P1")))).StatusCode);
                // The saved rows-per-page value of 25 is preselected the next time the chooser
                // opens.
                Assert.Contains("<option value=\"25\" selected=\"selected\">", await admin.GetStringAsync("/ESL/GetProductTable?originalSearch=P1"));

                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Link/Link", Form(("MAC", mac), ("id", "P10")))).StatusCode);
                // Linking P10 leaves exactly one link on the address, so the earlier link to P2 is
                // gone.
                Assert.Equal("P10", Assert.Single(EslCoreWebApplication.Program.MainService.GetLink(mac)).UniqueId);
            }
        }

        [Fact]
        public async Task TheProductModalsShowTheChooserAndAProductWithItsLabels()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                const string mac = "4300000000000002";
                Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("P10", EslVariant.EE200, new MAC_Address(mac), null) }));
                string info = await admin.GetStringAsync("/ESL/ProductInfo?uid=P10");
                Assert.Contains("Banana", info);
                Assert.Contains(mac, info);
                // An unknown product ID gives NotFound instead of an empty modal.
                Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/ESL/ProductInfo?uid=Z9")).StatusCode);
                // The product selector embeds the paginated simple view for its search.
                Assert.Contains("GetSimpleViewPagination", await admin.GetStringAsync("/ESL/ProductSelect?search=Ban"));
            }
        }
    }
}
