// Stand-in for a G1 BLE gateway (a device): it connects to an MQTT broker, publishes what it "hears"
// from its labels on /gw/{id}/status (an "infoV3" advertisement with battery and panel code, and a "ds"
// one with the image id), answers heartbeats ({"action":"heartBeat","requestId"}) on /gw/{id}/response with the
// requestId, and takes image requests (action 2 "set_req") from /gw/{id}/action: the label then shows
// the image id and the gateway answers "set_rsp" with error 0 for each label it holds (error 1 for
// others). One line per message on stdout.
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MQTTnet;
using MQTTnet.Protocol;

namespace G1StandIn
{
    public sealed class Gateway : IDisposable
    {
        private IMqttClient _client;
        private Timer _timer;

        /// <summary>The gateway id (12 hex digits, lower case) used in the topics.</summary>
        public string Id { get; }

        /// <summary>The labels and the image id each shows (0: none yet).</summary>
        public ConcurrentDictionary<string, int> Labels { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Every line printed, oldest first.</summary>
        public ConcurrentQueue<string> Lines { get; } = new();

        public TimeSpan StatusInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>The battery percent the labels report.</summary>
        public int Battery { get; set; } = 90;

        /// <summary>The panel code the labels report (hex; "48" = 'H', a 2.9" panel).</summary>
        public string Screen { get; set; } = "48";

        public Gateway(string id)
        {
            Id = id.Replace(":", "").Replace(".", "").Replace("-", "").ToLowerInvariant();
        }

        public Gateway AddLabels(params string[] macs)
        {
            foreach (string mac in macs)
                Labels[mac.Replace(":", "").Replace(".", "").ToLowerInvariant()] = 0;
            return this;
        }

        /// <summary>Connects (TLS when caFile is given: the broker's certificate must chain to it) and starts reporting.</summary>
        public Gateway Start(string host, int port, string caFile = null, string user = null, string password = null)
        {
            var options = new MqttClientOptionsBuilder().WithTcpServer(host, port).WithClientId("g1-standin-" + Id).WithCleanSession(true);
            if (caFile != null)
            {
                var chain = new X509Certificate2Collection();
                chain.ImportFromPemFile(caFile);
                options = options.WithTlsOptions(new MqttClientTlsOptionsBuilder().WithTrustChain(chain)
                    .WithRevocationMode(X509RevocationMode.NoCheck).Build());
            }
            if (!string.IsNullOrEmpty(user))
                options = options.WithCredentials(user, password ?? "");
            _client = new MqttClientFactory().CreateMqttClient();
            _client.ApplicationMessageReceivedAsync += e => OnAction(Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
            _client.ConnectAsync(options.Build()).GetAwaiter().GetResult();
            _client.SubscribeAsync("/gw/" + Id + "/action", MqttQualityOfServiceLevel.AtLeastOnce).GetAwaiter().GetResult();
            Print("CONNECTED " + host + ":" + port);
            _timer = new Timer(_ => PublishStatus(), null, TimeSpan.Zero, StatusInterval);
            return this;
        }

        private void PublishStatus()
        {
            var ads = new JsonArray();
            foreach (var label in Labels)
            {
                ads.Add(new JsonObject { ["type"] = "infoV3", ["mac"] = label.Key, ["rssi"] = -55, ["battery"] = Battery, ["screen"] = Screen });
                ads.Add(new JsonObject { ["type"] = "ds", ["mac"] = label.Key, ["rssi"] = -55, ["imgId"] = label.Value, ["error"] = 0 });
            }
            var status = new JsonObject { ["gatewayId"] = Id, ["timestamp"] = DateTime.UtcNow.ToString("o"), ["advertisements"] = ads };
            Publish("/gw/" + Id + "/status", status, MqttQualityOfServiceLevel.AtMostOnce);
        }

        private Task OnAction(string json)
        {
            JsonNode request = JsonNode.Parse(json);
            if (request?["requestId"] != null)
            {
                Print("HEARTBEAT " + request["requestId"]);
                Publish("/gw/" + Id + "/response", new JsonObject { ["requestId"] = (string)request["requestId"] }, MqttQualityOfServiceLevel.AtLeastOnce);
                return Task.CompletedTask;
            }
            if ((int?)request?["action"] != 2 || (string)request["method"] != "set_req")
            {
                Print("ACTION " + json);
                return Task.CompletedTask;
            }
            JsonNode payload = request["payload"];
            int imgId = (int?)payload?["img_id"] ?? 0;
            var details = new JsonObject();
            foreach (var label in payload?["details"]?.AsObject() ?? new JsonObject())
            {
                bool known = Labels.ContainsKey(label.Key);
                if (known)
                    Labels[label.Key] = imgId;
                string data = (string)payload["images"]?[0]?["data"] ?? "";
                Print("IMAGE " + label.Key + " img_id=" + imgId + " key=" + payload["key"] + " bytes=" + data.Length + (known ? "" : " (unknown label)"));
                details[label.Key] = new JsonObject { ["code"] = known ? 0 : 1, ["error"] = known ? 0 : 1 };
            }
            Publish("/gw/" + Id + "/response", new JsonObject
            {
                ["action"] = 2, ["method"] = "set_rsp", ["req_id"] = (int?)request["req_id"] ?? 0, ["version"] = 1,
                ["payload"] = new JsonObject { ["details"] = details }
            }, MqttQualityOfServiceLevel.AtLeastOnce);
            return Task.CompletedTask;
        }

        private void Publish(string topic, JsonNode body, MqttQualityOfServiceLevel qos)
        {
            try
            {
                _client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(body.ToJsonString())
                    .WithQualityOfServiceLevel(qos).Build()).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Print("PUBLISH FAILED " + topic + ": " + e.Message);
            }
        }

        private void Print(string line)
        {
            Lines.Enqueue(line);
            Console.WriteLine(line);
        }

        public void Dispose()
        {
            _timer?.Dispose();
            if (_client?.IsConnected == true)
                _client.DisconnectAsync().GetAwaiter().GetResult();
            _client?.Dispose();
        }
    }
}
