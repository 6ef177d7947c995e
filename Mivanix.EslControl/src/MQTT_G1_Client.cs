/*
 * Connects to an MQTT broker with MQTTnet, subscribes to every gateway's status and response
 * topics, and turns each incoming JSON payload into a typed message that is raised as a .NET
 * event. The constructor starts the connection without waiting for it, so the client may not yet
 * be connected or subscribed when construction returns. PublishAsync and DisconnectAsync check
 * IsConnected and only trace or skip when there is no connection. Connect failures and
 * message-handling errors are written to Trace rather than thrown.
 */
using MQTTnet;
using MQTTnet.Packets;
using System;
using System.Buffers;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Mivanix.EslControl
{
    public class MQTT_G1_Client
    {
        /// <summary>
        /// Null until InitializeMQTTClient creates it; the null and IsConnected checks in
        /// PublishAsync and DisconnectAsync cover the time before and after a connection.
        /// </summary>
        private IMqttClient? _mqttClient;

        // Event to handle incoming messages from the gateway
        public event EventHandler<GatewayStatusMessageReceivedEventArgs>? GatewayStatusMessageReceived;
        public event EventHandler<GatewayResponseMessageReceivedEventArgs>? GatewayResponseMessageReceived;


        // Constructor to initialize the MQTT client
        public MQTT_G1_Client(string broker, int port, string username, string password)
        {
            // Initialize and connect the MQTT client
            InitializeMQTTClient(broker, port, username, password);
        }

        // Method to initialize MQTT client
        private async void InitializeMQTTClient(string broker, int port, string username, string password)
        {
            // A fresh GUID per instance keeps two instances from sharing a client id, since a
            // broker drops the older session when a second client connects with the same id. A
            // clean session means no earlier subscriptions or queued messages carry over.
            string clientId = Guid.NewGuid().ToString();
            // The '+' wildcard matches exactly one level, e.g. "/gw/G1/status" but not
            // "/gw/a/b/status".
            string topicStatus = "/gw/+/status";
            string topicResponse = "/gw/+/response";

            var mqttFactory = new MqttClientFactory();
            _mqttClient = mqttFactory.CreateMqttClient();

            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(broker, port, AddressFamily.Unspecified)  // Explicitly specify Unspecified
                .WithCredentials(username, password)
                .WithClientId(clientId)
                .WithCleanSession(true)
                .Build();

            MqttClientConnectResult connectResult;
            try
            {
                // On an exception the method returns with the client created but unconnected and
                // with no message handler attached.
                connectResult = await _mqttClient.ConnectAsync(options);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Failed to connect to MQTT broker: {ex.Message}");
                return;
            }
            if (connectResult.ResultCode == MqttClientConnectResultCode.Success)
            {
                Trace.WriteLine("Connected to MQTT broker successfully.");

                // Subscribe to both topics
                var subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                    .WithTopicFilter(topicStatus)
                    .WithTopicFilter(topicResponse)
                    .Build();

                // Attempt to subscribe
                var subscribeResult = await _mqttClient.SubscribeAsync(subscribeOptions);

                // Check the result and log it
                if (subscribeResult.Items.All(x => x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS0 ||
                                                   x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS1 ||
                                                   x.ResultCode == MqttClientSubscribeResultCode.GrantedQoS2))
                {
                    Trace.WriteLine($"Subscribed to topics: {topicStatus}, {topicResponse}");
                }
                else
                {
                    Trace.WriteLine("Failed to subscribe to one or more topics.");
                    // Success requires every filter to be granted QoS 0, 1 or 2; otherwise each
                    // filter's result code is traced.
                    foreach (var item in subscribeResult.Items)
                    {
                        Trace.WriteLine($"Topic: {item.TopicFilter.Topic}, Result Code: {item.ResultCode}");
                    }
                }

                // Handle incoming messages
                _mqttClient.ApplicationMessageReceivedAsync += e =>
                {
                    // Decodes the payload as UTF-8 and routes it by substring match on the topic.
                    // Properties match case-insensitively; a payload that deserializes to null is
                    // dropped, and malformed JSON is caught and traced. The handler always returns
                    // a completed task, so processing errors never reach the MQTT client.
                    try
                    {
                        // Attempt to convert the payload into a string
                        string payload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);

                        // Checked before "response", so a topic containing both words, e.g.
                        // "/gw/status/response", is parsed as a status message.
                        if (e.ApplicationMessage.Topic.Contains("status"))
                        {
                            GatewayStatusMessage? message = JsonSerializer.Deserialize<GatewayStatusMessage>(payload, new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true
                            });

                            if (message != null)
                            {
                                OnGatewayStatusMessageReceived(message); // Raise the event
                            }
                        }
                        else if (e.ApplicationMessage.Topic.Contains("response"))
                        {
                            GatewayResponseMessage? message = JsonSerializer.Deserialize<GatewayResponseMessage>(payload, new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true
                            });

                            if (message != null)
                            {
                                OnGatewayResponseMessageReceived(message); // Raise the response event
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Error processing received MQTT message: {ex.Message}");
                    }

                    return Task.CompletedTask;
                };
            }
            else
            {
                Trace.WriteLine($"Failed to connect to MQTT broker: {connectResult.ResultCode}");
            }
        }

        // Method to raise event
        protected virtual void OnGatewayStatusMessageReceived(GatewayStatusMessage message)
        {
            // Raise the event, passing the received message
            GatewayStatusMessageReceived?.Invoke(this, new GatewayStatusMessageReceivedEventArgs(message));
        }

        protected virtual void OnGatewayResponseMessageReceived(GatewayResponseMessage message)
        {
            GatewayResponseMessageReceived?.Invoke(this, new GatewayResponseMessageReceivedEventArgs(message));
        }

        // Asynchronous method to publish a message to the specified topic
        public async Task PublishAsync(string topic, string payload)
        {
            // Without a connection the message is only traced, not queued. At-least-once delivery
            // means receivers may see duplicates, and exceptions thrown by the publish itself
            // propagate to the caller.
            if (_mqttClient != null && _mqttClient.IsConnected)
            {
                var mqttMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(payload)
                    .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
                    .WithRetainFlag(false)
                    .Build();

                // Publish the message asynchronously
                await _mqttClient.PublishAsync(mqttMessage);
            }
            else
            {
                Trace.WriteLine("MQTT Client is not connected. Cannot publish message.");
            }
        }

        // Method to disconnect the MQTT client asynchronously
        public async Task DisconnectAsync()
        {
            // Does nothing when the client was never created or is already disconnected.
            if (_mqttClient != null && _mqttClient.IsConnected)
            {
                await _mqttClient.DisconnectAsync();
                Trace.WriteLine("Disconnected from MQTT broker.");
            }
        }
    }
}
