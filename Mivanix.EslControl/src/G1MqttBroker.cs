/*
 * Connects to an MQTT broker with MQTTnet and subscribes to each gateway's status and response
 * topics. Incoming messages are turned into BleBaseStation objects, kept in a table keyed by a
 * normalized gateway id. Each received message is size-checked, tagged by its topic suffix and
 * queued to a dispatcher that calls ProcessMqttMessageAsync: status messages create gateways and
 * feed them advertisements, and response messages are first offered to the liveness service as
 * heartbeat replies. The liveness service publishes heartbeats back through PublishJsonAsync, and
 * its connection events fail pending image requests and update each gateway's connected state. A
 * failed or dropped connection starts a single background loop that retries every five seconds,
 * and DisconnectAsync tears everything down in a fixed order.
 */
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Packets;
using MQTTnet.Formatter;
using MQTTnet.Exceptions;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Mime;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Mivanix.EslControl;

public class G1MqttBroker : IDisposable
{
    /// <summary>
    /// 1 MiB; any larger payload is dropped before it is decoded.
    /// </summary>
    private const int MaxInboundPayloadBytes = 1024 * 1024;
    /// <summary>
    /// Names the environment variable that, when TLS is on, points to a PEM file of trust
    /// certificates.
    /// </summary>
    private const string MqttCaCertificatePathEnvironmentVariable = "EWS_MQTT_CA_CERT_PATH";

    private IMqttClient? _mqttClient;
    private MqttClientOptions? _options;

    /// <summary>
    /// Set true only after a connect whose subscriptions all pass their checks. Disconnect events,
    /// failures and teardown clear it, and the reconnect loop keeps running while it is false.
    /// </summary>
    public bool Connected { get; private set; }
    /// <summary>
    /// Started by the constructor. It completes without throwing even when TLS or credential setup
    /// fails; in that case LastConnectionError is set and no client is created.
    /// </summary>
    public Task InitializationTask { get; }
    /// <summary>
    /// Holds the text of the latest setup or connection failure, and is reset to null after a
    /// successful subscribe.
    /// </summary>
    public string? LastConnectionError { get; private set; }
    private readonly G1GatewayLivenessService _livenessService;
    private readonly G1MqttMessageDispatcher _messageDispatcher;

    /// <summary>
    /// Read without a lock by event handlers and the reconnect task; once set, it is never cleared.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// Lets DisconnectAsync run its teardown only once.
    /// </summary>
    private int _disposeStarted;
    /// <summary>
    /// Keeps StartReconnectLoop to a single retry task at a time.
    /// </summary>
    private int _reconnectLoopRunning;

    /// <summary>
    /// Chooses between first-connect and reconnect log wording; it is only touched inside the
    /// connect semaphore.
    /// </summary>
    private bool _hasConnectedBefore;

    private string? _lastLoggedError;
    private DateTime _lastLoggedErrorTime;

    /// <summary>
    /// Logging failures go to Trace instead of being thrown.
    /// </summary>
    private void LogMqttException(string message)
    {
        lock (_logLock)
        {
            // A message identical to the last one logged is dropped within 30 s of it. For
            // example, the same connection-failed text at 0 s and 5 s is logged once, and again at
            // 31 s; different text logs at once and restarts the window.
            if (string.Equals(_lastLoggedError, message, StringComparison.Ordinal) &&
                DateTime.UtcNow - _lastLoggedErrorTime < TimeSpan.FromSeconds(30))
            {
                return;
            }

            _lastLoggedError = message;
            _lastLoggedErrorTime = DateTime.UtcNow;
        }

        try
        {
            EslNetworkController.LogException($"MQTT: {message}");
        }
        catch (Exception logEx)
        {
            Trace.WriteLine($"MQTT logging failed: {logEx.Message}");
        }
    }

    /// <summary>
    /// Skips the repeat filter, so every lifecycle message is written.
    /// </summary>
    private static void LogMqttLifecycleMessage(string message)
    {
        try
        {
            EslNetworkController.LogException($"MQTT: {message}");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MQTT logging failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so later discoveries or removals do not change what the
    /// caller holds.
    /// </summary>
    public IReadOnlyDictionary<string, BleBaseStation> Gateways
    {
        get
        {
            lock (_gatewayLock)
            {
                return new Dictionary<string, BleBaseStation>(_gateways);
            }
        }
    }

    public event EventHandler<BleBaseStation>? GatewayDiscovered;
    public event EventHandler<BleBaseStation>? GatewayRemoved;

    /// <summary>
    /// Keyed by the id produced by NormalizeGatewayId.
    /// </summary>
    private readonly Dictionary<string, BleBaseStation> _gateways = new();
    private readonly object _gatewayLock = new object();
    /// <summary>
    /// Makes connect attempts from initialization and from the reconnect loop run one at a time.
    /// </summary>
    private readonly SemaphoreSlim _connectLock = new(1, 1);
    private readonly object _logLock = new();

    /// <summary>
    /// Returns before any connection is made; await InitializationTask to observe the first
    /// attempt. The liveness timer starts here, but its probes return at once until a connect marks
    /// transport up.
    /// </summary>
    public G1MqttBroker(string broker, int port, string username, string password, bool useTls = false)
    {
        _livenessService = new G1GatewayLivenessService(PublishHeartbeatAsync);
        _livenessService.GatewayConnectionChanged += HandleGatewayConnectionChanged;
        _messageDispatcher = new G1MqttMessageDispatcher(
            ProcessMqttMessageAsync,
            LogMqttException);
        InitializationTask = InitializeAsync(broker, port, username, password, useTls);
    }

    private async Task InitializeAsync(string broker, int port, string username, string password, bool useTls)
    {
        // Each broker instance uses a new random client id, with a 10 s communication timeout.
        MqttClientOptionsBuilder optionsBuilder = new MqttClientOptionsBuilder()
            .WithTcpServer(broker, port, AddressFamily.Unspecified)
            .WithClientId(Guid.NewGuid().ToString())
            .WithTimeout(TimeSpan.FromSeconds(10))
            .WithCleanSession(true);
        if (useTls)
        {
            string? customCaPath =
                Environment.GetEnvironmentVariable(MqttCaCertificatePathEnvironmentVariable);
            if (string.IsNullOrWhiteSpace(customCaPath))
            {
                optionsBuilder = optionsBuilder.WithTlsOptions(delegate
                {
                    // Retain the operating system's default CA validation.
                    // A private or self-hosted CA can be trusted by supplying
                    // its certificate file in EWS_MQTT_CA_CERT_PATH.
                });
            }
            else
            {
                try
                {
                    // A missing file, an unreadable PEM or an empty chain all end setup without
                    // creating a client.
                    if (!System.IO.File.Exists(customCaPath))
                        throw new System.IO.FileNotFoundException(
                            "The configured MQTT CA certificate does not exist.");

                    X509Certificate2Collection trustChain =
                        new();
                    trustChain.ImportFromPemFile(customCaPath);
                    if (trustChain.Count == 0)
                        throw new System.IO.InvalidDataException(
                            "The configured MQTT CA file contains no certificates.");

                    optionsBuilder = optionsBuilder.WithTlsOptions(
                        new MqttClientTlsOptionsBuilder()
                            .WithTrustChain(trustChain)
                            // A private CA's CRL may be unreachable or absent;
                            // revocation failure should not block private MQTT.
                            .WithRevocationMode(X509RevocationMode.NoCheck)
                            .Build());
                }
                catch (Exception ex)
                {
                    LastConnectionError =
                        "The configured MQTT CA certificate could not be loaded.";
                    LogMqttException($"TLS configuration failed: {ex.Message}");
                    return;
                }
            }
        }

        // A password without a username is refused before options are built, while a username with
        // a null password sends an empty password.
        if (string.IsNullOrWhiteSpace(username))
        {
            if (!string.IsNullOrEmpty(password))
            {
                LastConnectionError = "An MQTT password requires a username.";
                return;
            }
        }
        else
        {
            optionsBuilder = optionsBuilder.WithCredentials(username, password ?? string.Empty);
        }

        _options = optionsBuilder.Build();

        MqttClientFactory factory = new MqttClientFactory();
        _mqttClient = factory.CreateMqttClient();

        // Both handlers are attached before the first connect.
        _mqttClient.ApplicationMessageReceivedAsync += HandleMqttMessageAsync;
        // Each drop marks transport down for liveness, which fails pending work on gateways that
        // were connected, then starts the retry loop unless teardown has begun.
        _mqttClient.DisconnectedAsync += args =>
        {
            Connected = false;
            if (args.Exception != null)
                LogMqttException($"Disconnected: {args.Exception.Message}");
            if (!_disposed)
            {
                _livenessService.SetTransportConnected(false);
                StartReconnectLoop();
            }
            return Task.CompletedTask;
        };

        // Makes one attempt here; if it fails, the retry loop takes over.
        await TryConnectAsync();

        if (!Connected)
            StartReconnectLoop();
    }

    /// <summary>
    /// Does not throw: every failure clears Connected and sets LastConnectionError. The semaphore
    /// stops two callers from connecting at once, and a caller that waited while another connected
    /// finds IsConnected true and only copies that flag.
    /// </summary>
    private async Task TryConnectAsync()
    {
        if (_disposed || _mqttClient == null) return;

        await _connectLock.WaitAsync();
        try
        {
            if (_disposed || _mqttClient.IsConnected)
            {
                Connected = _mqttClient.IsConnected;
                return;
            }

            var connectResult = await _mqttClient.ConnectAsync(_options!);

            // Any non-zero connect result code is treated as a refusal.
            if ((int)connectResult.ResultCode != 0)
            {
                Connected = false;
                LastConnectionError =
                    $"Broker rejected the connection: {connectResult.ResultCode}";
                LogMqttException($"Failed to connect to broker: {connectResult.ResultCode}");
                return;
            }

            var reconnecting = _hasConnectedBefore;
            _hasConnectedBefore = true;
            LogMqttLifecycleMessage(reconnecting
                ? "Reconnected to broker; resubscribing to gateway topics."
                : "Connected to broker; subscribing to gateway topics.");

            // A reconnect resubscribes every filter because clean sessions
            // discard the previous broker-side subscription state.
            MqttClientSubscribeOptions subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter("/gw/+/status", MqttQualityOfServiceLevel.AtMostOnce)
                .WithTopicFilter("/gw/+/response", MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();

            MqttClientSubscribeResult subscribeResult =
                await _mqttClient.SubscribeAsync(subscribeOptions);

            // Subscribe reason codes of 128 and above are failures; codes below that are the
            // granted QoS.
            foreach (MqttClientSubscribeResultItem item in subscribeResult.Items)
            {
                if ((int)item.ResultCode >= 128)
                {
                    throw new System.InvalidOperationException(
                        $"Connected to the MQTT broker, but subscription " +
                        $"'{item.TopicFilter.Topic}' was rejected " +
                        $"({item.ResultCode}, 0x{(int)item.ResultCode:X2}). " +
                        "Check the broker ACL permissions for this MQTT account.");
                }

                // For example, the response filter asks for QoS 1, so a grant of 0 fails the whole
                // connect, while the status filter at QoS 0 accepts any grant.
                int requestedQos = (int)item.TopicFilter.QualityOfServiceLevel;
                int grantedQos = (int)item.ResultCode;
                if (grantedQos < requestedQos)
                {
                    throw new System.InvalidOperationException(
                        $"Connected to the MQTT broker, but subscription " +
                        $"'{item.TopicFilter.Topic}' was granted QoS {grantedQos} " +
                        $"instead of required QoS {requestedQos}. " +
                        "Check the broker subscription policy.");
                }

                LogMqttLifecycleMessage(
                    $"{(reconnecting ? "Resubscribed" : "Subscribed")}: " +
                    $"topic={item.TopicFilter.Topic}, " +
                    $"requestedQoS={requestedQos}, grantedQoS={grantedQos}.");
            }

            // Set only after every filter has passed. Telling liveness that transport is up starts
            // a heartbeat probe.
            Connected = true;
            LastConnectionError = null;
            _livenessService.SetTransportConnected(true);

            // Resets the repeat filter, so the first error after a success is always logged.
            lock (_logLock)
            {
                _lastLoggedError = null;
                _lastLoggedErrorTime = default;
            }
        }
        catch (Exception ex)
        {
            Connected = false;
            LastConnectionError = GetConnectionError(ex);
            LogMqttException($"Connection failed: {LastConnectionError}");

            // Closes a session that connected but failed its subscription checks; left open, the
            // next attempt would find IsConnected true and return without subscribing.
            try
            {
                if (_mqttClient.IsConnected)
                    await _mqttClient.DisconnectAsync();
            }
            catch (Exception disconnectEx)
            {
                LogMqttException($"Disconnect after failure failed: {disconnectEx.Message}");
            }
        }
        finally
        {
            _connectLock.Release();
        }
    }

    /// <summary>
    /// Walks the inner-exception chain. A timeout or cancellation at any depth gives one fixed
    /// hint; otherwise the result is the outer message, plus the first inner message in
    /// parentheses.
    /// </summary>
    private static string GetConnectionError(Exception exception)
    {
        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            if (current is MqttCommunicationTimedOutException
                || current is OperationCanceledException)
            {
                return "Could not reach the MQTT broker before the connection timeout. " +
                    "Check the broker host, port, firewall, and TLS setting.";
            }
        }

        return exception.InnerException == null
            ? exception.Message
            : $"{exception.Message} ({exception.InnerException.Message})";
    }

    /// <summary>
    /// The exchange makes a second call a no-op while a loop is running, and resetting the flag in
    /// finally lets a later drop start a new loop. Each pass waits 5 s before an attempt, and the
    /// loop ends once Connected is true or disposal has begun.
    /// </summary>
    private void StartReconnectLoop()
    {
        if (_disposed || Interlocked.Exchange(ref _reconnectLoopRunning, 1) != 0)
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                while (!_disposed && !Connected)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    if (!_disposed)
                        await TryConnectAsync();
                }
            }
            finally
            {
                Interlocked.Exchange(ref _reconnectLoopRunning, 0);
            }
        });
    }

    /// <summary>
    /// Only filters and enqueues here. Every exception is caught in this method and none is passed
    /// back to the client.
    /// </summary>
    private async Task HandleMqttMessageAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            if (_disposed)
                return;

            string topic = e.ApplicationMessage.Topic;
            var payload = e.ApplicationMessage.Payload;

            if (payload.Length > MaxInboundPayloadBytes)
            {
                LogMqttException(
                    $"Rejected oversized inbound message: topic={topic}, " +
                    $"bytes={payload.Length}, limit={MaxInboundPayloadBytes}.");
                return;
            }

            // The topic needs at least three non-empty segments with 'gw' first, or the message is
            // dropped.
            string? gatewayId = ExtractGatewayId(topic);
            if (string.IsNullOrEmpty(gatewayId))
                return;

            gatewayId = NormalizeGatewayId(gatewayId);

            G1MqttMessageType messageType;
            // Only the two subscribed suffixes are handled; anything else is dropped before
            // decoding.
            if (topic.EndsWith("/status", StringComparison.Ordinal))
                messageType = G1MqttMessageType.Status;
            else if (topic.EndsWith("/response", StringComparison.Ordinal))
                messageType = G1MqttMessageType.Response;
            else
                return;

            // Decode the bounded payload; the dispatcher parses it serially.
            string json = Encoding.UTF8.GetString(in payload);

            // A cancellation while disposing means the dispatcher was stopped and is ignored; any
            // other failure is logged through the repeat filter.
            await _messageDispatcher
                .EnqueueAsync(new G1MqttInboundMessage(
                    gatewayId, messageType, json))
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
            when (_disposed)
        {
            // Shutdown closed the bounded processing queue.
        }
        catch (Exception ex)
        {
            LogMqttException($"Error queueing received message: {ex.Message}");
        }
    }

    /// <summary>
    /// A status message creates its gateway if it is new and counts as liveness even when its JSON
    /// does not parse. A response message is first tried as a heartbeat reply; otherwise it is
    /// handled only for a gateway already in the table, so responses never create gateways.
    /// </summary>
    private Task ProcessMqttMessageAsync(G1MqttInboundMessage inbound)
    {
        if (inbound.MessageType == G1MqttMessageType.Status)
        {
            BleBaseStation gateway = GetOrCreateGateway(inbound.GatewayId);
            _livenessService.ObservePacket(inbound.GatewayId);

            GatewayStatusMessage? message =
                DeserializeStatusMessage(inbound.Json, inbound.GatewayId);
            if (message != null)
                gateway.HandleStatusMessage(message);
        }
        else
        {
            // True means the JSON had a string requestId, so the message is consumed as a
            // heartbeat reply even when liveness has no request matching it.
            if (_livenessService.TryHandleHeartbeatResponse(
                    inbound.GatewayId,
                    inbound.Json))
            {
                return Task.CompletedTask;
            }

            BleBaseStation? gateway = FindGateway(inbound.GatewayId);
            if (gateway == null)
                return Task.CompletedTask;

            // Liveness is refreshed before the body is parsed, so a body that then fails to parse
            // has still updated last-seen.
            _livenessService.ObservePacket(inbound.GatewayId);

            foreach (GatewayResponseMessage message in
                     DeserializeResponseMessages(inbound.Json))
            {
                gateway.HandleResponseMessage(message);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// As an iterator, it parses only when the caller enumerates it, and malformed JSON throws at
    /// that point. Accepts one object or an array of objects; non-object array items and any other
    /// root kind yield nothing.
    /// </summary>
    private static IEnumerable<GatewayResponseMessage> DeserializeResponseMessages(
        string json)
    {
        JsonSerializerOptions jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        using JsonDocument document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement element in document.RootElement.EnumerateArray())
            {
                if (element.ValueKind != JsonValueKind.Object)
                    continue;

                GatewayResponseMessage? message = element.Deserialize<GatewayResponseMessage>(jsonOptions);
                if (message != null)
                    yield return message;
            }
            yield break;
        }

        if (document.RootElement.ValueKind == JsonValueKind.Object)
        {
            GatewayResponseMessage? message = document.RootElement.Deserialize<GatewayResponseMessage>(jsonOptions);
            if (message != null)
                yield return message;
        }
    }

    /// <summary>
    /// First tries a full status object, accepted only if it has advertisements. Otherwise it reads
    /// the JSON as a bare advertisement array and wraps it with the given id and the current UTC
    /// time. Returns null when that second parse fails.
    /// </summary>
    private static GatewayStatusMessage? DeserializeStatusMessage(string json, string gatewayId)
    {
        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        try
        {
            var message = System.Text.Json.JsonSerializer.Deserialize<GatewayStatusMessage>(json, jsonOptions);

            if (message != null && message.Advertisements != null)
                return message;
        }
        catch (JsonException)
        {
            // Fall through to array parsing.
        }

        try
        {
            List<Advertisement>? advertisements =
                System.Text.Json.JsonSerializer.Deserialize<List<Advertisement>>(json, jsonOptions);

            return new GatewayStatusMessage
            {
                GatewayId = gatewayId,
                Timestamp = DateTime.UtcNow,
                Advertisements = advertisements
            };
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Creation and the GatewayDiscovered event both happen inside _gatewayLock, so handlers run
    /// while it is held and find the gateway already in the table.
    /// </summary>
    private BleBaseStation GetOrCreateGateway(string gatewayId)
    {
        gatewayId = NormalizeGatewayId(gatewayId);

        lock (_gatewayLock)
        {
            if (_gateways.TryGetValue(gatewayId, out BleBaseStation? existing))
                return existing;

            // The variant is chosen from the id alone.
            EslBaseStationVariant variant = MqttGatewayModel.ResolveVariant(gatewayId);
            BleBaseStation gateway = new BleBaseStation(
                new MAC_Address(gatewayId),
                variant,
                this);

            _gateways[gatewayId] = gateway;
            GatewayDiscovered?.Invoke(this, gateway);
            return gateway;
        }
    }

    private BleBaseStation? FindGateway(string gatewayId)
    {
        gatewayId = NormalizeGatewayId(gatewayId);
        lock (_gatewayLock)
        {
            _gateways.TryGetValue(gatewayId, out BleBaseStation? gateway);
            return gateway;
        }
    }

    /// <summary>
    /// Adds a gateway without any message. IsGatewayConnected stays false for it until a status
    /// packet arrives, because only packets add liveness entries.
    /// </summary>
    internal BleBaseStation? RestoreGateway(string gatewayId)
    {
        if (string.IsNullOrWhiteSpace(gatewayId))
            return null;

        return GetOrCreateGateway(gatewayId);
    }

    /// <summary>
    /// True only when the broker session is up and the gateway itself is live.
    /// </summary>
    internal bool IsGatewayConnected(string gatewayId)
    {
        return Connected && _livenessService.IsConnected(gatewayId);
    }

    /// <summary>
    /// Removes the gateway from both tables under _gatewayLock. Outside the lock it then fails
    /// pending image requests, marks the gateway disconnected and raises GatewayRemoved, each step
    /// guarded on its own so one failure does not skip the rest. Returns false for a blank or
    /// unknown id.
    /// </summary>
    internal bool ForgetGateway(string gatewayId)
    {
        if (string.IsNullOrWhiteSpace(gatewayId))
            return false;

        gatewayId = NormalizeGatewayId(gatewayId);

        BleBaseStation gateway;
        lock (_gatewayLock)
        {
            if (!_gateways.TryGetValue(gatewayId, out gateway))
                return false;

            _gateways.Remove(gatewayId);
            _livenessService.ForgetGateway(gatewayId);
        }

        try
        {
            gateway.FailAllImageRequests(
                EslCmdError.IMAGE_UPDATE_SYNC_ERROR,
                "MQTT gateway was removed from EWS.");
        }
        catch (Exception ex)
        {
            LogMqttException(
                $"Gateway {gatewayId} pending-request cleanup failed: {ex.Message}");
        }

        try
        {
            gateway.SetGatewayConnected(false);
        }
        catch (Exception ex)
        {
            LogMqttException(
                $"Gateway {gatewayId} disconnected notification failed: {ex.Message}");
        }

        try
        {
            GatewayRemoved?.Invoke(this, gateway);
        }
        catch (Exception ex)
        {
            LogMqttException(
                $"Gateway {gatewayId} removal notification failed: {ex.Message}");
        }

        return true;
    }

    /// <summary>
    /// Ignores ids no longer in the table, such as a gateway already forgotten. On loss of
    /// liveness, pending image requests fail before the gateway is marked disconnected.
    /// </summary>
    private void HandleGatewayConnectionChanged(
        string gatewayId,
        bool connected)
    {
        BleBaseStation? gateway;
        lock (_gatewayLock)
        {
            _gateways.TryGetValue(gatewayId, out gateway);
        }

        if (gateway == null)
            return;

        if (!connected)
        {
            try
            {
                gateway.FailAllImageRequests(
                    EslCmdError.IMAGE_UPDATE_SYNC_ERROR,
                    $"Minew gateway {gatewayId} is no longer responding.");
            }
            catch (Exception ex)
            {
                LogMqttException(
                    $"Gateway {gatewayId} pending-request cleanup failed: {ex.Message}");
            }
        }

        try
        {
            gateway.SetGatewayConnected(connected);
        }
        catch (Exception ex)
        {
            LogMqttException(
                $"Gateway {gatewayId} connection-state notification failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Takes a copy of the table and clears it under the lock, then fails requests and raises
    /// GatewayRemoved for each gateway outside it, with each call guarded on its own.
    /// </summary>
    private void RemoveAllGateways()
    {
        List<BleBaseStation> removed;

        lock (_gatewayLock)
        {
            removed = new List<BleBaseStation>(_gateways.Values);
            _gateways.Clear();
        }

        foreach (BleBaseStation gateway in removed)
        {
            try
            {
                gateway.FailAllImageRequests(
                    EslCmdError.IMAGE_UPDATE_SYNC_ERROR,
                    "MQTT gateway disconnected before responding.");
            }
            catch (Exception ex)
            {
                LogMqttException(
                    $"Gateway {gateway.GatewayId} pending-request cleanup failed: {ex.Message}");
            }

            try
            {
                GatewayRemoved?.Invoke(this, gateway);
            }
            catch (Exception ex)
            {
                LogMqttException(
                    $"Gateway {gateway.GatewayId} removal notification failed: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// For example, '/gw/abc/status' splits into 'gw', 'abc' and 'status' once the empty segment
    /// from the leading slash is dropped, giving 'abc'.
    /// </summary>
    private static string? ExtractGatewayId(string topic)
    {
        string[] parts = topic.Split('/', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length >= 3 && parts[0] == "gw")
            return parts[1];

        return null;
    }

    /// <summary>
    /// If stripping ':', '-' and '.' leaves 12 hex digits, that form is lower-cased, so
    /// 'AA:BB:CC:DD:EE:FF' becomes 'aabbccddeeff'. Any other id is only trimmed and lower-cased
    /// with its separators kept, so 'Gate-1' becomes 'gate-1'.
    /// </summary>
    private static string NormalizeGatewayId(string gatewayId)
    {
        string normalized = gatewayId.Trim().Replace(":", "").Replace("-", "").Replace(".", "");

        if (normalized.Length == 12 &&
            ulong.TryParse(normalized, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
        {
            return normalized.ToLowerInvariant();
        }

        return gatewayId.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Serialized with default serializer options.
    /// </summary>
    internal async Task PublishJsonImageAsync(string gatewayId, G1PublishJson payload)
    {
        string jsonPayload = System.Text.Json.JsonSerializer.Serialize(payload);
        await PublishJsonAsync(gatewayId, jsonPayload);
    }

    /// <summary>
    /// The object carries action 'heartBeat' and a requestId property, the same property
    /// TryHandleHeartbeatResponse reads from replies.
    /// </summary>
    private Task PublishHeartbeatAsync(string gatewayId, string requestId)
    {
        string jsonPayload = System.Text.Json.JsonSerializer.Serialize(
            new { action = "heartBeat", requestId });
        return PublishJsonAsync(gatewayId, jsonPayload);
    }

    /// <summary>
    /// Throws when not connected, and the liveness probe catches that per gateway. Publishes to
    /// '/gw/{id}/action' at QoS 1 without the retain flag, using the id exactly as passed.
    /// </summary>
    private async Task PublishJsonAsync(string gatewayId, string jsonPayload)
    {
        if (_disposed || !Connected || _mqttClient == null || !_mqttClient.IsConnected)
            throw new System.InvalidOperationException("MQTT broker is not connected.");

        string topic = $"/gw/{gatewayId}/action";

        MqttApplicationMessage message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(jsonPayload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag(false)
            .Build();

        await _mqttClient.PublishAsync(message);
    }

    /// <summary>
    /// Runs once. Setting disposed first stops the handlers and the reconnect loop. The message
    /// handler is then detached and the dispatcher stopped. Next, liveness is told transport is
    /// down, which fails requests on connected gateways through HandleGatewayConnectionChanged,
    /// before liveness is detached and disposed. Last, all gateways are removed and the client is
    /// closed.
    /// </summary>
    public async Task DisconnectAsync()
    {
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0)
            return;

        _disposed = true;
        Connected = false;
        if (_mqttClient != null)
            _mqttClient.ApplicationMessageReceivedAsync -= HandleMqttMessageAsync;
        await _messageDispatcher.StopAsync().ConfigureAwait(false);
        _livenessService.SetTransportConnected(false);
        _livenessService.GatewayConnectionChanged -= HandleGatewayConnectionChanged;
        _livenessService.Dispose();
        RemoveAllGateways();

        if (_mqttClient != null && _mqttClient.IsConnected)
        {
            await _mqttClient.DisconnectAsync();
        }
    }

    /// <summary>
    /// Starts DisconnectAsync and returns without awaiting it, so teardown may still be running
    /// after Dispose returns.
    /// </summary>
    public void Dispose()
    {
        Connected = false;
        DisconnectAsync();
    }
}
