using System.Net;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using EslCoreWebApplication;
using EslCoreWebApplication.General;
using HttpStandIns;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Tests in the Statics collection run one after another under xUnit, which keeps them from
    /// racing on the shared static settings and helpers.
    /// </summary>
    [Collection("Statics")]
    public class AdvancedTests
    {
        [Fact]
        public async Task DashboardThresholdsAreSaved()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();

            // Only the posted threshold changes
            HttpResponseMessage response = await admin.PostAsync("/Advanced/SetESLsStatusSensitivity", Form(("warningThreshold", "15")));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Posting only warningThreshold leaves the error threshold at 25, so the action must
            // not reset a field that is absent from the form.
            Assert.Equal((15, 25), (Settings.Default.WarnStatusLinkedProblemsPercentage, Settings.Default.ErrStatusLinkedProblemsPercentage));
            // The new value must reach both the JSON file at SettingsManager.FilePath and the
            // placeholder on the settings page.
            Assert.Contains("\"WarnStatusLinkedProblemsPercentage\": 15", File.ReadAllText(SettingsManager.FilePath));
            Assert.Contains("placeholder=\"15\"", await admin.GetStringAsync("/Advanced/DashboardSettings"));
        }

        [Fact]
        public async Task ApplicationSettingsAreEditedThroughThePage()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            string page = await admin.GetStringAsync("/Advanced/ApplicationSettings");
            // Editable settings appear as lists[Name] inputs, and BaseStationList is left off the
            // page.
            Assert.Contains("name=\"lists[IdleTimeoutSeconds]\"", page);
            Assert.DoesNotContain("lists[BaseStationList]", page);

            // A hidden setting (base stations are added through the licence check) is not set
            HttpResponseMessage saved = await admin.PostAsync("/Advanced/ApplicationSettings",
                Form(("lists[IdleTimeoutSeconds]", "600"), ("lists[RoamingEnabled]", "True"), ("lists[BaseStationList]", "127.0.0.1|11002|EBS40")));
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.Contains("value=\"600\"", await saved.Content.ReadAsStringAsync());
            // The posted BaseStationList is dropped and stays empty. The two visible fields are
            // stored, with the string True read as a bool.
            Assert.Equal((600, true, ""), (Settings.Default.IdleTimeoutSeconds, Settings.Default.RoamingEnabled, Settings.Default.BaseStationList));

            // A value that does not parse as a number fails the request with 500 and leaves the
            // earlier 600 in place, so a bad field must not half-apply.
            HttpResponseMessage refused = await admin.PostAsync("/Advanced/ApplicationSettings", Form(("lists[IdleTimeoutSeconds]", "ten")));
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Equal(600, Settings.Default.IdleTimeoutSeconds);
        }

        [Fact]
        public async Task NoLicenceCanBeActivated()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using StandInServer tool = new RegistrationTool().Start(0);
            Settings.Default.LicenseRegistrationToolUrl = tool.Root;

            string page = await admin.GetStringAsync("/Advanced/License");
            // The fingerprint must be eight groups of four uppercase hex digits joined by hyphens,
            // and the page must show it.
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){7}$", LicenseController.Fingerprint);
            Assert.Contains(LicenseController.Fingerprint, page);

            HttpResponseMessage wellFormed = await admin.PostAsync("/Advanced/ActivateLicense", Form(("activationCode", "abcdefghijkmnpqrstuvwx")));
            // A code made only of letters gets past the character check and is then refused with
            // 400 as an invalid key. The next code differs by a trailing 0 and is turned away by
            // the character check instead.
            Assert.Equal(HttpStatusCode.BadRequest, wellFormed.StatusCode);
            Assert.Equal("Invalid activation key.", await wellFormed.Content.ReadAsStringAsync());
            HttpResponseMessage malformed = await admin.PostAsync("/Advanced/ActivateLicense", Form(("activationCode", "abcdefghij0")));
            Assert.Equal("The activation code contains invalid characters.", await malformed.Content.ReadAsStringAsync());
            // With no licence, fetching a key answers success false, no serial is set, and the
            // base station limit counts as already reached.
            Assert.Equal("{\"success\":false}", await (await admin.PostAsync("/Advanced/FetchLicenseKey", null)).Content.ReadAsStringAsync());
            Assert.Null(LicenseController.Serial);
            Assert.True(LicenseController.LicenseEBSLimitReached());
        }

        [Fact]
        public async Task CheckForUpdateAsksTheUpdateServer()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            string folder = Path.Combine(factory.DataRoot, "updates");
            string versionFile = Path.Combine(folder, "ESL Web Server", "version.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(versionFile));
            File.WriteAllText(versionFile, RuntimeInformation.RuntimeIdentifier + ":99.0.0.0;");
            using StandInServer server = new UpdateServer(folder).Start(0);
            Settings.Default.SoftwareDownloadRoot = server.Root;

            Assert.Contains("Check online", await admin.GetStringAsync("/Advanced/FirmwareStatus"));
            HttpResponseMessage newer = await admin.GetAsync("/Advanced/CheckForUpdate");
            Assert.Equal(HttpStatusCode.Accepted, newer.StatusCode);
            Assert.StartsWith("Update is available for Linux", await newer.Content.ReadAsStringAsync());

            File.WriteAllText(versionFile, RuntimeInformation.RuntimeIdentifier + ":1.0.0.0;");
            Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("/Advanced/CheckForUpdate")).StatusCode);
            // Downloads are for the EBS-50 only
            Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsync("/Advanced/DownloadUpdate", null)).StatusCode);
        }

        [Fact]
        public async Task TheFirmwarePageReadsTheUploadAndInstallAnswersByTheirNames()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // The upload and its script are on the EBS-50 only.
            string previousConfig = Config.Ebs50M4ConfigFile;
            // Pointing Ebs50M4ConfigFile at a small ini file that exists makes the page render the
            // EBS-50 upload script. The old path is put back right after the request.
            Config.Ebs50M4ConfigFile = Path.Combine(factory.DataRoot, "m4config.ini");
            File.WriteAllText(Config.Ebs50M4ConfigFile, "[radio]\n");
            string html = await admin.GetStringAsync("/Advanced/FirmwareStatus");
            Config.Ebs50M4ConfigFile = previousConfig;
            // The three JSON property names are taken from the page's own script. The assertions
            // below therefore fail if the server's answers and the script stop using the same
            // names.
            string hash = Regex.Match(html, @"expectedHash === json\.(\w+)").Groups[1].Value;
            string result = Regex.Match(html, @"if \(json\.(\w+) == ""success""\)").Groups[1].Value;
            string error = Regex.Match(html, @"\.html\(json\.(\w+)\)").Groups[1].Value;
            static async Task<JsonElement> Json(HttpResponseMessage r) => JsonDocument.Parse(await r.Content.ReadAsStringAsync()).RootElement;

            // The firmware folder is removed afterwards only when this upload created it, so a
            // folder that was there before survives.
            bool existed = Directory.Exists(SystemUpdateHelper.FirmwareFolder);
            try
            {
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/System/BeginUploadFirmware", null)).StatusCode);
                JsonElement chunk = await Json(await admin.PostAsync("/System/UploadFirmware", Form(("contents", Convert.ToBase64String(new byte[] { 1, 2 })))));
                // The two bytes 1 and 2, sent in contents as base64 after BeginUploadFirmware,
                // must come back as 258 under the property the script compares with expectedHash.
                Assert.Equal(258, chunk.GetProperty(hash).GetInt64());
            }
            finally
            {
                if (!existed)
                {
                    Directory.Delete(SystemUpdateHelper.FirmwareFolder, true);
                }
            }
            // A name that climbs out of its folder with ../ must be answered with result error and
            // this exact message.
            JsonElement usb = await Json(await admin.PostAsync("/System/FirmwareUpdateFromUSBFile", Form(("firmwareFileName", "../etc/x.mender"))));
            Assert.Equal(("error", "Invalid firmware file name"), (usb.GetProperty(result).GetString(), usb.GetProperty(error).GetString()));
        }

        [Fact]
        public async Task MidnightCheckAndAutoDownloadSettingsAreSaved()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Advanced/SetMidnightCheck", Form(("setting", "true")))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Advanced/SetSoftwareAutoDownload", Form(("setting", "true")))).StatusCode);
            Assert.True(Settings.Default.SoftwareVersionMidnightCheckEnabled && Settings.Default.SoftwareAutomaticDownloadEnabled);
            Assert.Contains("\"SoftwareAutomaticDownloadEnabled\": true", File.ReadAllText(SettingsManager.FilePath));

            // The midnight check runs while it is on (no download: nothing found on an unreachable server)
            Settings.Default.SoftwareDownloadRoot = "http://127.0.0.1:9/";
            // Calling MidnightVersionCheck directly with today's date runs one check without
            // waiting for midnight. Its failure text lands in LatestFirmwareCheck.availableUpdate.
            SystemUpdateHelper.MidnightVersionCheck(null, EventArgs.Empty, DateTime.Today);
            Assert.StartsWith("Version check failed", SystemUpdateHelper.LatestFirmwareCheck.availableUpdate);
        }
    }
}
