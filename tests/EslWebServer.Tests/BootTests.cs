using System.Net;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class BootTests
    {
        [Fact]
        public async Task PageRequestsWaitForTheBootThenTheControllerIsReady()
        {
            using AppFactory factory = new();
            HttpClient client = factory.CreatePlainClient();

            HttpResponseMessage early = await client.GetAsync("/Home/Index");
            if (early.StatusCode == HttpStatusCode.Redirect)
            {
                Assert.Equal("/Home/Waiting", early.Headers.Location?.OriginalString);
            }

            await factory.WaitUntilReadyAsync(client);
            Assert.True(File.Exists(Path.Combine(factory.DataRoot, "Logs", "ews.log")));

            HttpResponseMessage waiting = await client.GetAsync("/Home/Waiting");
            Assert.Equal(HttpStatusCode.OK, waiting.StatusCode);
            Assert.Contains("CheckIfRetryPossible", await waiting.Content.ReadAsStringAsync());
        }
    }
}
