/*
 * Connects one BLE gateway, reached through a G1MqttBroker, to the label network. It turns the
 * gateway's status advertisements into label updates: image ids, image completion, battery level
 * and signal strength. It keeps a bounded table of in-flight image requests keyed by request id.
 * TryRegisterImageRequest admits requests, and HandleResponseMessage, FailImageRequest,
 * CancelImageRequests or FailAllImageRequests remove them, all under one lock. Connection changes
 * go through OnBaseStationConnectionEvent, which raises BaseStationConnectionEvent only on real
 * transitions. Many interface members return fixed values or have empty event accessors, so
 * handlers added to those events are never stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;

namespace Mivanix.EslControl
{
    public class BleBaseStation : EslBaseStation
    {
        /// <summary>
        /// Holds the text last passed to LogException, so an identical repeat is logged as a plain
        /// message; clearing it on connect makes the first repeat after a reconnect count as an
        /// exception again.
        /// </summary>
        private string LastException;
        /// <summary>
        /// Computed from Variant on every read, so assigning Variant also changes the admission
        /// limit that TryRegisterImageRequest and HasImageRequestCapacity use.
        /// </summary>
        private int MaxConcurrentImageRequests => MqttGatewayModel.GetImageRequestCapacity(Variant);
        private readonly G1MqttBroker _broker;
        internal G1MqttBroker BaseStationBroker => _broker;
        public string GatewayId { get; }
        /// <summary>
        /// -1 means no state reported yet, 1 connected and 0 disconnected; starting at -1 makes the
        /// first report raise the event whether it is true or false.
        /// </summary>
        private int _connectionState = -1;

        /// <summary>
        /// One admitted image request; its fields are set once at registration and read when the
        /// request is answered, failed or described.
        /// </summary>
        private sealed class PendingImageRequest
        {
            public int RequestId { get; init; }
            public BLE_Label Label { get; init; }
            public int ImageId { get; init; }
            public DateTime CreatedAt { get; init; }
        }

        /// <summary>
        /// Guards both _pendingImageRequests and _nextImageRequestId; label callbacks are always
        /// invoked after this lock has been released.
        /// </summary>
        private readonly object _pendingRequestLock = new object();
        private readonly Dictionary<int, PendingImageRequest> _pendingImageRequests = new Dictionary<int, PendingImageRequest>();
        /// <summary>
        /// Request ids start at a random value from 1 to 9999 and then count upward.
        /// </summary>
        private int _nextImageRequestId = Random.Shared.Next(1, 10000);

        public int HeapMemoryLeft { get; } = 0;
        /// <summary>
        /// Returned as-is by GetStats; its five entries are never assigned here, so they stay null.
        /// </summary>
        private string[] s = new string[5];
        public ushort Port { get; set; } = 22;
        public EslVariant FirmwareVariantLoaded { get; } = new EslVariant(EslVariant.UNKNOWN);
        public string LoadedFirmwareVersion { get; } = "";
        public EslLoadVars EslLoadConfig { get; set; } = null;
        public EslBaseStationVariant Variant { get; set; } = EslBaseStationVariant.G1;
        public string FirmwareUpdateStatus { get; set; } = "Not supported";
        public int FirmwareUpdateProgress { get; set; } = 1;
        public bool EnergyScanning { get; set; } = false;
        public bool Reactivating { get; set; } = false;
        public bool ExternallyConnected { get; set; } = false;

        /// <summary>
        /// GatewayId is set only for EslConnect or an MQTT gateway variant; for any other variant
        /// both GatewayId and Name stay null. Start runs last so that the connection check sees the
        /// final Variant and MAC.
        /// </summary>
        public BleBaseStation(MAC_Address mac, EslBaseStationVariant variant, G1MqttBroker broker)
        {
            _broker = broker;
            Version = "0.0";

            if (variant == EslBaseStationVariant.EslConnect)
            {
                Name = "EslConnect";
                GatewayId = "EslConnect";
            }
            else if (MqttGatewayModel.IsMqttGateway(variant))
            {
                // The dots are removed from the MAC hex text and the result is lowercased, so the
                // id matches the form the broker uses in IsGatewayConnected.
                GatewayId = mac.ToHex48String().Replace(".", "").ToLower();
                Name = GatewayId ?? "";
            }

            Variant = variant;
            MAC = mac;
            Start();
        }

        /// <summary>
        /// Each advertisement gets its own try/catch, so one malformed entry is logged and skipped
        /// without dropping the rest; the outer catch covers failures outside that loop.
        /// </summary>
        internal void HandleStatusMessage(GatewayStatusMessage message)
        {
            try
            {
                if (message?.Advertisements == null)
                    return;

                foreach (var advertisement in message.Advertisements)
                {
                    try
                    {
                        if (advertisement == null || string.IsNullOrWhiteSpace(advertisement.Mac))
                            continue;

                        // A Mac string the MAC_Address constructor cannot parse throws, and the
                        // inner catch logs it as an invalid advertisement.
                        var label_mac = new MAC_Address(advertisement.Mac);
                        if (!label_mac.IsBle)
                            continue;

                        int rssi = advertisement.Rssi;
                        long? image_id = null;
                        // Only an info advertisement reports the battery; image advertisements
                        // leave the stored level as it is.
                        int? battery = null;
                        // A label with no known variant can take it from an info advertisement's
                        // Screen field, parsed as hex; for example "1A" gives variant 26, while
                        // "00" or unparsable text leaves it UNKNOWN.
                        var variant = EslNetworkController.EslVariantByAddress(label_mac);
                        int error = 0;

                        if (advertisement is DsAdvertisement imageAdvertisement)
                        {
                            image_id = imageAdvertisement.ImgId;
                            error = imageAdvertisement.Error;
                        }
                        else if (advertisement is InfoV3Advertisement infoAdvertisement)
                        {
                            battery = infoAdvertisement.Battery;
                            if (variant == EslVariant.UNKNOWN &&
                                int.TryParse(infoAdvertisement.Screen, NumberStyles.HexNumber, null, out int screenByte) &&
                                screenByte != 0)
                            {
                                variant = new EslVariant(screenByte);
                            }
                        }
                        else if (advertisement is IbAdvertisement)
                        {
                            continue;
                        }

                        // Other advertisement types reach this point with no image id or battery
                        // value, so they only refresh the label's gateway association and RSSI.
                        var label = BleLabelListHelper.GetOrCreate(label_mac, variant);
                        // Ids from int.MinValue to uint.MaxValue are narrowed to int by the
                        // default unchecked cast, so 4294967295 becomes -1; ids outside that
                        // range, or no id, give null.
                        int? advertisedImageId = image_id is >= int.MinValue and <= uint.MaxValue
                            ? (int)image_id.Value
                            : null;

                        // Completion needs a busy label with an active image, no manual resend
                        // pending for that image, and matching low 7 bits. For example, active
                        // image 133 (0x85) matches advertised image 5, because 133 & 0x7F = 5.
                        bool successfulAdvertisement =
                            advertisedImageId.HasValue && label.IsBusy && label.ActiveImage != null &&
                            !label.HasPendingManualImageResend(label.ActiveImage.Id) &&
                            (label.ActiveImage.Id & 0x7F) == (advertisedImageId.Value & 0x7F);

                        if (successfulAdvertisement)
                        {
                            BleImageFlowTrace.Write(
                                $"advertisement-completes gateway={GatewayId} label={label.MAC} " +
                                $"advertisedImage={advertisedImageId.Value} activeImage={label.ActiveImage.Id}");
                            label.ImageUpdateEvent(this,
                                EslStatus.IMAGE_UPDATE_COMPLETED,
                                (byte)(advertisedImageId.Value & 0x7F),
                                false,
                                EslCmdError.TIMEOUT_ERROR);
                        }
                        else if (advertisedImageId.HasValue && label.IsBusy)
                        {
                            // The throttle key combines gateway and label, with a 10-second
                            // window, so repeated mismatch traces are limited for each gateway and
                            // label pair.
                            string observation = $"adv-mismatch:{GatewayId}:{label.MAC}";
                            BleImageFlowTrace.WriteThrottled(
                                observation,
                                TimeSpan.FromSeconds(10),
                                $"advertisement-does-not-complete gateway={GatewayId} label={label.MAC} " +
                                $"advertisedImage={advertisedImageId.Value} activeImage={label.ActiveImage?.Id.ToString() ?? "none"} " +
                                $"waitResponse={label.WaitResponse}");
                        }
                        else if (advertisedImageId.HasValue && !label.IsBusy &&
                                 label.ImageId != advertisedImageId.Value)
                        {
                            // An idle label takes the advertised id as its current image, which
                            // keeps the stored id in step with what the display reports.
                            label.ImageId = advertisedImageId;
                        }

                        // This runs after the idle branch above, so an idle label with ImageId 3
                        // that advertises image 7 with error 2 first takes 7 as its id, and the
                        // error is then not logged. A busy label whose id differs from the
                        // advertised one does get the error logged.
                        if (error != 0 && (!advertisedImageId.HasValue || label.ImageId != advertisedImageId))
                        {
                            LogException($"{label.Variant} Error: {error} for image update request", label);
                        }

                        // Battery is only non-null for info advertisements, so other types leave
                        // the stored level unchanged.
                        if (battery != null) label.SetBatteryStatusFromPercent(battery.Value);
                        // Every advertisement that gets this far records this gateway and its RSSI
                        // against the label.
                        BleLabelListHelper.UpdateLabelList(label, this, rssi);
                    }
                    catch (Exception ex)
                    {
                        LogException("Invalid BLE advertisement: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.Message);
            }
        }

        /// <summary>
        /// Only a snapshot: another thread can fill the table before a later
        /// TryRegisterImageRequest, which repeats the capacity check under the lock.
        /// </summary>
        internal bool HasImageRequestCapacity
        {
            get
            {
                lock (_pendingRequestLock)
                {
                    return _pendingImageRequests.Count < MaxConcurrentImageRequests;
                }
            }
        }

        /// <summary>
        /// Builds a diagnostic string with the table fill and this label's requests, for example
        /// "gw:inFlight=1/4:labelRequests=[42:image=5:ageMs=120]", or "[none]" when the label has
        /// none.
        /// </summary>
        internal string DescribeImageRequests(BLE_Label label)
        {
            lock (_pendingRequestLock)
            {
                string scoped = string.Join(",", _pendingImageRequests.Values
                    .Where(request => request.Label == label)
                    .Select(request => $"{request.RequestId}:image={request.ImageId}:ageMs={(DateTime.UtcNow - request.CreatedAt).TotalMilliseconds:F0}"));
                return $"{GatewayId}:inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests}:" +
                       $"labelRequests=[{(string.IsNullOrEmpty(scoped) ? "none" : scoped)}]";
            }
        }

        /// <summary>
        /// Admits a request only while the table is below capacity; on a null label, a full table
        /// or no free id it returns false with requestId 0. One label may hold several requests at
        /// once, and the trace counts them.
        /// </summary>
        internal bool TryRegisterImageRequest(BLE_Label label, int imageId, out int requestId)
        {
            requestId = 0;
            if (label == null)
                return false;

            lock (_pendingRequestLock)
            {
                if (_pendingImageRequests.Count >= MaxConcurrentImageRequests)
                {
                    BleImageFlowTrace.Write($"admission-denied gateway={GatewayId} label={label.MAC} image={imageId} " +
                                     $"reason=capacity inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests}");
                    return false;
                }

                // Count+1 distinct consecutive ids cannot all be taken by Count entries, so the
                // loop finds a free id unless wrap-around repeats a candidate.
                int candidates = _pendingImageRequests.Count + 1;
                for (int attempts = 0; attempts < candidates; attempts++)
                {
                    requestId = unchecked(++_nextImageRequestId);
                    // After int.MaxValue the unchecked increment yields int.MinValue, so the
                    // counter restarts at 1, keeping ids positive and 0 free as the failure value.
                    if (requestId <= 0)
                    {
                        _nextImageRequestId = 1;
                        requestId = 1;
                    }

                    if (_pendingImageRequests.ContainsKey(requestId))
                        continue;

                    _pendingImageRequests[requestId] = new PendingImageRequest
                    {
                        RequestId = requestId,
                        Label = label,
                        ImageId = imageId,
                        CreatedAt = DateTime.UtcNow
                    };

                    int sameLabelCount = _pendingImageRequests.Values.Count(request => request.Label == label);
                    BleImageFlowTrace.Write($"admitted gateway={GatewayId} label={label.MAC} image={imageId} request={requestId} " +
                                     $"inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests} " +
                                     $"sameLabelInFlight={sameLabelCount}");
                    return true;
                }

                requestId = 0;
                return false;
            }
        }

        /// <summary>
        /// Removes the request under the lock, then notifies the label outside it, so label
        /// handlers that call back into this gateway do not run while the lock is held. An unknown
        /// id returns false, for example when a response or a cancel already removed it.
        /// </summary>
        internal bool FailImageRequest(int requestId, EslCmdError error, string reason = null)
        {
            PendingImageRequest request;
            lock (_pendingRequestLock)
            {
                if (!_pendingImageRequests.TryGetValue(requestId, out request))
                {
                    BleImageFlowTrace.Write($"failure-ignored gateway={GatewayId} request={requestId} reason=request-not-found " +
                                     $"error={error} detail={reason ?? "none"}");
                    return false;
                }

                _pendingImageRequests.Remove(requestId);
                BleImageFlowTrace.Write($"failed-and-released gateway={GatewayId} label={request.Label.MAC} " +
                                 $"image={request.ImageId} request={requestId} ageMs={(DateTime.UtcNow - request.CreatedAt).TotalMilliseconds:F0} " +
                                 $"inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests} error={error} detail={reason ?? "none"}");
            }

            // Only a non-blank reason adds a controller log line; the trace and the label
            // notification happen either way.
            if (!string.IsNullOrWhiteSpace(reason))
            {
                EslNetworkController.LogMessage(this, request.Label,
                    $"MQTT image request failed (gateway={GatewayId}, request={requestId}, image={request.ImageId}): {reason}");
            }

            request.Label.RegisterGatewayFailure(GatewayId);
            request.Label.ImageUpdateEvent(this,
                EslStatus.IMAGE_UPDATE_FAILED,
                (byte)(request.ImageId & 0x7F),
                false,
                error);
            return true;
        }

        /// <summary>
        /// Fails only the first pending request found for the label in the dictionary's enumeration
        /// order, even if the label has several. If that request is removed between the two locks,
        /// the id lookup returns false.
        /// </summary>
        internal bool FailImageRequest(BLE_Label label, EslCmdError error, string reason = null)
        {
            PendingImageRequest request = null;
            lock (_pendingRequestLock)
            {
                foreach (var pending in _pendingImageRequests.Values)
                {
                    if (pending.Label != label)
                        continue;

                    request = pending;
                    break;
                }
            }

            return request != null && FailImageRequest(request.RequestId, error, reason);
        }

        /// <summary>
        /// Removes requests without notifying the label or counting a gateway failure. imageId 0
        /// selects every request of the label; any other value is compared with the low 7 bits of
        /// the stored image id.
        /// </summary>
        internal void CancelImageRequests(BLE_Label label, byte imageId = 0)
        {
            lock (_pendingRequestLock)
            {
                // Ids are copied to an array first because the dictionary cannot be changed while
                // it is being enumerated.
                var requestIds = _pendingImageRequests
                    .Where(pair => pair.Value.Label == label &&
                                   (imageId == 0 || (pair.Value.ImageId & 0x7F) == imageId))
                    .Select(pair => pair.Key)
                    .ToArray();

                foreach (var requestId in requestIds)
                    _pendingImageRequests.Remove(requestId);

                if (requestIds.Length > 0)
                {
                    BleImageFlowTrace.Write($"cancelled gateway={GatewayId} label={label.MAC} imageFilter={imageId} " +
                                     $"requests={string.Join(",", requestIds)} inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests}");
                }
            }
        }

        /// <summary>
        /// The ids are copied under the lock and failed one by one outside it, so any request that
        /// completes in between is just traced as not found.
        /// </summary>
        internal void FailAllImageRequests(EslCmdError error, string reason)
        {
            int[] requestIds;
            lock (_pendingRequestLock)
            {
                requestIds = _pendingImageRequests.Keys.ToArray();
            }

            foreach (var requestId in requestIds)
                FailImageRequest(requestId, error, reason);
        }

        /// <summary>
        /// Only action 2 with method "set_rsp", compared case-insensitively, is handled; every
        /// other response is ignored.
        /// </summary>
        internal void HandleResponseMessage(GatewayResponseMessage message)
        {
            if (message == null ||
                message.action != 2 ||
                !string.Equals(message.method, "set_rsp", StringComparison.OrdinalIgnoreCase))
                return;

            PendingImageRequest request;
            lock (_pendingRequestLock)
            {
                if (!_pendingImageRequests.TryGetValue(message.req_id, out request))
                {
                    BleImageFlowTrace.Write($"response-unmatched gateway={GatewayId} request={message.req_id} " +
                                     $"code={message.payload?.code?.ToString() ?? "missing"} " +
                                     $"error={message.payload?.error?.ToString() ?? "missing"}");
                    return;
                }
            }

            // When details are present they must contain this request's label, compared through
            // normalized MAC strings. An empty or unmatched details map keeps the request pending
            // and returns.
            G1JsonResponseDetail detail = null;
            if (message.payload?.details != null)
            {
                foreach (var entry in message.payload.details)
                {
                    var detailLabel = new MAC_Address(entry.Key);
                    if (string.Equals(detailLabel.ToString(), request.Label.MAC.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        detail = entry.Value;
                        break;
                    }
                }

                if (detail == null)
                {
                    BleImageFlowTrace.Write($"response-label-mismatch gateway={GatewayId} label={request.Label.MAC} " +
                                     $"image={request.ImageId} request={message.req_id} " +
                                     $"responseLabels={string.Join(",", message.payload.details.Keys)}");
                    EslNetworkController.LogMessage(this,
                        request.Label,
                        $"MQTT image response did not contain the requested label; keeping request pending " +
                        $"(gateway={GatewayId}, request={message.req_id}, image={request.ImageId}).");
                    return;
                }
            }

            // Values from the label's detail override the payload-level ones; a response with no
            // error value is treated as an interim acknowledgement and leaves the request in the
            // table.
            int? code = detail?.code ?? message.payload?.code;
            int? error = detail?.error ?? message.payload?.error;
            string detailMessage = detail?.message ?? message.payload?.message;
            if (!error.HasValue)
            {
                BleImageFlowTrace.Write($"acknowledged gateway={GatewayId} label={request.Label.MAC} image={request.ImageId} " +
                                 $"request={message.req_id} ageMs={(DateTime.UtcNow - request.CreatedAt).TotalMilliseconds:F0} " +
                                 $"code={code?.ToString() ?? "missing"} error=missing message={detailMessage ?? "none"}");
                EslNetworkController.LogMessage(this,
                    request.Label,
                    $"MQTT image request acknowledged; waiting for final result " +
                    $"(gateway={GatewayId}, request={message.req_id}, image={request.ImageId}, " +
                    $"code={code?.ToString() ?? "missing"}, error=missing, message={detailMessage ?? "none"}).");
                return;
            }

            bool success = error.Value == 0;
            // The first lock was released while the response was parsed, so the request is looked
            // up again and must be the same object; if a failure or cancel removed it in between,
            // this response does nothing.
            lock (_pendingRequestLock)
            {
                if (!_pendingImageRequests.TryGetValue(message.req_id, out var currentRequest) || currentRequest != request)
                    return;

                _pendingImageRequests.Remove(message.req_id);
                BleImageFlowTrace.Write($"terminal-response-released gateway={GatewayId} label={request.Label.MAC} " +
                                 $"image={request.ImageId} request={message.req_id} " +
                                 $"ageMs={(DateTime.UtcNow - request.CreatedAt).TotalMilliseconds:F0} " +
                                 $"inFlight={_pendingImageRequests.Count}/{MaxConcurrentImageRequests} " +
                                 $"code={code?.ToString() ?? "missing"} error={error.Value}");
            }

            // Once released, a request whose image is no longer the label's active image (or whose
            // label has none) is only traced, so an old response cannot complete or fail a newer
            // image.
            if (request.Label.ActiveImage?.Id != request.ImageId)
            {
                BleImageFlowTrace.Write($"terminal-response-stale gateway={GatewayId} label={request.Label.MAC} " +
                                 $"requestImage={request.ImageId} activeImage={request.Label.ActiveImage?.Id.ToString() ?? "none"} " +
                                 $"request={message.req_id} waitResponse={request.Label.WaitResponse}");
            }
            else if (success)
            {
                EslNetworkController.LogMessage(this,
                    request.Label,
                    $"MQTT image request succeeded " +
                    $"(gateway={GatewayId}, request={message.req_id}, image={request.ImageId}, " +
                    $"code={code?.ToString() ?? "missing"}, error={error.Value}, message={detailMessage ?? "none"}).");
                request.Label.RegisterGatewaySuccess(GatewayId);
                // Success counts toward this gateway's record on the label and reports completion
                // with the low 7 bits of the image id, the same arguments the advertisement path
                // uses.
                request.Label.ImageUpdateEvent(this,
                    EslStatus.IMAGE_UPDATE_COMPLETED,
                    (byte)(request.ImageId & 0x7F),
                    false,
                    EslCmdError.TIMEOUT_ERROR);
            }
            else
            {
                EslNetworkController.LogMessage(this,
                    request.Label,
                    $"MQTT image request failed " +
                    $"(gateway={GatewayId}, request={message.req_id}, image={request.ImageId}, " +
                    $"code={code?.ToString() ?? "missing"}, error={error.Value}, message={detailMessage ?? "Gateway rejected the request."}).");
                request.Label.RegisterGatewayFailure(GatewayId);
                // A non-zero gateway error is reported to the label as IMAGE_UPDATE_SYNC_ERROR,
                // whatever the gateway's own error number is.
                request.Label.ImageUpdateEvent(this,
                    EslStatus.IMAGE_UPDATE_FAILED,
                    (byte)(request.ImageId & 0x7F),
                    false,
                    EslCmdError.IMAGE_UPDATE_SYNC_ERROR);
            }
        }

        public void Start()
        {
            try
            {
                // EslConnect is always reported as connected; other variants ask the broker about
                // GatewayId. If that throws, SendReset reports disconnection before the error is
                // logged.
                bool connected = Variant != EslBaseStationVariant.EslConnect &&
                                 _broker?.IsGatewayConnected(GatewayId) == true;
                OnBaseStationConnectionEvent(connected || Variant == EslBaseStationVariant.EslConnect);
            }
            catch (Exception ex)
            {
                SendReset();
                LogException("Ble Start: " + ex.Message);
            }
        }

        public IPAddress IpAddress { get; set; }
        public IPAddress LocalIpAddress { get; set; }

        /// <summary>
        /// Firmware updates are not performed: the call is logged and null is returned.
        /// </summary>
        public string BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress)
        {
            EslNetworkController.LogMessage(this, $"BeginFirmwareUpdate({name}) NOT SUPPORTED");
            return null;
        }

        /// <summary>
        /// The ReactivateESLs overloads return -2 and the RfTestmode overloads return -1 without
        /// doing any work.
        /// </summary>
        public int ReactivateESLs(bool enable, int time)
        {
            return -2;
        }

        public int ReactivateESLs(bool enable, int time, MAC_Address RangeStart, MAC_Address RangeEnd, EslVariant Variant)
        {
            return -2;
        }

        public int RfTestmode(ushort time, byte channel, RfTestMode mode)
        {
            return -1;
        }

        public int RfTestmode(ushort time, byte channel, RfTestMode mode, byte on_time, byte off_time)
        {
            return -1;
        }

        public ushort? Channel { get; set; } = null;
        /// <summary>
        /// Asks the broker on each read instead of using _connectionState, so it can differ from
        /// the last connection event that was raised.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (Variant == EslBaseStationVariant.EslConnect)
                    return true;

                return _broker?.IsGatewayConnected(GatewayId) == true;
            }
        }
        public int Count => BleLabelListHelper.Count(this);

        /// <summary>
        /// Logs the call and then calls the EslLabel overload, whose body is empty.
        /// </summary>
        public void Purge()
        {
            EslNetworkController.LogMessage(this, "Purge()");
            this.Purge((EslLabel)null);
        }

        internal void Purge(EslLabel esl)
        {
        }

        public event EventHandler<EslEventArgs> EslImageUpdateRequestEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// The only event in this class whose handlers are stored and invoked.
        /// </summary>
        public event EslNetworkController.BaseStationConnectionDelegate BaseStationConnectionEvent;

        /// <summary>
        /// Interlocked.Exchange makes repeated or concurrent reports of the same state no-ops. For
        /// example, Start reporting true raises the event, a later SetGatewayConnected(true) does
        /// nothing, and Stop then raises false and disassociates all labels from this gateway. A
        /// connect also clears LastException.
        /// </summary>
        internal void OnBaseStationConnectionEvent(bool connected)
        {
            int requested = connected ? 1 : 0;
            int previous = Interlocked.Exchange(ref _connectionState, requested);

            if (previous == requested)
                return;

            if (connected)
            {
                LastException = null;
            }
            else
            {
                BleLabelListHelper.DisassociateAll(this);
            }

            var e = new EbsEventArgs() { ebs = this, Connected = connected };
            BaseStationConnectionEvent?.Invoke(e);
        }

        /// <summary>
        /// Entry point for connection changes that come from outside this class; it takes the same
        /// transition-only path.
        /// </summary>
        internal void SetGatewayConnected(bool connected)
        {
            OnBaseStationConnectionEvent(connected);
        }

        public event EslNetworkController.BaseStationCommandDelegate BaseStationCommandEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EslNetworkController.BaseStationResetDelegate BaseStationResetEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EslNetworkController.BaseStationTimeoutDelegate BaseStationTimeoutEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Repeating the previous text downgrades it to a message. For example "X","X" logs one
        /// exception and one message, while "X","Y","X" logs three exceptions.
        /// </summary>
        private void LogException(string Exception, BLE_Label esl = null)
        {
            if ((LastException == null) || (!LastException.Equals(Exception)))
            {
                EslNetworkController.LogException(this, esl, Exception);
                LastException = Exception;
            }
            else
            {
                EslNetworkController.LogMessage(this, esl, Exception);
            }
        }

        public event EventHandler<EslEventArgs> EslAssociateEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslPollEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslReactivateEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslInputEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslCommandEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslRfTestEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslFirmwareUpdateEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslErrorEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler<EslEventArgs> EslImageUpdateEvent
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Returns the field itself, so every caller shares the same array.
        /// </summary>
        public string[] GetStats()
        {
            return s;
        }

        public MAC_Address MAC { get; set; }

        public void SetMac(MAC_Address mac)
        {
        }

        public string Name { get; set; }
        public ushort? PanId { get; set; } = null;
        public ushort? LanId { get; set; } = null;

        /// <summary>
        /// Both Scan overloads return an empty array and false.
        /// </summary>
        public bool Scan(out byte[] data)
        {
            data = new byte[0];
            return false;
        }
        public bool Scan(int start, int end, out byte[] data)
        {
            data = new byte[0];
            return false;
        }

        /// <summary>
        /// Reset and Stop only report disconnection; through OnBaseStationConnectionEvent that
        /// disassociates labels and raises the event once.
        /// </summary>
        public void SendReset()
        {
            OnBaseStationConnectionEvent(false);
        }

        public void Stop()
        {
            OnBaseStationConnectionEvent(false);
        }

        public bool? DynamicPollIntervals { get; set; } = null;

        public bool? RadioTuning_SERange { get; set; } = null;

        public string Version { get; private set; }

        public bool HasFirmwareLoaded
        {
            get
            {
                return false;
            }
        }

        public string FirmwareLoaded { get; private set; }

        public override string ToString()
        {
            return MAC.ToString();
        }

        public string VariantAsText
        {
            get
            {
                return Variant.ToString();
            }
        }

        bool EslBaseStation.StopThreads { get; set; }

        /// <summary>
        /// Stop runs only while the broker still lists the gateway as connected.
        /// </summary>
        public virtual void Dispose()
        {
            if (Connected) Stop();
        }

        /// <summary>
        /// Orders stations by the text of their MAC using string.CompareTo, which is
        /// culture-sensitive; bs must be an EslBaseStation.
        /// </summary>
        public int CompareTo(object bs)
        {
            return MAC.ToString().CompareTo(((EslBaseStation)bs).MAC.ToString());
        }
    }
}
