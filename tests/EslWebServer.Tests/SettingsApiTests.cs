/*
 * Reads and changes application settings by name through the API. Each change must reach both
 * Settings.Default and the settings file, and secrets and unreadable values are refused without
 * changing anything.
 */
using System.Net;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class SettingsApiTests
    {
        [Fact]
        public async Task ApplicationSettingsAreReadAndChangedByNameOverTheApi()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();

            string all = await api.GetStringAsync("/api/Settings/Application");
            Assert.Contains("IdleTimeoutSeconds", all);
            // MqttPassword is left out of the listing.
            Assert.DoesNotContain("MqttPassword", all);

            Assert.Equal(HttpStatusCode.OK, (await api.PostAsync("/api/Settings/Application/IdleTimeoutSeconds/600", null)).StatusCode);
            Assert.Equal(600, Settings.Default.IdleTimeoutSeconds);
            Assert.Contains("600", File.ReadAllText(SettingsManager.FilePath));
            // The single value may come back as a JSON string, so the quotes are trimmed.
            Assert.Equal("600", (await api.GetStringAsync("/api/Settings/Application/IdleTimeoutSeconds")).Trim('"'));

            Assert.Equal(HttpStatusCode.OK, (await api.PostAsync("/api/Settings/Application/CloudPushInterval/00:07:00", null)).StatusCode);
            Assert.Equal(TimeSpan.FromMinutes(7), Settings.Default.CloudPushInterval);

            // A value that does not convert to the setting's type gives 404 and a protected
            // setting gives 400, and neither changes the stored 600.
            Assert.Equal(HttpStatusCode.NotFound, (await api.PostAsync("/api/Settings/Application/IdleTimeoutSeconds/soon", null)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync("/api/Settings/Application/MqttPassword/secret", null)).StatusCode);
            Assert.Equal(600, Settings.Default.IdleTimeoutSeconds);
        }
    }
}
