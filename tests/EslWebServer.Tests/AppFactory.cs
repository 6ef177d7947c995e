using Microsoft.AspNetCore.Mvc.Testing;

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

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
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
