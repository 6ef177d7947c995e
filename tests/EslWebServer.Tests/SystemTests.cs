/*
 * Drives the EBS-50 system settings pages over HTTP as the first administrator. For each call it
 * checks three outcomes: the state files the scripts write, the JSON saved at
 * SystemSettings.FilePath, and the values the app reads back. The nested Ebs50 helper switches the
 * app into EBS-50 mode by copying the stubs/ebs50 scripts into the data root and setting the
 * scripts environment variable and Config.Ebs50M4ConfigFile; Dispose undoes both. Get and Post
 * parse responses as JSON, and Post also requires status 200. Requests made before an Ebs50 is
 * created see the app outside EBS-50 mode.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using EslCoreWebApplication.Models;
using HttpStandIns;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Runs one at a time with the other Statics tests, because Ebs50 changes process-wide
    /// environment state and static Config.
    /// </summary>
    [Collection("Statics")]
    public class SystemTests
    {
        /// <summary>EBS-50 mode with the stand-in scripts copied to the data root; their state under scripts/state.</summary>
        private sealed class Ebs50 : IDisposable
        {
            /// <summary>
            /// Captured when the helper is constructed, so that Dispose can put back whichever
            /// config file was in effect before.
            /// </summary>
            private readonly string previousConfig = Config.Ebs50M4ConfigFile;
            private readonly string state;

            public Ebs50(AppFactory factory)
            {
                string scripts = Path.Combine(factory.DataRoot, "scripts");
                Directory.CreateDirectory(scripts);
                foreach (string file in Directory.GetFiles(FindStubs()))
                {
                    File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)));
                }
                // The scripts are expected to write their state files and a calls log under
                // scripts/state, which is where State and Calls read them.
                state = Path.Combine(scripts, "state");
                Environment.SetEnvironmentVariable("EWS_SYSTEM_SCRIPTS_DIR", scripts);
                Config.Ebs50M4ConfigFile = Path.Combine(scripts, "m4config.ini");
            }

            /// <summary>
            /// Trims the text so a trailing newline written by a script does not affect
            /// comparisons. File.ReadAllText throws if the named file was never written.
            /// </summary>
            public string State(string name) => File.ReadAllText(Path.Combine(state, name)).Trim();

            /// <summary>
            /// Holds one line per script invocation, in order; tests look for a script-name prefix,
            /// an exact line, or the last call.
            /// </summary>
            public string[] Calls => File.ReadAllLines(Path.Combine(state, "calls"));

            /// <summary>
            /// Clears only the scripts variable and the config path; the copied files stay in the
            /// data root.
            /// </summary>
            public void Dispose()
            {
                Config.Ebs50M4ConfigFile = previousConfig;
                Environment.SetEnvironmentVariable("EWS_SYSTEM_SCRIPTS_DIR", null);
            }

            /// <summary>
            /// Unlike the helper in SystemApiTests, this returns the stubs/ebs50 folder itself, so
            /// only that folder's files are copied.
            /// </summary>
            private static string FindStubs()
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "ebs50")))
                    {
                        return Path.Combine(dir.FullName, "stubs", "ebs50");
                    }
                }
                throw new DirectoryNotFoundException("stubs");
            }
        }

        private static async Task<JsonElement> Get(HttpClient client, string url)
        {
            return JsonDocument.Parse(await client.GetStringAsync(url)).RootElement;
        }

        /// <summary>
        /// Fails the test on any status other than 200, so it is used only for calls expected to
        /// succeed. Calls expected to fail use PostAsync directly.
        /// </summary>
        private static async Task<JsonElement> Post(HttpClient client, string url, params (string, string)[] fields)
        {
            HttpResponseMessage response = await client.PostAsync(url, Form(fields));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>
        /// Rereads the settings file on every access, so assertions see what was persisted rather
        /// than the in-memory SystemSettings.Default.
        /// </summary>
        private static SystemSettings Saved => JsonSerializer.Deserialize<SystemSettings>(File.ReadAllText(SystemSettings.FilePath));

        [Fact]
        public async Task SettingsPageOnlyOnTheEbs50AndHostnameIsSet()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Outside EBS-50 mode, the settings page redirects to the no-permission page and the
            // remote access page also redirects.
            Assert.Contains("/Account/NoPermission", (await admin.GetAsync("/System/Settings")).Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.Redirect, (await admin.GetAsync("/System/RemoteAccess")).StatusCode);

            using Ebs50 ebs50 = new(factory);
            Assert.Contains("id=\"hostname\"", await admin.GetStringAsync("/System/Settings"));
            // The spaces and newline around the hostname are expected to be trimmed before the
            // script, the saved settings and the host information receive it.
            await Post(admin, "/System/SetHostname", ("hostname", " shop-7 \n"));
            Assert.Equal("shop-7", ebs50.State("hostname"));
            Assert.Equal(("shop-7", "shop-7"), (Saved.Hostname, EslNetworkController.HostInformation.Hostname));
            Assert.Equal("shop-7", (await Get(admin, "/System/GetHostname")).GetProperty("hostname").GetString().Trim());
            Assert.Contains("name=\"SystemName\"", await admin.GetStringAsync("/System/RemoteAccess"));
        }

        [Fact]
        public async Task EthernetIsSetStaticOrDynamic()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);

            // A secondary DNS starting with '.' counts as not entered: the script gets one argument fewer
            await Post(admin, "/System/SetupStaticEthernetSettings", ("IPAddress", "192.168.1.10"), ("subnetMask", "255.255.254.0"),
                ("defaultGateway", "192.168.1.1"), ("primaryDNS", "192.168.1.2"), ("secondaryDNS", "..."));
            Assert.Equal("static 192.168.1.10 255.255.254.0 23 192.168.1.1 192.168.1.2", ebs50.State("ethernet"));
            // The ignored secondary DNS is saved as an empty string, not as the dots that were
            // posted.
            Assert.Equal((true, "23", ""), (Saved.EthernetSettingsIPAddressIsStatic, Saved.EthernetSettingsSubnetMaskBits, Saved.EthernetSettingsSecondaryDNS));
            Assert.Equal("connected", await admin.GetStringAsync("/System/EthernetCableConnected"));

            // Switching to DHCP takes no form fields, and the script state collapses to the single
            // word dhcp.
            await Post(admin, "/System/SetupDynamicEthernetSettings");
            Assert.Equal("dhcp", ebs50.State("ethernet"));
            Assert.False(Saved.EthernetSettingsIPAddressIsStatic);
            JsonElement info = await Get(admin, "/System/DynamicEthernetInfo");
            Assert.Equal(("192.168.10.20", "192.168.10.2"), (info.GetProperty("ipAddress").GetString(), info.GetProperty("dns2").GetString()));
        }

        [Fact]
        public async Task AccessPointAndDhcpServer()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);

            // The apostrophe and space in the SSID reach the script intact. Each true value
            // arrives as 1, for both the hidden-SSID flag and the 5 GHz flag, which matches the
            // saved SSIDHide of "1".
            JsonElement ap = await Post(admin, "/System/SetupWiFiAccessPoint", ("SSID", "Shop's AP"), ("hideSSID", "true"), ("password", "secret123"),
                ("frequencyIs5Ghz", "true"), ("countryCode", "DE"), ("channel", "36"));
            Assert.Equal("success", ap.GetProperty("item1").GetString());
            Assert.Equal("enabled Shop's AP 1 secret123 1 DE 36", ebs50.State("access_point"));
            Assert.Equal((true, "1", "36"), (Saved.WiFiAccessPointEnabled, Saved.WiFiAccessPointSSIDHide, Saved.WiFiAccessPointChannel));
            // An empty SSID is reported as error in item1 while the HTTP status stays 200, since
            // Post asserts OK.
            Assert.Equal("error", (await Post(admin, "/System/SetupWiFiAccessPoint", ("SSID", ""), ("countryCode", "DE"))).GetProperty("item1").GetString());
            Assert.Equal(new[] { 1, 6, 11, 36, 40, 44, 48 }, (await Get(admin, "/System/GetSupportedChannels")).GetProperty("item1").EnumerateArray().Select(c => c.GetInt32()));

            (string, string)[] wifi = { ("ipAddress", "192.168.4.1"), ("subnetMask", "255.255.255.0"), ("DHCPServerEnabled", "true"), ("startIPAddress", "192.168.4.10"),
                ("endIPAddress", "192.168.4.50"), ("addressLeaseTime", "60"), ("infiniteAddressLeaseTime", "false"), ("primaryDNS", "192.168.4.1"), ("secondaryDNS", "") };
            Assert.Equal("ip range error", (await Post(admin, "/System/SetupWiFiIPSettings", wifi.Select(f => f.Item1 == "startIPAddress" ? (f.Item1, "192.168.3.200") : f).ToArray())).GetProperty("item1").GetString());
            // An end address outside the same subnet yields ip subnet range error instead.
            Assert.Equal("ip subnet range error", (await Post(admin, "/System/SetupWiFiIPSettings", wifi.Select(f => f.Item1 == "endIPAddress" ? (f.Item1, "192.168.5.50") : f).ToArray())).GetProperty("item1").GetString());
            // Neither rejected request may reach the static Wi-Fi script.
            Assert.DoesNotContain(ebs50.Calls, c => c.StartsWith("set_static_wifi_settings.sh"));

            Assert.Equal("success", (await Post(admin, "/System/SetupWiFiIPSettings", wifi)).GetProperty("item1").GetString());
            Assert.Equal("192.168.4.1 24", ebs50.State("wifi_address"));
            // The empty secondary DNS is left out, so the arguments end with the primary DNS
            // 192.168.4.1.
            Assert.Equal("active 192.168.4.10 192.168.4.50 255.255.255.0 60 0 192.168.4.1", ebs50.State("dhcp_server"));
            Assert.Equal((true, 60), (Saved.DHCPSettingsEnabled, Saved.DHCPServerAddressLeaseTime));
            Assert.Equal("active", await admin.GetStringAsync("/System/DHCPServerStatus"));
            JsonElement lease = (await Get(admin, "/System/DHCPLeasesServer"))[0];
            Assert.Equal(("192.168.4.10", "client1"), (lease.GetProperty("clientIPAddress").GetString(), lease.GetProperty("clientHostname").GetString()));

            await Post(admin, "/System/DisableDHCPServer");
            await Post(admin, "/System/DisableWiFiAccessPoint");
            // Disabling the DHCP server and the access point is expected to show in both the
            // script state and the status endpoint.
            Assert.Equal(("inactive", "disabled"), (ebs50.State("dhcp_server"), await admin.GetStringAsync("/System/WiFiAccessPointStatus")));
            Assert.False(Saved.DHCPSettingsEnabled || Saved.WiFiAccessPointEnabled);
        }

        [Fact]
        public async Task WiFiClientScansConnectsAndDisconnects()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);

            // Scan results arrive as the item1 member of a tuple, in the order the scan listed
            // them.
            JsonElement scan = await Get(admin, "/System/GetAvailableWiFiClients");
            Assert.Equal(new[] { "Shop", "Office" }, scan.GetProperty("item1").EnumerateArray().Select(n => n.GetProperty("ssid").GetString()));
            Assert.True(scan.GetProperty("item1")[0].GetProperty("wpA2").GetBoolean());

            // A five-character password is answered with incorrect key, and the stored current
            // SSID stays empty.
            Assert.Equal("incorrect key", (await Post(admin, "/System/WiFiClientConnect", ("SSID", "Shop"), ("password", "short"))).GetProperty("item1").GetString());
            Assert.Equal("", SystemSettings.Default.CurrentWifiSSID);
            Assert.Equal("connected", (await Post(admin, "/System/WiFiClientConnect", ("SSID", "Shop"), ("password", "long enough"))).GetProperty("item1").GetString());
            // Only a successful connect stores both the SSID and the password in
            // SystemSettings.Default.
            Assert.Equal(("Shop", "long enough"), (SystemSettings.Default.CurrentWifiSSID, SystemSettings.Default.CurrentWifiPassword));
            Assert.Equal("wpa_state=COMPLETED", (await Get(admin, "/System/WiFiClientProperties")).GetProperty("item3").GetString());

            await Post(admin, "/System/DisconnectWifi");
            Assert.Equal("", Saved.CurrentWifiSSID);
            // Assert.Contains on the calls array needs an exact line: here the script name
            // followed by a single trailing space.
            Assert.Contains("disconnect_wifi.sh ", ebs50.Calls);
        }

        [Fact]
        public async Task TimeIsSynchronisedWithTheServerAndNeedsOne()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);

            // The padded server name is trimmed before it reaches the script and the settings
            // file.
            await Post(admin, "/System/SetupTime", ("synchronizeWithTimeServer", "true"), ("timezone", "Europe/Amsterdam"), ("timeServer", " ntp.local "));
            Assert.Equal(("ntp.local", "Europe/Amsterdam"), (ebs50.State("ntp"), ebs50.State("timezone")));
            Assert.Equal(("ntp.local", "Europe/Amsterdam"), (Saved.TimeSettingsServer, Saved.TimeSettingsTimezone));
            JsonElement sync = await Get(admin, "/System/GetNtpLastSync");
            Assert.Equal(("synchronized", "ntp.local"), (sync.GetProperty("status").GetString(), sync.GetProperty("activeServer").GetString()));
            // The timezone list comes back as a single JSON string, so the check is a substring
            // match.
            Assert.Contains("Europe/Amsterdam", (await Get(admin, "/System/GetTimezones")).GetString());

            // Asking for synchronisation without a timeServer field is expected to end in a 500
            // response.
            Assert.Equal(HttpStatusCode.InternalServerError, (await admin.PostAsync("/System/SetupTime", Form(("synchronizeWithTimeServer", "true")))).StatusCode);
        }

        [Fact]
        public async Task SshMySqlAndOsPassword()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);

            await Post(admin, "/System/DisableSSH");
            await Post(admin, "/System/EnableMySqlRemoteAccess");
            Assert.Equal(("disabled", "enabled"), ((await Get(admin, "/System/SSHEnabled")).GetString(), (await Get(admin, "/System/MySqlRemoteAccessEnabled")).GetString()));
            Assert.Equal((false, true), (Saved.SSHEnabled, Saved.MySqlRemoteAccess));

            // Without a stored hash the old password cannot be checked and nothing changes; with one it is checked with crypt(3)
            (string, string) user = ("username", "root");
            // With no shadow file yet and no oldPassword field, the request is answered incorrect
            // and the change script is never called.
            Assert.Equal("incorrect", (await Post(admin, "/System/ChangePassword", user, ("newPassword", "first-pw"))).GetString());
            Assert.DoesNotContain(ebs50.Calls, c => c.StartsWith("change_password.sh"));
            // Writes a shadow-format line for root whose hash is the SHA-512 crypt of first-pw
            // with salt rootsalt. This gives the app a stored hash to check the old password
            // against.
            File.WriteAllText(Path.Combine(factory.DataRoot, "scripts", "state", "shadow"), "root:" + ManagedUnixCrypt.Crypt("first-pw", "$6$rootsalt") + ":19000:0:99999:7:::\n");
            Assert.Equal("incorrect", (await Post(admin, "/System/ChangePassword", user, ("oldPassword", "wrong"), ("newPassword", "x"))).GetString());
            // Only the correct old password reaches the script, which receives the user name and
            // the new password as arguments.
            Assert.Equal("success", (await Post(admin, "/System/ChangePassword", user, ("oldPassword", "first-pw"), ("newPassword", "second-pw"))).GetString());
            Assert.Equal("change_password.sh root second-pw", ebs50.Calls.Last());
        }

        [Fact]
        public async Task RemoteAccessTunnelStartsOnlyWithAReachableServerAndAFreeName()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using Ebs50 ebs50 = new(factory);
            using TunnelServer tunnel = new();
            tunnel.Start(0);
            // Names added to Taken are expected to be refused by this tunnel server.
            tunnel.Taken.Add("taken");

            // Nothing is expected to answer on this loopback port, so the response body reports No
            // connection.
            HttpResponseMessage unreachable = await admin.PostAsync("/System/StartRemoteAccess", Form(("TunnelServerUrl", "http://127.0.0.1:9/"), ("SystemName", "shop-7")));
            Assert.Contains("No connection", await unreachable.Content.ReadAsStringAsync());
            HttpResponseMessage taken = await admin.PostAsync("/System/StartRemoteAccess", Form(("TunnelServerUrl", tunnel.Root), ("SystemName", "taken")));
            // A taken name comes back as 400, with the tunnel server's reason included in the
            // body.
            Assert.Equal((HttpStatusCode.BadRequest, "Requested system name cannot be used: The name taken is in use."), (taken.StatusCode, await taken.Content.ReadAsStringAsync()));
            // A name that contains a space is also refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/System/StartRemoteAccess", Form(("TunnelServerUrl", tunnel.Root), ("SystemName", "no name")))).StatusCode);
            // None of the failed attempts may leave the tunnel running.
            Assert.Equal("false", await admin.GetStringAsync("/System/IsRemoteAccessRunning"));

            HttpResponseMessage started = await admin.PostAsync("/System/StartRemoteAccess", Form(("TunnelServerUrl", tunnel.Root), ("SystemName", "shop-7")));
            Assert.Equal(HttpStatusCode.Redirect, started.StatusCode);
            // On success the balancer script state becomes active and the app reports that remote
            // access is running.
            Assert.Equal(("active", "true"), (ebs50.State("balancer"), await admin.GetStringAsync("/System/IsRemoteAccessRunning")));
            var model = new RemoteAccessModel();
            // A fresh model filled by PrefillModel is expected to show the URL and name that were
            // used, so both must have been persisted.
            model.PrefillModel();
            Assert.Equal((tunnel.Root, "shop-7"), (model.TunnelServerUrl, model.SystemName));

            Assert.Equal(HttpStatusCode.Redirect, (await admin.PostAsync("/System/StopRemoteAccess", null)).StatusCode);
            Assert.Equal("inactive", ebs50.State("balancer"));
        }
    }
}
