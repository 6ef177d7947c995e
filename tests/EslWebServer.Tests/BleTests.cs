using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using SkiaSharp;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// The BLE build (SystemHelper.IsBleOnly): MQTT gateways through a real broker (Debian mosquitto), ESLConnect,
    /// and the RF test of a label.
    /// </summary>
    [Collection("Statics")]
    public class BleTests
    {
        private const string GatewayMac = "AC:23:3F:C2:00:01";
        private const string LabelMac = "C0:00:00:00:00:01";

        /// <summary>Runs as the BLE build (the runtime switch) until disposed.</summary>
        private sealed class BleBuild : IDisposable
        {
            public BleBuild() => AppContext.SetSwitch("Mivanix.EslControl.BleOnly", true);
            public void Dispose() => AppContext.SetSwitch("Mivanix.EslControl.BleOnly", false);
        }

        /// <summary>A mosquitto broker on a free loopback port, its config (and with TLS a CA and server certificate) in a temp folder.</summary>
        private sealed class Mosquitto : IDisposable
        {
            private readonly Process _process;
            private readonly string _folder = Directory.CreateTempSubdirectory("ews-mqtt-").FullName;

            public int Port { get; }
            public string CaFile { get; }

            public Mosquitto(bool tls = false)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                string config = $"listener {Port} 127.0.0.1\nallow_anonymous true\npersistence false\n";
                if (tls)
                {
                    CaFile = Path.Combine(_folder, "ca.pem");
                    config += $"certfile {WriteCertificates()}\nkeyfile {Path.Combine(_folder, "server.key")}\n";
                }
                File.WriteAllText(Path.Combine(_folder, "mosquitto.conf"), config);
                // mosquitto started as root reads its files as the mosquitto user
                new DirectoryInfo(_folder).UnixFileMode |= UnixFileMode.OtherRead | UnixFileMode.OtherExecute;
                string exe = File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto";
                _process = Process.Start(new ProcessStartInfo(exe, "-c " + Path.Combine(_folder, "mosquitto.conf")) { RedirectStandardError = true });
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try
                    {
                        using var probe = new TcpClient();
                        probe.Connect(IPAddress.Loopback, Port);
                        return true;
                    }
                    catch (SocketException)
                    {
                        return _process.HasExited;
                    }
                }, 10000) && !_process.HasExited, "mosquitto did not start: " + (_process.HasExited ? _process.StandardError.ReadToEnd() : ""));
            }

            private string WriteCertificates()
            {
                using RSA caKey = RSA.Create(2048), key = RSA.Create(2048);
                var caRequest = new CertificateRequest("CN=ews test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                using X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using X509Certificate2 server = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddHours(12), new byte[] { 1, 2, 3, 4 });
                File.WriteAllText(CaFile, ca.ExportCertificatePem());
                File.WriteAllText(Path.Combine(_folder, "server.key"), key.ExportPkcs8PrivateKeyPem());
                string certificate = Path.Combine(_folder, "server.pem");
                File.WriteAllText(certificate, server.ExportCertificatePem());
                return certificate;
            }

            public void Dispose()
            {
                _process.Kill();
                _process.WaitForExit();
                Directory.Delete(_folder, true);
            }
        }

        private static async Task<HubConnection> EbsHubAsync(AppFactory factory, HttpClient api, Channel<string> pushes)
        {
            HubConnection hub = new HubConnectionBuilder().WithUrl(new Uri(factory.Server.BaseAddress, "EBSHub"), o =>
            {
                o.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
                o.Headers["x-api-key"] = api.DefaultRequestHeaders.GetValues("x-api-key").First();
            }).Build();
            hub.On<string>("UpdateEBSList", s => pushes.Writer.TryWrite(s));
            await hub.StartAsync();
            return hub;
        }

        private static async Task<bool> ListedAsync(HttpClient api, string mac)
        {
            return (await api.GetStringAsync("/api/EBS")).Contains(mac.Replace(':', '.'));
        }

        [Fact]
        public async Task MqttPageSavesTheBrokerAndTheG1GatewayIsListedTakesAnImageAndGoesOfflineWhenStopped()
        {
            using var ble = new BleBuild();
            using AppFactory factory = new();
            HttpClient page = await factory.FirstAdminAsync();
            using var broker = new Mosquitto();
            HttpClient api = factory.CreateApiClient();
            Assert.Contains("name=\"BrokerHost\"", await page.GetStringAsync("/Mqtt"));

            HttpResponseMessage saved = await page.PostAsync("/Mqtt/SubmitConnection", Form(("Enabled", "true"), ("BrokerHost", "127.0.0.1"),
                ("Port", broker.Port.ToString()), ("UseTls", "false"), ("Username", ""), ("Password", ""), ("ClientId", "ews")));
            Assert.Equal(HttpStatusCode.Redirect, saved.StatusCode);
            Assert.Equal((true, broker.Port, false), (Settings.Default.MqttEnabled, Settings.Default.MqttBrokerPort, Settings.Default.MqttUseTls));
            Assert.True(SpinWait.SpinUntil(() => EbsController.MqttBroker?.Connected == true, 15000), EbsController.MqttBroker?.LastConnectionError);
            Assert.Contains("class=\"good\">Connected", await page.GetStringAsync("/Mqtt"));

            var pushes = Channel.CreateUnbounded<string>();
            await using HubConnection hub = await EbsHubAsync(factory, api, pushes);
            EslKeysTableHelper.StoreEslKey(new MAC_Address(LabelMac), "00112233445566778899AABBCCDDEEFF");
            var gateway = new G1StandIn.Gateway(GatewayMac) { StatusInterval = TimeSpan.FromSeconds(1), Battery = 30 }.AddLabels(LabelMac).Start("127.0.0.1", broker.Port);
            try
            {
                using var timeout = new CancellationTokenSource(20000);
                string list;
                do
                {
                    list = await pushes.Reader.ReadAsync(timeout.Token);
                }
                while (!list.Contains("ac233fc20001"));
                Assert.Contains("/gw/ac233fc20001/status", list);
                Assert.Contains("<td class=\"good\">Connected</td>", list);
                Assert.True(await ListedAsync(api, GatewayMac));
                // The low battery of the info advertisement stays after the image advertisement that follows it
                EslLabel label = null;
                Assert.True(SpinWait.SpinUntil(() => EslNetworkController.EslList.TryGetValue(0xC00000000001UL, out label) && label.BatteryStatus != null, 10000));
                await Task.Delay(1500);
                Assert.Equal(BatteryLevels.Low, label.BatteryStatus);

                // A picture for one of its labels goes out to the gateway with the label's key
                using var bitmap = new SKBitmap(30, 10);
                using var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (Stream entry = archive.CreateEntry("C00000000001.png").Open())
                    bitmap.Encode(entry, SKEncodedImageFormat.Png, 100);
                var upload = new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "zipFile", "cms.zip" } };
                Assert.Equal(HttpStatusCode.OK, (await api.PostAsync("/api/CMS/uploadzip", upload)).StatusCode);
                Assert.True(SpinWait.SpinUntil(() => gateway.Lines.Any(l => l.StartsWith("IMAGE c00000000001 img_id=1 key=00112233445566778899AABBCCDDEEFF")), 10000));
            }
            finally
            {
                gateway.Dispose();
            }
            // A gateway that stops answering heartbeats is offline within 45 s
            for (int i = 0; i < 60 && await ListedAsync(api, GatewayMac); i++)
                await Task.Delay(1000);
            Assert.False(await ListedAsync(api, GatewayMac));
            Assert.Contains("ac233fc20001", await api.GetStringAsync("/api/EBS/ALL"));
        }

        [Fact]
        public async Task BrokerOverTlsIsTrustedThroughTheCaFileOfTheEnvironment()
        {
            using var broker = new Mosquitto(tls: true);
            try
            {
                Environment.SetEnvironmentVariable("EWS_MQTT_CA_CERT_PATH", broker.CaFile);
                using var trusted = new G1MqttBroker("127.0.0.1", broker.Port, "", "", true);
                await trusted.InitializationTask;
                Assert.True(trusted.Connected, trusted.LastConnectionError);
                using var gateway = new G1StandIn.Gateway("AC:23:3F:C2:00:02").Start("127.0.0.1", broker.Port, broker.CaFile);
                Assert.True(SpinWait.SpinUntil(() => trusted.Gateways.TryGetValue("ac233fc20002", out BleBaseStation gw) && gw.Connected, 10000));

                // Without the CA the broker's certificate is not trusted
                Environment.SetEnvironmentVariable("EWS_MQTT_CA_CERT_PATH", null);
                using var untrusted = new G1MqttBroker("127.0.0.1", broker.Port, "", "", true);
                await untrusted.InitializationTask;
                Assert.False(untrusted.Connected);
                Assert.NotNull(untrusted.LastConnectionError);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EWS_MQTT_CA_CERT_PATH", null);
            }
        }

        [Fact]
        public async Task EslConnectValidatesTheWorkspaceKeySyncsLabelKeysAndIssuesProfileKeys()
        {
            using var ble = new BleBuild();
            using AppFactory factory = new();
            HttpClient page = await factory.FirstAdminAsync();
            using var cloud = new HttpStandIns.EslConnectCloud("ews_right");
            cloud.Start(0);
            HttpClient api = factory.CreateApiClient();
            Settings.Default.EslConnectEndpoint = cloud.Root;
            Assert.Equal(1, EslLink.LinkEsls(new List<EslLink> { new("P1", EslVariant.EE200, new MAC_Address("C0:00:00:00:00:05"), null) }));

            string html = await page.GetStringAsync("/ESLConnect");
            Assert.Contains(cloud.Root, html);
            Assert.Contains("createEslConnectApiUser('ESLConnect-Limited')", html);

            HttpResponseMessage refused = await page.PostAsync("/ESLConnect/SaveApiKey", Form(("apiKey", "ews_wrong")));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.False(EslKeySyncHelper.HasWorkspaceApiKeyConfigured);
            Assert.Contains("ews_right...", await (await page.PostAsync("/ESLConnect/SaveApiKey", Form(("apiKey", " ews_right ")))).Content.ReadAsStringAsync());

            HttpResponseMessage synced = await page.PostAsync("/ESLConnect/RefreshKeys", null);
            Assert.Equal(HttpStatusCode.OK, synced.StatusCode);
            JsonElement counts = JsonDocument.Parse(await synced.Content.ReadAsStringAsync()).RootElement;
            Assert.Equal((1, 1, 1), (counts.GetProperty("foundCount").GetInt32(), counts.GetProperty("storedCount").GetInt32(), counts.GetProperty("totalStoredCount").GetInt32()));
            Assert.Equal(HttpStandIns.EslConnectCloud.KeyFor("C00000000005"), EslKeysTableHelper.GetEslKey(new MAC_Address("C0:00:00:00:00:05")));
            Assert.Contains("C00000000005", await api.GetStringAsync("/api/Logs/EslKeys"));

            // The limited profile's key reads stations but no logs; a new key replaces it
            string created = await (await page.PostAsync("/ESLConnect/CreateApiUser", Form(("profileName", "ESLConnect-Limited")))).Content.ReadAsStringAsync();
            string key = JsonDocument.Parse(created).RootElement.GetProperty("cleartextKey").GetString();
            var limited = factory.CreatePlainClient();
            limited.DefaultRequestHeaders.Add("x-api-key", key);
            Assert.Equal(HttpStatusCode.OK, (await limited.GetAsync("/api/EBS")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await limited.GetAsync("/api/Logs/EventLog")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await page.PostAsync("/ESLConnect/RegenerateApiKey", Form(("profileName", "ESLConnect-Limited")))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await limited.GetAsync("/api/EBS")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await page.PostAsync("/ESLConnect/RemoveApiKey", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, (await page.PostAsync("/ESLConnect/RefreshKeys", null)).StatusCode);
        }

        [Fact]
        public async Task AG1StationListsTheLabelsItsGatewayReportsAndABrokerThatDoesNotAnswerLeavesTheServerRunning()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            ushort deadPort = (ushort)((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            EbsController.AddBaseStation(IPAddress.Loopback, deadPort, EslBaseStationVariant.G1_EBS, new MAC_Address("AC:23:3F:C2:00:08"));
            using var broker = new Mosquitto();
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)broker.Port, EslBaseStationVariant.G1_EBS, new MAC_Address("AC:23:3F:C2:00:09"));
            try
            {
                using var gateway = new G1StandIn.Gateway(GatewayMac) { StatusInterval = TimeSpan.FromSeconds(1) }.AddLabels(LabelMac).Start("127.0.0.1", broker.Port);
                Assert.True(SpinWait.SpinUntil(() => EslNetworkController.EslList.ContainsKey(0xC00000000001UL), 15000));
            }
            finally
            {
                EbsController.RemoveBaseStation(EslNetworkController.FindBaseStation(new MAC_Address("AC:23:3F:C2:00:08")));
                EbsController.RemoveBaseStation(EslNetworkController.FindBaseStation(new MAC_Address("AC:23:3F:C2:00:09")));
            }
        }

        [Fact]
        public async Task RfTestReachesAKnownLabelAndRefusesAnUnknownModeOrLabel()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            using var ebs = new EbsStandIn.Station().AddLabels("AA:BB:CC:DD:EE:01").Start(0);
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => EslNetworkController.EslList.ContainsKey(0xAABBCCDDEE01UL), 15000));
                Assert.Contains("\"result\":\"OK\"", await api.GetStringAsync("/api/rftest/AA:BB:CC:DD:EE:01/100/11/NO_MODULATION/10/20"));
                Assert.True(SpinWait.SpinUntil(() => ebs.Lines.Contains("RX E RF_TEST AA:BB:CC:DD:EE:01 0B0064060A14"), 5000));
                Assert.Contains("\"param3\":\"LQI\"", await api.GetStringAsync("/api/v1.0/rftest/AA:BB:CC:DD:EE:01/5/11/8/0/0"));

                Assert.Contains("ERROR: Unknown RF test mode 'FSK'", await api.GetStringAsync("/api/rftest/AA:BB:CC:DD:EE:01/5/11/FSK/0/0"));
                Assert.Contains("ERROR: No ESL found", await api.GetStringAsync("/api/rftest/AA:BB:CC:DD:EE:09/5/11/0/0/0"));
            }
            finally
            {
                EbsController.RemoveBaseStation(bs);
            }
        }
    }
}
