/*
 * Drives the link pages of the web interface with an administrator's HTTP client. Each result is
 * checked in the returned HTML or text, and again in the link store read through
 * MainService.GetLink. Each test starts its own AppFactory, in which StartAsync links two labels
 * directly through EslLink.LinkEsls; the web calls then relink, unlink or refuse. PostAsync sends
 * a form, checks the status code and returns the body for text checks. The using block disposes
 * the factory when each test ends.
 */
using System.Net;
using System.Net.Http.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class LinkUiTests
    {
        /// <summary>
        /// StartAsync links Mac1 and Mac2; Unlinked never gets a link and is used to provoke the
        /// licence refusal.
        /// </summary>
        private const string Mac1 = "4300000000000001", Mac2 = "4300000000000002", Unlinked = "4300000000000003";

        /// <summary>An administrator's browser, with labels 1 and 2 linked (behind the licence check) to P1 and P2.</summary>
        private static async Task<(AppFactory Factory, HttpClient Admin)> StartAsync()
        {
            var factory = new AppFactory();
            HttpClient admin = await factory.FirstAdminAsync();
            // LinkEsls returns how many links were made, so 2 means both labels were linked; the
            // null last argument leaves the links without a layer.
            Assert.Equal(2, EslLink.LinkEsls(new List<EslLink> { new("P1", EslVariant.EE200, new MAC_Address(Mac1), null), new("P2", EslVariant.EE200, new MAC_Address(Mac2), null) }));
            return (factory, admin);
        }

        /// <summary>
        /// Given null, GetLink returns every link, which the inactive-label test relies on to see
        /// that none are left.
        /// </summary>
        private static List<EslLink> Links(string macOrId) => EslCoreWebApplication.Program.MainService.GetLink(macOrId);

        private static async Task<string> PostAsync(HttpClient client, string url, HttpStatusCode expected, params (string, string)[] fields)
        {
            HttpResponseMessage response = await client.PostAsync(url, AppFactory.Form(fields));
            // The status is checked before the body is read, so a wrong status fails here rather
            // than later as a missing-text mismatch.
            Assert.Equal(expected, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task TheLinksPageListsTheLinksInPages()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // The page must contain loadLinks; the link rows themselves come from
                // GetPagination.
                Assert.Contains("loadLinks", await admin.GetStringAsync("/Link"));
                HttpResponseMessage wrapper = await admin.GetAsync("/Link/GetPagination");
                string html = await wrapper.Content.ReadAsStringAsync();
                Assert.Contains(Mac1, html);
                Assert.Contains(Mac2, html);
                // GetPagination names its table in a TableId header, which the page request must
                // send back to address the same table.
                string tableId = wrapper.Headers.GetValues("TableId").Single();
                // With one item per page only one of the two labels fits; sorted on column 2, that
                // label is Mac2.
                HttpResponseMessage page = await admin.PostAsJsonAsync("/Link/PaginationRequest", new { ItemsPerPage = 1, CurrentPage = 1, SortColumn = 2, TableId = tableId, PaginationController = "Link", PaginationAction = "PaginationRequest", TableType = 3 });
                html = await page.Content.ReadAsStringAsync();
                Assert.Contains(Mac2, html);
                Assert.DoesNotContain(Mac1, html);
            }
        }

        [Fact]
        public async Task AQuickLinkOfANewLabelIsRefusedByTheLicenceAndALinkedLabelIsRelinked()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // Even with forced set, the licence refuses a label without a link: the answer is
                // still 200, it carries the CantLinkLicense text, and no link is made.
                Assert.Contains(Strings.CantLinkLicense, await PostAsync(admin, "/Link/Link", HttpStatusCode.OK, ("MAC", Unlinked), ("id", "P3"), ("forced", "true")));
                Assert.Empty(Links(Unlinked));
                // A label that already has a link is relinked, and its single link now carries P9
                // instead of P1.
                Assert.Contains(Strings.LinkForced, await PostAsync(admin, "/Link/Link", HttpStatusCode.OK, ("MAC", Mac1), ("id", "P9"), ("forced", "true")));
                Assert.Equal("P9", Assert.Single(Links(Mac1)).UniqueId);
            }
        }

        [Fact]
        public async Task ALabelIsUnlinkedThroughThePage()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // A GET serves the unlink page; the POST below on the same path does the
                // unlinking.
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Link/UnLink")).StatusCode);
                Assert.Contains(Strings.UnlinkedSuccessfully, await PostAsync(admin, "/Link/Unlink", HttpStatusCode.OK, ("MAC", Mac1)));
                Assert.Empty(Links(Mac1));
                // A second unlink of the same label still answers 200, but with a warning alert in
                // place of the success text.
                Assert.Contains("alert-warning", await PostAsync(admin, "/Link/Unlink", HttpStatusCode.OK, ("MAC", Mac1)));
                // Mac2's link is untouched by unlinking Mac1.
                Assert.Single(Links(Mac2));
            }
        }

        [Fact]
        public async Task TheLayerToUnlinkOfALabelWithTwoLayersIsPicked()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // Layering has to be on before a second link on the same label can carry a layer.
                Assert.True(LinkTableHelper.EnableLayeringAndReloadLinks());
                Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("P7", EslVariant.EE200, new MAC_Address(Mac1), "promo") }));
                // With two links on the label, Unlink removes nothing. It answers with a choice of
                // layers that posts to UnlinkLayer, and both links remain.
                string choice = await PostAsync(admin, "/Link/Unlink", HttpStatusCode.OK, ("MAC", Mac1));
                Assert.Contains("data-layer=\"promo\"", choice);
                Assert.Contains("/Link/UnlinkLayer", choice);
                Assert.Equal(2, Links(Mac1).Count);
                // Removing the promo layer leaves only the unlayered P1 link.
                Assert.Contains("promo", await PostAsync(admin, "/Link/UnlinkLayer", HttpStatusCode.OK, ("MAC", Mac1), ("layer", "promo")));
                Assert.Equal("P1", Assert.Single(Links(Mac1)).UniqueId);
            }
        }

        [Fact]
        public async Task ALinkFileIsRefusedForNewLabelsAndAppliedToLinkedOnes()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Link/UploadLinkFile")).StatusCode);
                // The CSV text is posted as a multipart file field named file, which both upload
                // actions read.
                async Task<HttpResponseMessage> Upload(string action, string csv) =>
                    await admin.PostAsync("/Link/" + action, new MultipartFormDataContent { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(csv)), "file", "upload.csv" } });
                // The file mixes a linked label with an unlinked one. The unlinked row trips the
                // licence, and the whole file is refused with 400, so the Mac1 row is not applied
                // either.
                HttpResponseMessage refused = await Upload("CsvUploadChangeFile", $"{Mac1},P7\n{Unlinked},P3\n");
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains(Strings.CantLinkLicense, await refused.Content.ReadAsStringAsync());
                Assert.Equal("P1", Assert.Single(Links(Mac1)).UniqueId);
                // The replacement file, with its header row, relinks Mac1 to P7 and drops every
                // link it does not list, so Mac2 loses its link.
                Assert.Equal(HttpStatusCode.OK, (await Upload("CsvUploadReplacement", $"MAC,ID\n{Mac1},P7\n")).StatusCode);
                Assert.Equal("P7", Assert.Single(Links(Mac1)).UniqueId);
                Assert.Empty(Links(Mac2));
            }
        }

        [Fact]
        public async Task InactiveLinksAreFoundAndUnlinked()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // With a one-day cutoff (TimeSpan text 1.00:00:00), no freshly linked label counts
                // as inactive, and the answer is 204.
                await PostAsync(admin, "/Link/SearchInactiveEsls", HttpStatusCode.NoContent, ("cutoff", "1.00:00:00"));
                // A zero cutoff counts both linked labels, and the count comes back as the plain
                // text 2.
                Assert.Equal("2", await PostAsync(admin, "/Link/SearchInactiveEsls", HttpStatusCode.OK, ("cutoff", "00:00:00")));
                // Unlinking with the same cutoff removes both labels and again returns the count.
                Assert.Equal("2", await PostAsync(admin, "/Link/UnlinkInactiveEsls", HttpStatusCode.OK, ("cutoff", "00:00:00")));
                Assert.Empty(Links(null));
                // With no links left, the same request answers 400.
                await PostAsync(admin, "/Link/UnlinkInactiveEsls", HttpStatusCode.BadRequest, ("cutoff", "00:00:00"));
            }
        }
    }
}
