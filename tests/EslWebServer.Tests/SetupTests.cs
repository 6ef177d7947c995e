/*
 * Checks the setup page's list of steps and when each step counts as done. StepsAsync scrapes the
 * GetSteps HTML into a map from each step's link to its data-done flag. The test compares that map
 * before and after it configures a product source and a template.
 */
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class SetupTests
    {
        private static async Task<Dictionary<string, bool>> StepsAsync(HttpClient client)
        {
            string html = await client.GetStringAsync("/Setup/GetSteps");
            // Each match takes the data-done value and the link path after its leading slash. A
            // step whose markup differs from this pattern is not counted.
            return Regex.Matches(html, "data-done=\"(\\w+)\">\\s*<i[^>]*></i>\\s*<a href=\"/([^\"]+)\"")
                .ToDictionary(m => m.Groups[2].Value, m => m.Groups[1].Value == "true");
        }

        [Fact]
        public async Task SetupPageListsTheStepsAndAStepIsDoneOnceItsStateIsThere()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("/Setup/GetSteps", await admin.GetStringAsync("/Setup"));
            Dictionary<string, bool> steps = await StepsAsync(admin);
            Assert.Equal(new[] { "Account/Register", "Database", "EBS", "Template", "Link" }, steps.Keys);
            // A fresh install with one administrator has only the registration step done.
            Assert.Equal(new[] { true, false, false, false, false }, steps.Values);

            string source = Path.Combine(factory.DataRoot, "shop.db");
            using (var connection = new SqliteConnection("Data Source=" + source))
            {
                connection.Open();
                using var command = new SqliteCommand("CREATE TABLE PRODUCTS (ID TEXT PRIMARY KEY, DESCRIPTION TEXT); INSERT INTO PRODUCTS VALUES ('A1', 'Apple')", connection);
                command.ExecuteNonQuery();
            }
            // The settings are set in memory on DatabaseSettings.Default and not saved, and the
            // reload below loads the products from them.
            DatabaseSettings.Default.DataConnection.Sql = new Sql { SqlFormat = DBaseType.SQLite, SqlConnectionFormat = DBaseType.SQLite, Database = source };
            DatabaseSettings.Default.Settings.Tables.Data = "PRODUCTS";
            DatabaseSettings.Default.Settings.Data = new Data { RefreshMethod = DataRefreshMethod.Sql, PrimaryKey = new[] { "ID" }, Columns = new DataColumns { Id = "ID", Description = "DESCRIPTION" } };
            Assert.True(ProductTableHelper.ReloadProducts());
            // One template file in the normalized template folder is enough to mark the Template
            // step done.
            Directory.CreateDirectory(Settings.Default.NormalizedTemplateFolder);
            File.WriteAllText(Path.Combine(Settings.Default.NormalizedTemplateFolder, "shelf.xml"), "<templates />");

            // Database and Template are now done. EBS and Link stay open because the test adds no
            // station and links nothing.
            Assert.Equal(new[] { true, true, false, true, false }, (await StepsAsync(admin)).Values);
        }
    }
}
