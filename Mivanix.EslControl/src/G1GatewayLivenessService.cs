/*
 * Keeps a per-gateway connected flag on top of the transport state. Incoming packets and heartbeat
 * replies stamp a gateway's last-seen time and can mark it connected. A timer-driven probe marks
 * gateways stale once they pass the offline timeout, then publishes a heartbeat request with a
 * fresh request id to every known gateway. Gateways enter the table only through ObservePacket,
 * and replies for unknown ids are swallowed. A transport drop clears pending ids and reports each
 * connected gateway as disconnected, while a transport return starts an immediate probe. State is
 * changed under one lock, and GatewayConnectionChanged is raised after it is released.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Mivanix.EslControl;

/// <summary>
/// Tracks logical G1/Minew gateway liveness above MQTT transport connectivity.
/// A broker TCP session can remain connected while a gateway's BLE radio has
/// stopped. The liveness layer therefore publishes explicit heartbeat requests
/// and expects a random, short-lived response from each gateway.
/// </summary>
internal sealed class G1GatewayLivenessService : IDisposable
{
    /// <summary>
    /// Called with (gatewayId, requestId) once per known gateway on each probe; a throw from it is
    /// caught per gateway.
    /// </summary>
    private readonly Func<string, string, Task> _publishHeartbeatAsync;
    /// <summary>
    /// A connected gateway whose last-seen time is older than this at probe time is marked
    /// disconnected; the default of 30 seconds is twice the default probe interval.
    /// </summary>
    private readonly TimeSpan _offlineTimeout;
    private readonly Timer _heartbeatTimer;
    /// <summary>
    /// Guards the gateway table, the transport and disposed flags, and every GatewayState field.
    /// </summary>
    private readonly object _stateLock = new();
    /// <summary>
    /// Ids compare case-insensitively, so ids that differ only in letter case share one entry.
    /// </summary>
    private readonly Dictionary<string, GatewayState> _gateways =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// While false, IsConnected returns false for every gateway, probes return at once and packets
    /// cannot mark a gateway connected.
    /// </summary>
    private bool _transportConnected;
    private bool _disposed;
    /// <summary>
    /// Holds 0 or 1; ProbeNow sets it by compare-exchange and the probe resets it in finally, so a
    /// tick during a slow publish pass is skipped instead of starting a second pass.
    /// </summary>
    private int _probeRunning;

    public G1GatewayLivenessService(
        Func<string, string, Task> publishHeartbeatAsync,
        TimeSpan? heartbeatInterval = null,
        TimeSpan? offlineTimeout = null)
    {
        _publishHeartbeatAsync = publishHeartbeatAsync
            ?? throw new ArgumentNullException(nameof(publishHeartbeatAsync));
        TimeSpan interval = heartbeatInterval ?? TimeSpan.FromSeconds(15);
        _offlineTimeout = offlineTimeout ?? TimeSpan.FromSeconds(30);

        // The first tick comes after one interval, then every interval after that. A gateway last
        // seen at t=0 cannot be marked offline before a probe later than t=30 s, so with 15 s
        // ticks that happens at the tick near 30 s or the one near 45 s.
        _heartbeatTimer = new Timer(_ => ProbeNow(), null, interval, interval);
    }

    /// <summary>
    /// Passes (gatewayId, connected): true only on a false-to-true change while transport is up,
    /// and false on a probe timeout or a transport loss.
    /// </summary>
    public event Action<string, bool>? GatewayConnectionChanged;

    /// <summary>
    /// Needs both the transport flag and the gateway's own flag; a blank or unknown id gives false.
    /// </summary>
    public bool IsConnected(string gatewayId)
    {
        if (string.IsNullOrWhiteSpace(gatewayId))
            return false;

        lock (_stateLock)
        {
            return _transportConnected &&
                _gateways.TryGetValue(gatewayId, out var gateway) &&
                gateway.Connected;
        }
    }

    /// <summary>
    /// Removing the entry also drops its pending request id, so a later heartbeat reply for it is
    /// ignored. A later ObservePacket recreates the entry.
    /// </summary>
    public void ForgetGateway(string gatewayId)
    {
        if (string.IsNullOrWhiteSpace(gatewayId))
            return;

        lock (_stateLock)
        {
            _gateways.Remove(gatewayId);
        }
    }

    /// <summary>
    /// Any packet counts as proof of life, and this is the only path that adds a gateway to the
    /// table.
    /// </summary>
    public void ObservePacket(string gatewayId)
    {
        if (string.IsNullOrWhiteSpace(gatewayId))
            return;

        bool reconnected = false;
        lock (_stateLock)
        {
            // Dispose has cleared the table, so entries are not recreated after it.
            if (_disposed)
                return;

            if (!_gateways.TryGetValue(gatewayId, out GatewayState? gateway))
            {
                gateway = new GatewayState();
                _gateways[gatewayId] = gateway;
            }

            gateway.LastSeenUtc = DateTime.UtcNow;
            // While transport is down, last-seen still advances but the gateway stays
            // disconnected. It is marked connected by the first packet or reply that arrives after
            // transport returns.
            if (_transportConnected && !gateway.Connected)
            {
                gateway.Connected = true;
                reconnected = true;
            }
        }

        // Raised after leaving the lock, so handlers never run while _stateLock is held.
        if (reconnected)
            GatewayConnectionChanged?.Invoke(gatewayId, true);
    }

    /// <summary>
    /// Returns true when the JSON is an object with a string requestId, meaning it is consumed as a
    /// heartbeat reply. Blank input, malformed JSON or any other shape gives false, so the caller
    /// can treat the message as an ordinary response.
    /// </summary>
    public bool TryHandleHeartbeatResponse(string gatewayId, string json)
    {
        if (string.IsNullOrWhiteSpace(gatewayId) || string.IsNullOrWhiteSpace(json))
            return false;

        string? requestId;
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                !document.RootElement.TryGetProperty("requestId", out JsonElement requestIdElement) ||
                requestIdElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            requestId = requestIdElement.GetString();
        }
        catch (JsonException)
        {
            return false;
        }

        bool reconnected = false;
        lock (_stateLock)
        {
            if (!_gateways.TryGetValue(gatewayId, out GatewayState? gateway))
            {
                // Ignore a response for a request issued before this EWS
                // process started or before the gateway was removed.
                return true;
            }

            // Only a matching id clears the pending request, but a stale or foreign id still
            // refreshes last-seen below.
            if (string.Equals(
                    gateway.PendingHeartbeatRequestId,
                    requestId,
                    StringComparison.Ordinal))
            {
                gateway.PendingHeartbeatRequestId = null;
            }

            gateway.LastSeenUtc = DateTime.UtcNow;
            if (_transportConnected && !gateway.Connected)
            {
                gateway.Connected = true;
                reconnected = true;
            }
        }

        if (reconnected)
            GatewayConnectionChanged?.Invoke(gatewayId, true);

        return true;
    }

    /// <summary>
    /// Repeating the current value does nothing. Going down clears every pending id and reports
    /// each connected gateway as disconnected. Going up marks no gateway connected; it only starts
    /// a probe whose replies can reconnect them.
    /// </summary>
    public void SetTransportConnected(bool connected)
    {
        List<string>? disconnectedGateways = null;
        lock (_stateLock)
        {
            if (_disposed || _transportConnected == connected)
                return;

            _transportConnected = connected;
            if (!connected)
            {
                disconnectedGateways = new List<string>();
                foreach (KeyValuePair<string, GatewayState> gateway in _gateways)
                {
                    gateway.Value.PendingHeartbeatRequestId = null;
                    if (!gateway.Value.Connected)
                        continue;

                    gateway.Value.Connected = false;
                    disconnectedGateways.Add(gateway.Key);
                }
            }
        }

        if (disconnectedGateways != null)
        {
            foreach (string gatewayId in disconnectedGateways)
                GatewayConnectionChanged?.Invoke(gatewayId, false);
        }

        // Called outside the lock; ProbeNow itself returns if disposed or if a probe is already
        // running.
        if (connected)
            ProbeNow();
    }

    /// <summary>
    /// Starts one probe in the background and returns at once without awaiting it; a call made
    /// while a probe runs is dropped.
    /// </summary>
    public void ProbeNow()
    {
        if (_disposed || Interlocked.CompareExchange(ref _probeRunning, 1, 0) != 0)
            return;

        _ = ProbeGatewaysAsync();
    }

    private async Task ProbeGatewaysAsync()
    {
        try
        {
            // Captured once, so every gateway in this pass is compared against the same instant.
            DateTime now = DateTime.UtcNow;
            List<(string GatewayId, string RequestId)> heartbeats;
            List<string> disconnectedGateways;

            // Timeouts and new request ids are decided under the lock, while events and network
            // publishes run after it is released, so slow publishes do not hold up packet
            // handling.
            lock (_stateLock)
            {
                if (_disposed || !_transportConnected)
                    return;

                heartbeats = new List<(string, string)>(_gateways.Count);
                disconnectedGateways = new List<string>();

                foreach (KeyValuePair<string, GatewayState> gateway in _gateways)
                {
                    // The timeout is checked before a new request goes out, so a gateway is judged
                    // on replies to earlier probes. Disconnected gateways are still probed, so
                    // that a reply can bring them back.
                    if (gateway.Value.Connected &&
                        now - gateway.Value.LastSeenUtc > _offlineTimeout)
                    {
                        gateway.Value.Connected = false;
                        disconnectedGateways.Add(gateway.Key);
                    }

                    // Each pass replaces any unanswered id with a new one, so only a reply to the
                    // latest request clears it.
                    string requestId = Guid.NewGuid().ToString();
                    gateway.Value.PendingHeartbeatRequestId = requestId;
                    heartbeats.Add((gateway.Key, requestId));
                }
            }

            foreach (string gatewayId in disconnectedGateways)
                GatewayConnectionChanged?.Invoke(gatewayId, false);

            foreach ((string gatewayId, string requestId) in heartbeats)
            {
                try
                {
                    await _publishHeartbeatAsync(gatewayId, requestId)
                        .ConfigureAwait(false);
                }
                catch
                {
                    // A rejected individual heartbeat places the gateway in
                    // the unresponsive state; the next interval probes again.
                }
            }
        }
        finally
        {
            Interlocked.Exchange(ref _probeRunning, 0);
        }
    }

    /// <summary>
    /// Clears the table and the transport flag under the lock, so later packets and probes are
    /// ignored, then stops the timer. No disconnected events are raised here.
    /// </summary>
    public void Dispose()
    {
        lock (_stateLock)
        {
            if (_disposed)
                return;

            _disposed = true;
            _transportConnected = false;
            _gateways.Clear();
        }

        _heartbeatTimer.Dispose();
    }

    /// <summary>
    /// Mutable per-gateway record; it is read and written only under _stateLock.
    /// </summary>
    private sealed class GatewayState
    {
        public DateTime LastSeenUtc { get; set; }
        public bool Connected { get; set; }
        public string? PendingHeartbeatRequestId { get; set; }
    }
}
