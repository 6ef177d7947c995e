/*
 * Exercises template management end to end on an app whose products come from a SQLite source. It
 * covers uploading layout XML, previews rendered per panel type, rules that choose a template for
 * each product, unlinked images, zip import and export, SFTP auto-fetch, and field filling. Most
 * tests start through StartAsync and post forms or multipart uploads as the first administrator.
 * They then check the template folder, Settings.Default, the image database, or rendered PNGs
 * decoded with SkiaSharp. UploadAsync always declares EPD_290 and PreviewAsync asks for that same
 * type, so the preview of an uploaded H layout is what they inspect.
 */
using System.Data;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using SkiaSharp;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Runs one at a time with the other Statics tests, because these tests change Settings.Default
    /// and other static state.
    /// </summary>
    [Collection("Statics")]
    public class TemplatesTests
    {
        /// <summary>A layout for 2.9" panels (H, 296 x 128) with the product's description and price.</summary>
        private const string Layout = "<Layouts><Template Variant=\"H\"><Rect X=\"0\" Y=\"0\" Width=\"296\" Height=\"16\" Color=\"Red\"/>" +
            "<Text X=\"2\" Y=\"20\" Size=\"20\">%DESCRIPTION%</Text><Text Y=\"60\" Align=\"Right\" Size=\"30\">%PRICE% %CURRENCY%</Text></Template></Layouts>";

        private const string Mac = "4800000000000001";

        /// <summary>An app with products A1 (Apple, 1.5) and B2 (Banana, 0.99) from a SQLite source, signed in as the first administrator.</summary>
        private static async Task<(AppFactory Factory, HttpClient Admin)> StartAsync()
        {
            // Ownership of the factory passes to the caller, which disposes it through using
            // (factory).
            var factory = new AppFactory();
            return (factory, await factory.WithProductsAsync("('A1', 'Apple', 1.5), ('B2', 'Banana', 0.99)"));
        }

        private static Task<HttpResponseMessage> UploadAsync(HttpClient client, string name, string text)
        {
            // Builds a multipart body with the panel type EPD_290 in the type field and the
            // template text as a file part named files, carrying the given file name.
            var content = new MultipartFormDataContent { { new StringContent("EPD_290"), "type" }, { new ByteArrayContent(Encoding.UTF8.GetBytes(text)), "files", name } };
            return client.PostAsync("/Template/Upload", content);
        }

        private static async Task<JsonElement> PreviewAsync(HttpClient client) =>
            JsonDocument.Parse(await client.GetStringAsync("/Template/Preview?type=EPD_290")).RootElement;

        private static HttpClient Api(AppFactory factory)
        {
            HttpClient api = factory.CreateApiClient();
            return api;
        }

        [Fact]
        public async Task TemplateIsUploadedListedWithAPreviewOfItsPanelGivenARuleAndDeleted()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                Assert.Contains("Display type", await admin.GetStringAsync("/Template"));
                Assert.Equal(HttpStatusCode.OK, (await UploadAsync(admin, "price.xml", Layout)).StatusCode);
                // Uploads are stored in Settings.Default.NormalizedTemplateFolder under the
                // uploaded name.
                Assert.True(File.Exists(Path.Combine(Settings.Default.NormalizedTemplateFolder, "price.xml")));

                // Single() fails if the EPD_290 preview lists anything besides the uploaded
                // template.
                JsonElement item = (await PreviewAsync(admin)).EnumerateArray().Single();
                Assert.Equal("price.xml", item.GetProperty("template").GetProperty("fileName").GetString());
                using (SKBitmap png = SKBitmap.Decode(item.GetProperty("image").GetBytesFromBase64()))
                {
                    // 296 x 128 is the H panel size given in the summary of Layout.
                    Assert.Equal((296, 128), (png.Width, png.Height));
                }
                // No uploaded template has been asked for EPD_154, and that preview is expected to
                // be empty.
                Assert.Empty((JsonDocument.Parse(await admin.GetStringAsync("/Template/Preview?type=EPD_154")).RootElement).EnumerateArray());
                // two.xml has an empty A variant and an H variant holding a Rect with no position
                // or size.
                await UploadAsync(admin, "two.xml", "<Layouts><Template Variant=\"A\"/><Template Variant=\"H\"><Rect Color=\"Black\"/></Template></Layouts>");
                JsonElement two = (await PreviewAsync(admin)).EnumerateArray().Single(i => i.GetProperty("template").GetProperty("fileName").GetString() == "two.xml");
                using (SKBitmap png = SKBitmap.Decode(two.GetProperty("image").GetBytesFromBase64()))
                {
                    // The bottom-right pixel of the H preview is expected to be black, so the Rect
                    // without coordinates must reach the panel's far corner.
                    Assert.Equal((296, 128, SKColors.Black), (png.Width, png.Height, png.GetPixel(295, 127)));
                }
                Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/Template/Delete?fileName=two.xml")).StatusCode);

                // Saves a rule for price.xml on page 0 with one condition row: field, operator,
                // value and an empty fourth entry. The preview then reports the rule as %ID%=A1.
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/Save", Form(("fileName", "price.xml"), ("page", "0"), ("or", "false"),
                    ("_default", "false"), ("unlinked", "false"), ("conditions[0][0]", "ID"), ("conditions[0][1]", "="), ("conditions[0][2]", "A1"), ("conditions[0][3]", "")))).StatusCode);
                Assert.Equal("%ID%=A1", (await PreviewAsync(admin))[0].GetProperty("template").GetProperty("condition").GetString());
                // Saving settings for a file that was never uploaded is refused with 400.
                Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/Template/Save", Form(("fileName", "none.xml"), ("_default", "true")))).StatusCode);

                Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/Template/Delete?fileName=price.xml")).StatusCode);
                Assert.Empty((await PreviewAsync(admin)).EnumerateArray());
            }
        }

        [Fact]
        public async Task UploadOfAFileThatIsNoTemplateIsRefused()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // Variant ? matches no panel, so the upload is refused with Unknown variant in the
                // response body.
                HttpResponseMessage response = await UploadAsync(admin, "bad.xml", "<Layouts><Template Variant=\"?\"/></Layouts>");
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                Assert.Contains("Unknown variant", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task TemplateSettingsAreSaved()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/SaveTemplateSettings",
                    Form(("currencySymbol", "$"), ("unlinkedId", "NONE"), ("showDefaultImageOnUnlink", "true")))).StatusCode);
                Assert.Equal(("$", "NONE", true), (Settings.Default.CurrencySymbol, Settings.Default.UnlinkedId, Settings.Default.DefaultImageOnUnlink));
                // The saved value must also reach settings.json in the data root.
                // Directory.GetFiles searches only the top folder, and Single() requires exactly
                // one such file there.
                Assert.Contains("\"NONE\"", File.ReadAllText(Directory.GetFiles(factory.DataRoot, "settings.json").Single()));
            }
        }

        [Fact]
        public async Task LinkedLabelGetsItsImageFromTheTemplateAndTheApiPreviewsIt()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                // Uploaded under the name in Settings.Default.DefaultTemplateFile, which the
                // template-file API later reports as default.xml.
                await UploadAsync(admin, Settings.Default.DefaultTemplateFile, Layout);
                // LinkEsls returns the number of labels it linked; here one link binds product A1
                // to the label at Mac.
                Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("A1", EslNetworkController.EslVariantByAddress(new MAC_Address(Mac)), new MAC_Address(Mac), null) }));
                // Apply is expected to render the linked label and store its image, which is then
                // compared byte for byte with the API preview.
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/Apply", Form())).StatusCode);
                Assert.True(ImageTableHelper.GetImageFromDatabase(new MAC_Address(Mac), out DataRow stored));

                HttpClient api = Api(factory);
                byte[] apple = await api.GetByteArrayAsync("/api/Templates/preview/" + Mac + "/A1");
                Assert.Equal((byte[])stored["Image"], apple);
                // Without a product id, the preview is expected to equal the image for A1, the
                // product the label is linked to.
                Assert.Equal(apple, await api.GetByteArrayAsync("/api/Templates/preview/" + Mac));
                // B2 has a different description and price, so its rendering differs.
                Assert.NotEqual(apple, await api.GetByteArrayAsync("/api/Templates/preview/" + Mac + "/B2"));
                // Z9 is not among the products, so the preview answers 404.
                Assert.Equal(HttpStatusCode.NotFound, (await api.GetAsync("/api/Templates/preview/" + Mac + "/Z9")).StatusCode);
                Assert.Equal("default.xml", await api.GetStringAsync("/api/Templates/templatefilename/" + Mac));
            }
        }

        [Fact]
        public async Task WithDefaultImageOnUnlinkAnUnlinkedLabelGetsTheImageOfTheUnlinkedId()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                await UploadAsync(admin, "price.xml", Layout);
                await UploadAsync(admin, "unlinked.xml", "<Layouts><Template Variant=\"H\"><Rect Color=\"Black\"/></Template></Layouts>");
                // Marks unlinked.xml as the template for unlinked labels.
                await admin.PostAsync("/Template/Save", Form(("fileName", "unlinked.xml"), ("page", "0"), ("unlinked", "true")));
                await admin.PostAsync("/Template/SaveTemplateSettings", Form(("currencySymbol", "€"), ("unlinkedId", "NONE"), ("showDefaultImageOnUnlink", "true")));
                Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("A1", EslNetworkController.EslVariantByAddress(new MAC_Address(Mac)), new MAC_Address(Mac), null) }));
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Link/Unlink", Form(("MAC", Mac)))).StatusCode);
                Assert.True(ImageTableHelper.GetImageFromDatabase(new MAC_Address(Mac), out DataRow stored));
                using SKBitmap png = SKBitmap.Decode((byte[])stored["Image"]);
                // After the unlink, the stored image has the black corner of unlinked.xml rather
                // than the price layout, because showDefaultImageOnUnlink is on.
                Assert.Equal(SKColors.Black, png.GetPixel(295, 127));
            }
        }

        [Fact]
        public async Task TemplatesAreImportedFromAZipAndExported()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                var zip = new MemoryStream();
                // With leaveOpen true, the MemoryStream stays usable after the archive is
                // disposed; disposing the archive writes the central directory that ToArray must
                // include.
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    // The entry lies under sub/, and the assertions below expect it flattened to
                    // shelf.xml both in the template folder and in the export.
                    using var writer = new StreamWriter(archive.CreateEntry("sub/shelf.xml").Open());
                    writer.Write(Layout);
                }
                var file = new ByteArrayContent(zip.ToArray());
                file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                JsonElement result = JsonDocument.Parse(await (await Api(factory).PostAsync("/api/Templates/uploadzip",
                    new MultipartFormDataContent { { file, "zipFile", "t.zip" } })).Content.ReadAsStringAsync()).RootElement;
                // The zip API answers with JSON whose result field is OK on success.
                Assert.Equal("OK", result.GetProperty("result").GetString());
                Assert.True(File.Exists(Path.Combine(Settings.Default.NormalizedTemplateFolder, "shelf.xml")));

                using var exported = new ZipArchive(new MemoryStream(await admin.GetByteArrayAsync("/Template/ExportTemplates")));
                Assert.Contains(exported.Entries, e => e.FullName == "shelf.xml");
            }
        }

        [Fact]
        public async Task TheFirstTemplateWhoseConditionHoldsIsChosenElseTheDefault()
        {
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                await UploadAsync(admin, "a.xml", Layout);
                await UploadAsync(admin, "b.xml", Layout);
                // a.xml gets the rule DESCRIPTION = Banana, while b.xml has no rule and so acts as
                // the fallback.
                await admin.PostAsync("/Template/Save", Form(("fileName", "a.xml"), ("page", "0"), ("conditions[0][0]", "DESCRIPTION"), ("conditions[0][1]", "="), ("conditions[0][2]", "Banana")));
                // Runs template selection directly for a product id on an EE290R label at Mac, and
                // requires exactly one chosen template.
                string Chosen(string id) => Template.SelectTemplates(new EslLink(id, EslVariant.EE290R, new MAC_Address(Mac), null), ProductTableHelper.GetProductData(id).Single()).Single().FileName;
                // B2 is Banana, so a.xml wins; A1 is Apple, so selection falls through to b.xml.
                Assert.Equal(("a.xml", "b.xml"), (Chosen("B2"), Chosen("A1")));
                await admin.PostAsync("/Template/Toggle", Form(("fileName", "a.xml"), ("enabled", "false")));
                // A disabled template is skipped even when its condition holds.
                Assert.Equal("b.xml", Chosen("B2"));

                await UploadAsync(admin, "c.xml", "<Layouts><Template Variant=\"H\" Layer=\"promo\"/><Template Variant=\"A\" Layer=\"square\"/></Layouts>");
                // Only layers for the label's variant are listed, with the empty default layer
                // first. The square layer belongs to variant A and is absent.
                Assert.Equal(new[] { "", "promo" }, Template.GetLayersAvailableForVariant(new MAC_Address(Mac)).Keys);
            }
        }

        [Fact]
        public async Task SftpAutoFetchBringsAFilePutOnTheServerIntoTheTemplateFolder()
        {
            // The SSH server's data folder holds tpl/fetched.xml before the app even starts.
            using var sshd = new SshServer();
            Directory.CreateDirectory(Path.Combine(sshd.DataFolder, "tpl"));
            File.WriteAllText(Path.Combine(sshd.DataFolder, "tpl", "fetched.xml"), Layout);
            var (factory, admin) = await StartAsync();
            using (factory)
            {
                Assert.Contains("SFTP auto-fetching", await admin.GetStringAsync("/Template/SetSFTPConnection"));
                string key = Path.Combine(factory.DataRoot, "upload_key");
                // The client key is copied into the data root and passed to the app as the key
                // file path.
                File.Copy(sshd.ClientKeyFile, key);
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/ConnectSFTP", Form(("Ssh.Host", "127.0.0.1"), ("Ssh.Port", sshd.Port.ToString()),
                    ("Ssh.UserName", sshd.UserName), ("Ssh.UseKeyFile", "true"), ("Ssh.KeyFilePath", key), ("Ssh.VerifyHostKey", "true"),
                    ("Ssh.HostKeyFingerprint", sshd.HostKeyFingerprint)))).StatusCode);
                // The with expressions below make copies of this anonymous object that change only
                // Path; each copy is sent as a JSON body.
                var model = new { Hostname = "127.0.0.1", sshd.Port, Username = sshd.UserName, Path = "", IntervalValue = 1, IntervalUnit = (int)TemplateHelper.IntervalUnits.Hours };
                // The folder listing is expected to name tpl under the server's data folder in a
                // data-name attribute.
                Assert.Contains("data-name=\"" + sshd.DataFolder + "/tpl\"", await (await admin.PostAsJsonAsync("/Template/SftpRequestFolder", model)).Content.ReadAsStringAsync());
                Assert.Contains("127.0.0.1:tpl", await (await admin.PostAsJsonAsync("/Template/RequestSFTPIntervalSelector", model with { Path = "tpl" })).Content.ReadAsStringAsync());
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/Template/CompleteSFTPSetup", model with { Path = "tpl" })).StatusCode);

                string fetched = Path.Combine(Settings.Default.NormalizedTemplateFolder, "fetched.xml");
                // Polls up to 100 times at 100 ms, about ten seconds, for auto-fetch to copy the
                // file in; the read below fails if it never arrives.
                for (int i = 0; i < 100 && !File.Exists(fetched); i++)
                {
                    await Task.Delay(100);
                }
                Assert.Equal(Layout, File.ReadAllText(fetched));
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Template/SetSFTPAutoFetch", Form(("SFTPAutoFetchEnabled", "false")))).StatusCode);
                // Turning auto-fetch off is stored in Settings.Default.
                Assert.False(Settings.Default.TemplatesSFTPAutoFetchEnabled);
            }
        }

        [Fact]
        public void FieldsTakeTheProductColumnAndAMissingColumnIsEmpty()
        {
            // The table has only ID and PRICE columns, so it has no COLOUR column.
            var table = new DataTable();
            table.Columns.Add("ID");
            table.Columns.Add("PRICE");
            Settings.Default.CurrencySymbol = "€";
            // Values are matched to columns by position: %ID% gives A1, %PRICE% gives 1.5,
            // %CURRENCY% gives the currency symbol, and %COLOUR%, which has no column, becomes
            // empty.
            Assert.Equal("A1: 1.5 € []", EslImgLayout.FillFields("%ID%: %PRICE% %CURRENCY% [%COLOUR%]", table.Columns, new object[] { "A1", "1.5" }));
            // With a null row, field placeholders stay as written, while %CURRENCY% is still
            // replaced.
            Assert.Equal("%ID%: €", EslImgLayout.FillFields("%ID%: %CURRENCY%", table.Columns, null));
        }
    }
}
