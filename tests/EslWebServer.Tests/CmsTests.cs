/*
 * Tests the CMS zip upload. UploadAsync builds a zip in memory from named files, posts it as
 * multipart to /api/CMS/uploadzip with an API client, and returns the "result" string of the JSON
 * answer. Files named by a label address become that label's image, which ImageTableHelper reads
 * back from the database.
 */
using System.Data;
using System.IO.Compression;
using System.Text.Json;
using Mivanix.EslControl;
using SkiaSharp;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class CmsTests
    {
        private static async Task<string> UploadAsync(AppFactory factory, params (string Name, byte[] Data)[] files)
        {
            // A first admin is set up before the API client is made.
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            var zip = new MemoryStream();
            // The third argument leaves the MemoryStream open, so zip.ToArray() can still read it
            // once disposing the archive has written the finished zip.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach ((string name, byte[] data) in files)
                {
                    using Stream entry = archive.CreateEntry(name).Open();
                    entry.Write(data);
                }
            }
            HttpResponseMessage response = await api.PostAsync("/api/CMS/uploadzip", new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "zipFile", "cms.zip" } });
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("result").GetString();
        }

        private static byte[] Picture()
        {
            using var bitmap = new SKBitmap(10, 5);
            bitmap.Erase(SKColors.Black);
            // A 10 × 5 all-black PNG, small enough that it has to be resized to the label.
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        [Fact]
        public async Task PicturesAndLayoutsOfTheZipBecomeTheImagesOfTheLabelsTheyAreNamedBy()
        {
            using AppFactory factory = new();
            string layout = "<Layouts><Template Variant=\"H\"><Text X=\"2\" Y=\"2\" Size=\"20\">Sale %CURRENCY%</Text></Template></Layouts>";
            Assert.Equal("OK", await UploadAsync(factory, ("4800000000000001.png", Picture()), ("sub/4800000000000002.xml", System.Text.Encoding.UTF8.GetBytes(layout))));

            Assert.True(ImageTableHelper.GetImageFromDatabase(new MAC_Address("4800000000000001"), out DataRow picture));
            using SKBitmap stretched = SKBitmap.Decode((byte[])picture["Image"]);
            // The 10 × 5 picture is stretched to 296 × 128, so even its bottom-right pixel (295,
            // 127) is black.
            Assert.Equal((296, 128, SKColors.Black), (stretched.Width, stretched.Height, stretched.GetPixel(295, 127)));
            Assert.True(ImageTableHelper.GetImageFromDatabase(new MAC_Address("4800000000000002"), out DataRow drawn));
            using SKBitmap text = SKBitmap.Decode((byte[])drawn["Image"]);
            // The layout is drawn as text on a white ground, so the bottom-right corner stays
            // white.
            Assert.Equal((296, 128, SKColors.White), (text.Width, text.Height, text.GetPixel(295, 127)));
        }

        [Fact]
        public async Task AZipWithAFileNotNamedByALabelSendsNothing()
        {
            using AppFactory factory = new();
            // A single file that is not named by a label fails the whole zip: an error is returned
            // and the valid picture is not stored either.
            Assert.Equal("ERROR: Zip file could not be processed. Check the logs", await UploadAsync(factory, ("4800000000000001.png", Picture()), ("notes.txt", new byte[] { 1 })));
            Assert.False(ImageTableHelper.GetImageFromDatabase(new MAC_Address("4800000000000001"), out _));
        }
    }
}
