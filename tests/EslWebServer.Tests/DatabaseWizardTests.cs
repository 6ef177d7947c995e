using System.Net;
using System.Text.Json;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    /// <summary>The data-source wizard of /Database, driven with the requests its pages send.</summary>
    [Collection("Statics")]
    public class DatabaseWizardTests
    {
        internal static MultipartFormDataContent CsvFile(string text, params (string Key, string Value)[] fields)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text)), "file", "products.csv" } };
            foreach (var (key, value) in fields)
            {
                content.Add(new StringContent(value), key);
            }
            return content;
        }

        /// <summary>The finish of every source: schedule, system tables kept locally, read-only with local changes kept.</summary>
        internal static async Task FinishAsync(HttpClient admin, string afterSchedule = "_AskGeneratedTables")
        {
            HttpResponseMessage schedule = await admin.PostAsync("/Database/SubmitSchedule", AppFactory.Form(("freqNumber", "1"), ("freqUnit", "Hours"), ("start", "2026-01-01T00:00:00Z")));
            Assert.Equal(afterSchedule, JsonSerializer.Deserialize<string>(await schedule.Content.ReadAsStringAsync()));
            HttpResponseMessage location = await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(("location", "Local")));
            string step = await location.Content.ReadAsStringAsync();
            Assert.True(location.StatusCode == HttpStatusCode.OK, step);
            if (step.Contains("_AskReadOnly"))
            {
                HttpResponseMessage permission = await admin.PostAsync("/Database/SubmitWritePermission", AppFactory.Form(("permission", "false")));
                Assert.Equal("_AskLocalOverWriteMode", JsonSerializer.Deserialize<string>(await permission.Content.ReadAsStringAsync()));
            }
            HttpResponseMessage finish = await admin.PostAsync("/Database/SubmitWriteLocalOverWriteMode", AppFactory.Form(("localOverWriteMode", "Never")));
            string done = await finish.Content.ReadAsStringAsync();
            Assert.True(finish.StatusCode == HttpStatusCode.OK, done);
            Assert.Contains("/Account/Login", done);
        }

        /// <summary>F1, F3: an uploaded CSV becomes the product source (Output/dbase.csv); C4 then imports a change file into it.</summary>
        [Fact]
        public async Task UploadedCsvBecomesTheProductSourceAndTakesAChangeFile()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("/Database/CSV", await admin.GetStringAsync("/Database/NewConnectionWizard"));
            Assert.Contains("upload(event)", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_CsvUpload"));

            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Database/InitializeCsvTestConnection", null)).StatusCode);
            HttpResponseMessage preview = await admin.PostAsync("/Database/CSVUpload", CsvFile("SKU;NAME;PRICE\nA1;Apple;1,20\nB2;Banana;0,99\n", ("isNewSource", "true")));
            Assert.Contains("tablePreview", await preview.Content.ReadAsStringAsync());
            HttpResponseMessage table = await admin.PostAsync("/Database/SubmitNewCSVTable", AppFactory.Form(("headers[]", "SKU"), ("headers[]", "NAME"), ("headers[]", "PRICE"),
                ("primaryKey[]", "0"), ("id", "0"), ("name", "1")));
            Assert.Equal("_AskFrequency", JsonSerializer.Deserialize<string>(await table.Content.ReadAsStringAsync()));
            await FinishAsync(admin);

            Assert.Equal(DataRefreshMethod.Csv, DatabaseSettings.Default.Settings.Data.RefreshMethod);
            Assert.True(File.Exists(Path.Combine(factory.DataRoot, "Output", "dbase.csv")));
            Assert.Equal("Banana", ProductTableHelper.GetProductData("B2", exactMatch: true).Single()["NAME"]);

            admin = await factory.SignInAsync("admin1", "Secret-123");
            HttpResponseMessage change = await admin.PostAsync("/Database/CsvUploadChangeFile", CsvFile("SKU;NAME;PRICE\nC3;Cherry;3,10\n"));
            Assert.Equal("_OkNewImport", JsonSerializer.Deserialize<string>(await change.Content.ReadAsStringAsync()));
            Assert.Equal(3, ProductTableHelper.ProductTableCount);
        }
    }
}
