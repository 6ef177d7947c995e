using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Starts the web app in-process on a fresh temporary data root.
    /// </summary>
    public sealed class AppFactory : WebApplicationFactory<EslCoreWebApplication.Program>
    {
        private static readonly object EnvironmentLock = new();

        public string DataRoot { get; }

        public AppFactory()
        {
            DataRoot = Path.Combine(Path.GetTempPath(), "ews-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataRoot);
            lock (EnvironmentLock)
            {
                Environment.SetEnvironmentVariable("EWS_PERSISTENT_DATA_DIR", DataRoot);
                // Many hosts start in one run: polling watchers keep them under the user's inotify limit.
                Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", "true");
            }
        }

        public HttpClient CreatePlainClient()
        {
            return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }

        /// <summary>
        /// Waits until the boot phase reaches Ready and the controller counts as initialized.
        /// </summary>
        public async Task WaitUntilReadyAsync(HttpClient client)
        {
            for (int i = 0; i < 300; i++)
            {
                string json = await client.GetStringAsync("/Home/CheckIfRetryPossible");
                if (json.Contains("\"retryAllowed\":true") && json.Contains("\"bootPhase\":\"Ready\""))
                {
                    return;
                }
                await Task.Delay(100);
            }
            throw new TimeoutException("The controller did not reach Ready");
        }

        /// <summary>
        /// Waits until EslController.Start has finished for this app (the initializer singleton).
        /// </summary>
        public async Task WaitForBootAsync()
        {
            var initializer = Services.GetRequiredService<EslCoreWebApplication.EslControllerInitializerSingleton>();
            for (int i = 0; i < 300 && !(initializer.IsInitialized && Mivanix.EslControl.EslController.BootPhase == "Ready"); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(initializer.IsInitialized, "The controller did not start");
            Assert.True(string.IsNullOrEmpty(initializer.InitializationError), initializer.InitializationError);
        }

        /// <summary>
        /// A booted app's client (cookies kept, no redirects followed) that sends the antiforgery
        /// token of the login page with every request, as the pages' scripts do.
        /// </summary>
        public async Task<HttpClient> CreateBrowserAsync()
        {
            await WaitForBootAsync();
            HttpClient client = CreatePlainClient();
            string page = await client.GetStringAsync("/Account/Login");
            string header = Regex.Match(page, "var csrfH = \"([^\"]+)\"").Groups[1].Value;
            client.DefaultRequestHeaders.Add(header, Regex.Match(page, "var csrfT = \"([^\"]+)\"").Groups[1].Value);
            client.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");
            return client;
        }

        /// <summary>
        /// A browser signed in as the user; fails when the sign-in is refused.
        /// </summary>
        public async Task<HttpClient> SignInAsync(string username, string password)
        {
            HttpClient client = await CreateBrowserAsync();
            HttpResponseMessage response = await client.PostAsync("/Account/Authenticate", Form(("Username", username), ("Password", password)));
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            return client;
        }

        /// <summary>
        /// Registers the first administrator through ADMIN/ADMIN and returns a browser signed in as it.
        /// </summary>
        public async Task<HttpClient> FirstAdminAsync(string username = "admin1", string password = "Secret-123")
        {
            HttpClient setup = await SignInAsync("ADMIN", "ADMIN");
            HttpResponseMessage response = await setup.PostAsync("/Account/Register",
                Form(("username", username), ("password", password), ("passwordConfirm", password), ("role", "Admin")));
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            return await SignInAsync(username, password);
        }

        /// <summary>
        /// A client that sends an API key stored for the user (admin1 by default).
        /// </summary>
        public HttpClient CreateApiClient(string username = "admin1")
        {
            Guid key = Mivanix.EslControl.AccountTableHelper.GenerateRandomUniqueApiKey(out _);
            Mivanix.EslControl.AccountTableHelper.StoreApiKeyForUser(username, key, out _);
            HttpClient api = CreatePlainClient();
            api.DefaultRequestHeaders.Add("x-api-key", key.ToString());
            return api;
        }

        /// <summary>
        /// Makes a SQLite table PRODUCTS (ID, DESCRIPTION, PRICE) holding the rows given (SQL values) the product source,
        /// then registers the first administrator and returns a browser signed in as it.
        /// </summary>
        public async Task<HttpClient> WithProductsAsync(string rows)
        {
            string source = Path.Combine(DataRoot, "shop.db");
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + source))
            {
                connection.Open();
                using var command = new Microsoft.Data.Sqlite.SqliteCommand("CREATE TABLE PRODUCTS (ID TEXT PRIMARY KEY, DESCRIPTION TEXT, PRICE REAL);" +
                    "INSERT INTO PRODUCTS VALUES " + rows, connection);
                command.ExecuteNonQuery();
            }
            var settings = new Mivanix.EslControl.DatabaseSettings();
            settings.DataConnection.Sql = new() { SqlFormat = Mivanix.EslControl.DBaseType.SQLite, SqlConnectionFormat = Mivanix.EslControl.DBaseType.SQLite, Database = source };
            settings.Settings.Tables.Data = "PRODUCTS";
            settings.Settings.Data = new() { RefreshMethod = Mivanix.EslControl.DataRefreshMethod.Sql, PrimaryKey = new[] { "ID" }, Columns = new() { Id = "ID", Description = "DESCRIPTION" } };
            settings.Save();
            return await FirstAdminAsync();
        }

        public static FormUrlEncodedContent Form(params (string Key, string Value)[] fields)
        {
            return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // A file watcher whose folder is deleted before it is disposed keeps its inotify instance (128 per user).
            if (Mivanix.EslControl.EslFileWatcher.Folder?.StartsWith(DataRoot, StringComparison.Ordinal) == true)
            {
                Mivanix.EslControl.EslFileWatcher.Stop();
            }
            try
            {
                Directory.Delete(DataRoot, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
