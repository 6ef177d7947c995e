/*
 * Models one electronic shelf label reached through BLE gateways. It records which gateways have
 * seen the label, ranks them, and pushes images to the label as JSON requests published over MQTT
 * through a chosen gateway's broker. Gateway sightings enter through UpdateGateway and are read
 * back under the reader/writer lock by the ranking, last-seen, RSSI and poll-time members; a
 * failure puts a gateway into a growing cooldown until a success clears it. An update runs
 * AddImage to render and hold an image, then StartImageUpdate picks a gateway with capacity and
 * calls RequestImageUpdate for each image, which rotates, encodes and publishes without waiting.
 * Gateway reports come back through StatusUpdateEvent or ImageUpdateEvent and are dispatched to
 * the queued, verifying, completed and failed handlers, which set image flags and raise
 * BleLabelListHelper events. The manual-resend marker and the last completed image record sit
 * under a separate monitor lock, which image events and starts also hold.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Mivanix.EslControl
{
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// One instance per label MAC. Most label-level values are stored in Settings and Statuses, and
    /// the properties reach them through rwLock. Image flow state is kept in WaitResponse,
    /// ActiveImage and the Images list.
    /// </summary>
    public class BLE_Label : EslLabel, IDisposable
    {
        /// <summary>
        /// A gateway whose last sighting is more than 60 s old drops out of GetRankedGateways. The
        /// Rssi getter uses the same cutoff to prefer fresh readings.
        /// </summary>
        private static readonly TimeSpan StaleGatewayCutoff = TimeSpan.FromSeconds(60);
        /// <summary>
        /// The window after an MQTT completion during which IsAwaitingSuccessfulImageAdvertisement
        /// may report that the label has not yet advertised the new image.
        /// </summary>
        private static readonly TimeSpan CompletedAdvertisementGrace = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Static, so one resolver pair serves every label. SetEslKeyResolver sets it;
        /// TryGetSecurityKey reads the key through it.
        /// </summary>
        private static Func<MAC_Address, string> EslKeyResolver;
        /// <summary>
        /// Consulted only by HasKnownSecurityKey, which feeds Statuses.Encrypted through
        /// RefreshKeyStatus. A missing key for sending is decided by EslKeyResolver instead.
        /// </summary>
        private static Func<MAC_Address, bool> EslKeyAvailabilityResolver;
        /// <summary>
        /// Keyed by the gateway id taken from BleBaseStation.GatewayId. Every read and write shown
        /// here happens inside rwLock.
        /// </summary>
        private readonly Dictionary<string, BLEGatewayInfo> _Gateways = new Dictionary<string, BLEGatewayInfo>();
        /// <summary>
        /// The copy is made under the reader lock. FailPendingGatewayRequest,
        /// CancelPendingGatewayRequests, LastSeen and LastRssi all iterate or look up this copy,
        /// not the live map.
        /// </summary>
        public IReadOnlyDictionary<string, BLEGatewayInfo> Gateways
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    // This returns a copy, so callers can enumerate it without holding the lock.
                    // The BLEGatewayInfo objects inside are shared with the label.
                    return new Dictionary<string, BLEGatewayInfo>(_Gateways);
                }
            }
        }
        /// <summary>
        /// Images held in this runtime for the label, one per page (see AddImage). Status handlers
        /// match entries against reported ids on the low 7 bits.
        /// </summary>
        internal List<EslImage> Images;
        /// <summary>
        /// CmdStart is stamped when an image request is admitted by a gateway.
        /// TraceQueuedImageState measures the command age from it.
        /// </summary>
        [NonSerialized]
        private DateTime _CmdStart;
        /// <summary>
        /// Bit flags for outstanding work. RequestImageUpdate ORs in UpdateRequest,
        /// ApplyImageUpdateEvent clears that bit, and the complete and verifying handlers reset the
        /// whole value to None. IsBusy and IsFirmwareBusy test other bits of it.
        /// </summary>
        private EslCmdFlag _WaitResponse;
        /// <summary>
        /// The counter is copied into each payload, then incremented. It starts at 0 for a new
        /// label and is kept per instance.
        /// </summary>
        private int Opcode;
        private MAC_Address _MAC;
        /// <summary>
        /// A monitor lock guarding the manual-resend marker and the last successful image pair.
        /// ImageUpdateEvent and the public StartImageUpdate hold it for their full run, so event
        /// handling and starts for one label do not interleave.
        /// </summary>
        private readonly object _imageUpdateResultLock = new object();
        /// <summary>
        /// Null when no manual resend is pending. Otherwise it holds the one image id awaiting
        /// resend.
        /// </summary>
        private int? _manualResendImageId;
        /// <summary>
        /// Set only when a matched image completes through an MQTT gateway. It is cleared when that
        /// image later fails.
        /// </summary>
        private int? _lastSuccessfulImageId;
        /// <summary>
        /// MinValue means no completion is recorded. IsAwaitingSuccessfulImageAdvertisement then
        /// sees a huge age and returns false.
        /// </summary>
        private DateTime _lastSuccessfulImageAt = DateTime.MinValue;
        private bool _IsFirmwareDirty;
        internal EslSettings Settings;
        internal EslStatusses Statuses;
        private ReaderWriterLock rwLock = new ReaderWriterLock();
        /// <summary>
        /// The image whose request a gateway admitted. It stays set until ImageCompleteEvent clears
        /// it. While set, untrusted status reports are processed, and IsBusy checks skip resetting
        /// it.
        /// </summary>
        internal EslImage ActiveImage;

        /// <summary>
        /// A null variant becomes EslVariant.UNKNOWN. A new label starts ASSOCIATED with no
        /// gateways and no images, so LastPoll falls back to Statuses.LastPoll until a gateway is
        /// recorded.
        /// </summary>
        public BLE_Label(MAC_Address mac, EslVariant variant)
        {
            _MAC = mac;
            Settings = new EslSettings();
            Statuses = new EslStatusses { Variant = variant ?? EslVariant.UNKNOWN, Status = EslStatus.ASSOCIATED };
            Images = new List<EslImage>();
        }

        /// <summary>
        /// The station is stored in Statuses only. The BaseStation property reads the last-seen
        /// connected gateway instead, so it returns null until a gateway is recorded.
        /// </summary>
        public BLE_Label(EslBaseStation ebs, MAC_Address mac, EslVariant variant) : this(mac, variant)
        {
            Statuses.BaseStation = ebs;
        }
        /// <summary>
        /// Records a sighting of the label through a BLE gateway. Returns true only when the
        /// gateway id was not known before. A null station or blank id changes nothing and returns
        /// false.
        /// </summary>
        internal bool UpdateGateway(BleBaseStation ebs, int? rssi, DateTime? lastSeen = null)
        {
            var id = ebs?.GatewayId;
            if (string.IsNullOrWhiteSpace(id))
                return false;

            var added = false;
            using (var _ = rwLock.EnterWriterLock())
            {
                // A gateway is added on first sight. Later sightings only refresh it, and a null
                // RSSI keeps the previous value.
                if (!_Gateways.TryGetValue(id, out var info))
                {
                    info = new BLEGatewayInfo { ID = id, Ebs = ebs };
                    _Gateways[id] = info;
                    added = true;
                }
                if (rssi.HasValue) info.RSSI = rssi;
                // A missing timestamp means "seen now", in UTC, which is the same clock the
                // ranking and staleness checks use.
                info.LastSeen = lastSeen ?? DateTime.UtcNow;
                // Poll state follows the newest sighting across all gateways, not just this one.
                UpdatePollState(_Gateways.Values.Max(g => g.LastSeen));
            }

            return added;
        }
        /// <summary>
        /// With no station given, this is the newest sighting over all gateways. For a known BLE
        /// gateway it is that gateway's own sighting. For an unknown or non-BLE station it falls
        /// back to the newest overall.
        /// </summary>
        internal DateTime LastSeen(EslBaseStation? ebs = null)
        {
            if (ebs == null) return LastPoll;
            if (ebs is BleBaseStation b && Gateways.TryGetValue(b.GatewayId, out var gw))
                return gw.LastSeen;
            return LastPoll;
        }
        /// <summary>
        /// Without a station, this returns the RSSI of the most recently seen connected gateway.
        /// For a known BLE gateway it returns that gateway's RSSI. For an unknown or non-BLE
        /// station it returns null, with no fallback unlike LastSeen.
        /// </summary>
        internal int? LastRssi(MAC_Address mac, EslBaseStation? ebs = null)
        {
            if (ebs == null) return LastSeenGateway?.RSSI;
            if (ebs is BleBaseStation b && Gateways.TryGetValue(b.GatewayId, out var gw))
                return gw.RSSI;
            return null;
        }
        /// <summary>
        /// A blank or unknown id changes nothing. After a removal the stored base station is
        /// recomputed from the remaining connected gateways, so it becomes null when none remain.
        /// </summary>
        public void RemoveGateway(string gatewayId)
        {
            if (string.IsNullOrWhiteSpace(gatewayId)) return;

            using (var _ = rwLock.EnterWriterLock())
            {
                if (!_Gateways.TryGetValue(gatewayId, out var _))
                    return;

                _Gateways.Remove(gatewayId);
                Statuses.BaseStation = LastSeenGateway?.Ebs;
            }
        }
        /// <summary>
        /// Lower is better. RSSI -60 seen 10 s ago scores 60 + 10 = 70, and RSSI -80 seen 2 s ago
        /// scores 82, so the first ranks higher. Each recorded failure adds 1000, which outweighs
        /// signal plus age as long as those stay under 1000.
        /// </summary>
        private static double ComputeGatewayScore(BLEGatewayInfo gateway, DateTime now)
        {
            double score = 0;
            // A missing RSSI adds 0, which scores the same as the strongest possible signal.
            score += -(gateway.RSSI ?? 0);
            // The age is truncated to whole seconds. A LastSeen in the future gives a negative
            // age, which the clamp turns into 0.
            var age = (int)(now - gateway.LastSeen).TotalSeconds;
            // Age adds at most 300 points, so anything older than 5 minutes scores the same on
            // age. In practice the 60 s stale filter removes those first.
            score += Math.Clamp(age, 0, 300);
            score += gateway.Failures * 1000;
            return score;
        }
        /// <summary>
        /// Builds a new list of the gateways usable right now. A gateway must have been seen within
        /// 60 s, be out of cooldown, be connected and have a broker. The list is sorted by score,
        /// with the id breaking ties so the order is stable. It is empty when none qualify.
        /// </summary>
        public List<BLEGatewayInfo> GetRankedGateways(DateTime? nowValue = null)
        {
            var now = nowValue ?? DateTime.UtcNow;
            using (var _ = rwLock.EnterReaderLock())
            {
                return _Gateways.Values
                                .Where(g => now - g.LastSeen <= StaleGatewayCutoff)
                                .Where(g => now >= g.NextAllowedAt)
                                .Where(g => g.Ebs?.Connected == true)
                                .Where(g => g.Ebs?.BaseStationBroker != null)
                                .OrderBy(g => ComputeGatewayScore(g, now))
                                .ThenBy(g => g.ID)
                                .ToList();
            }
        }
        /// <summary>
        /// Unlike the ranking, this applies no staleness or cooldown filter; only connection
        /// matters. The newest sighting wins, with ties going to the lower id. Returns null when no
        /// gateway is connected.
        /// </summary>
        public BLEGatewayInfo? GetLastSeenGateway()
        {
            using (var _ = rwLock.EnterReaderLock())
            {
                return _Gateways.Values
                                .Where(b => b.Ebs?.Connected == true)
                                .OrderByDescending(g => g.LastSeen)
                                .ThenBy(g => g.ID)
                                .FirstOrDefault();
            }
        }
        /// <summary>
        /// Chooses by id prefix alone, ignoring connection and age. If several ids share the
        /// prefix, the pick follows dictionary enumeration order.
        /// </summary>
        public BLEGatewayInfo? GetEslConnectGateway()
        {
            using (var _ = rwLock.EnterReaderLock())
            {
                return _Gateways.Values
            .Where(g => g.ID.StartsWith("EslConnect"))
            .FirstOrDefault();
            }
        }
        /// <summary>
        /// Ranks again against the current UTC time on every read, so consecutive reads can return
        /// different gateways.
        /// </summary>
        public BLEGatewayInfo? BestGateway
        {
            get => GetRankedGateways().FirstOrDefault();
        }
        /// <summary>
        /// Recomputed on every read. Members that read it more than once, such as lqi, copy it into
        /// a local first.
        /// </summary>
        public BLEGatewayInfo? LastSeenGateway
        {
            get => GetLastSeenGateway();
        }
        /// <summary>
        /// Blank or unknown ids are ignored. The cooldown is counted from the current UTC time, so
        /// a failure reported late still blocks the gateway for the full period.
        /// </summary>
        public void RegisterGatewayFailure(string gatewayId)
        {
            if (string.IsNullOrWhiteSpace(gatewayId)) return;

            using (var _ = rwLock.EnterWriterLock())
            {
                if (!_Gateways.TryGetValue(gatewayId, out var gateway))
                    return;

                gateway.Failures++;
                // Each failure raises the back-off by 10 s, up to 300 s. The 3rd failure gives 30
                // s, and the 30th or any later one gives 300 s.
                var cooldownSeconds = Math.Min(300, gateway.Failures * 10);
                gateway.NextAllowedAt = DateTime.UtcNow.AddSeconds(cooldownSeconds);
            }
        }
        /// <summary>
        /// Blank or unknown ids are ignored, matching RegisterGatewayFailure.
        /// </summary>
        public void RegisterGatewaySuccess(string gatewayId)
        {
            if (string.IsNullOrWhiteSpace(gatewayId)) return;

            using (var _ = rwLock.EnterWriterLock())
            {
                if (!_Gateways.TryGetValue(gatewayId, out var gateway))
                    return;

                // A success clears both the failure count and the cooldown, so the gateway ranks
                // again on signal and age alone.
                gateway.Failures = 0;
                gateway.NextAllowedAt = DateTime.MinValue;
            }
        }
        /// <summary>
        /// Walks a snapshot of the gateways and asks each station to fail this label's pending
        /// image request. Returns false when no station accepted it, including when there are no
        /// gateways.
        /// </summary>
        internal bool FailPendingGatewayRequest(EslCmdError error, string reason = null)
        {
            foreach (var gateway in Gateways.Values)
            {
                // This stops at the first gateway that accepts the failure.
                if (gateway.Ebs?.FailImageRequest(this, error, reason) == true)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Unlike the failure path, every gateway is told to cancel, not only the first one holding
        /// a request. The full byte id is passed on, not its 7-bit form.
        /// </summary>
        private void CancelPendingGatewayRequests(byte imageId)
        {
            foreach (var gateway in Gateways.Values)
                gateway.Ebs?.CancelImageRequests(this, imageId);
        }
        /// <summary>
        /// Diagnostic only, and it returns at once when tracing is off. The gateway list is copied
        /// under the reader lock and described outside it. The write is throttled under a key built
        /// from the label and desired image, with a 10 s interval.
        /// </summary>
        public void TraceQueuedImageState(int desiredImageId, UpdateFlags persistedStatus, int? reportedImageId)
        {
            if (!BleImageFlowTrace.Enabled)
                return;

            BLEGatewayInfo[] gatewaySnapshot;
            using (var _ = rwLock.EnterReaderLock())
            {
                gatewaySnapshot = _Gateways.Values.ToArray();
            }

            var gatewayState = string.Join(";", gatewaySnapshot
                .Where(gateway => gateway.Ebs != null)
                .Select(gateway => gateway.Ebs.DescribeImageRequests(this)));

            var age = DateTime.UtcNow - CmdStart;
            BleImageFlowTrace.WriteThrottled(
                $"queued-state:{MAC}:{desiredImageId}",
                TimeSpan.FromSeconds(10),
                $"queued-state label={MAC} desiredImage={desiredImageId} " +
                $"reportedImage={reportedImageId?.ToString() ?? "unknown"} " +
                $"persistedStatus={persistedStatus} labelStatus={Status} " +
                $"waitResponse={WaitResponse} isBusy={IsBusy} " +
                $"activeImage={ActiveImage?.Id.ToString() ?? "none"} " +
                $"cmdAgeMs={(WaitResponse == EslCmdFlag.None ? "n/a" : age.TotalMilliseconds.ToString("F0"))} " +
                $"runtimeImages=[{string.Join(",", Images.Select(image => $"{image.Id}:{image.Status}"))}] " +
                $"gatewayState=[{(string.IsNullOrEmpty(gatewayState) ? "none" : gatewayState)}]");
        }
        /// <summary>
        /// Returns true when a resend was recorded. A request for a different id replaces the
        /// pending one rather than being refused.
        /// </summary>
        public bool TryRequestManualImageResend(int imageId)
        {
            lock (_imageUpdateResultLock)
            {
                // Requesting the same image twice in a row returns false, so only one manual
                // resend can be pending per image id.
                if (_manualResendImageId == imageId)
                    return false;

                _manualResendImageId = imageId;
                return true;
            }
        }
        /// <summary>
        /// True only when the pending resend marker holds exactly this id.
        /// </summary>
        public bool HasPendingManualImageResend(int imageId)
        {
            lock (_imageUpdateResultLock)
            {
                return _manualResendImageId == imageId;
            }
        }
        /// <summary>
        /// ImageUpdateEvent calls this when a completion arrives, so a finished update drops any
        /// pending resend.
        /// </summary>
        public void ClearManualImageResend()
        {
            lock (_imageUpdateResultLock)
            {
                _manualResendImageId = null;
            }
        }
        /// <summary>
        /// A trace-only record, written unthrottled, that a send was skipped because the label
        /// already reports the desired image.
        /// </summary>
        public void TraceImageAlreadyCurrent(int imageId, int reportedImageId)
        {
            if (!BleImageFlowTrace.Enabled)
                return;

            BleImageFlowTrace.Write(
                $"already-current label={MAC} desiredImage={imageId} " +
                $"reportedImage={reportedImageId} action=skip-send");
        }
        /// <summary>
        /// A trace-only record that an image found stuck as queued was returned to pending.
        /// </summary>
        public void TraceOrphanedQueueRecovered(int imageId, UpdateFlags previousStatus, int? reportedImageId)
        {
            if (!BleImageFlowTrace.Enabled)
                return;

            BleImageFlowTrace.Write(
                $"orphaned-queue-recovered label={MAC} image={imageId} " +
                $"reportedImage={reportedImageId?.ToString() ?? "unknown"} " +
                $"previousStatus={previousStatus} action=return-to-pending");
        }
        /// <summary>
        /// ageMs is set on every call, even when the result is false. Example: with desired image
        /// 5, a reported 133 gives 133 &amp; 0x7F = 5. It counts as the same image, so the result
        /// is false.
        /// </summary>
        public bool IsAwaitingSuccessfulImageAdvertisement(
            int desiredImageId,
            int? reportedImageId,
            out double ageMs)
        {
            lock (_imageUpdateResultLock)
            {
                ageMs = (DateTime.UtcNow - _lastSuccessfulImageAt).TotalMilliseconds;
                // An image counts as "awaiting advertisement" when all of these hold. The image
                // was the last one completed over MQTT and completed less than 30 s ago. The label
                // still advertises a different image id, compared on the low 7 bits only. The same
                // image is not already in flight. A negative age, caused by the clock moving back,
                // never qualifies.
                return _lastSuccessfulImageId == desiredImageId &&
                       reportedImageId.HasValue &&
                       (reportedImageId.Value & 0x7F) != (desiredImageId & 0x7F) &&
                       ageMs >= 0 &&
                       ageMs < CompletedAdvertisementGrace.TotalMilliseconds &&
                       !(IsBusy && ActiveImage?.Id == desiredImageId);
            }
        }
        /// <summary>
        /// Trace-only, throttled to one entry per label and image every 5 s. It logs the age
        /// against the grace window.
        /// </summary>
        public void TraceSuccessfulImageAwaitingAdvertisement(
            int imageId,
            int reportedImageId,
            double ageMs)
        {
            if (!BleImageFlowTrace.Enabled)
                return;

            BleImageFlowTrace.WriteThrottled(
                $"awaiting-advertisement:{MAC}:{imageId}",
                TimeSpan.FromSeconds(5),
                $"completion-awaiting-advertisement label={MAC} image={imageId} " +
                $"reportedImage={reportedImageId} ageMs={ageMs:F0} " +
                $"action=suppress-duplicate-send graceMs={CompletedAdvertisementGrace.TotalMilliseconds:F0}");
        }

        /// <summary>
        /// Affects every label at once. Passing null for either resolver removes it, and that
        /// lookup then reports no key.
        /// </summary>
        public static void SetEslKeyResolver(
            Func<MAC_Address, string> resolver,
            Func<MAC_Address, bool> availabilityResolver = null)
        {
            EslKeyResolver = resolver;
            EslKeyAvailabilityResolver = availabilityResolver;
        }

        /// <summary>
        /// True only when the key resolver returns a non-blank key.
        /// </summary>
        private static bool HasSecurityKey(MAC_Address mac)
        {
            return TryGetSecurityKey(mac, out _);
        }

        /// <summary>
        /// Looks only at the availability resolver. A label can therefore count as having a known
        /// key while TryGetSecurityKey still finds none, or the other way round.
        /// </summary>
        private static bool HasKnownSecurityKey(MAC_Address mac)
        {
            if (mac == null) return false;

            try
            {
                // A resolver that is missing, returns false, or throws all count as no key.
                if (EslKeyAvailabilityResolver?.Invoke(mac) == true) return true;
            }
            catch { /* ignore external key store errors */ }

            return false;
        }

        /// <summary>
        /// Encrypted has an empty setter, so this is the only shown way to update the flag. It must
        /// be called again after the resolvers change.
        /// </summary>
        public void RefreshKeyStatus()
        {
            Statuses.Encrypted = HasKnownSecurityKey(MAC);
        }

        /// <summary>
        /// Battery.GetBatteryStatus maps the percentage to a level, and the result is stored under
        /// the writer lock.
        /// </summary>
        internal void SetBatteryStatusFromPercent(int batteryPercent)
        {
            using (var _ = rwLock.EnterWriterLock())
            {
                Statuses.BatteryStatus = Battery.GetBatteryStatus(batteryPercent);
            }
        }

        /// <summary>
        /// Takes no lock of its own. The base station comes from the most recently seen connected
        /// gateway, while the poll time is whatever the caller passes.
        /// </summary>
        private void UpdatePollState(DateTime lastPoll)
        {
            Statuses.BaseStation = LastSeenGateway?.Ebs;
            Statuses.LastPoll = lastPoll;
        }

        /// <summary>
        /// The out value is null whenever the result is false. With no resolver set, the lookup
        /// yields null and is treated as no key.
        /// </summary>
        private static bool TryGetSecurityKey(MAC_Address mac, out string securityKey)
        {
            securityKey = null;
            if (mac == null) return false;

            try
            {
                // A blank key counts as no key, and exceptions from the key store are swallowed.
                var resolvedKey = EslKeyResolver?.Invoke(mac);
                if (!string.IsNullOrWhiteSpace(resolvedKey))
                {
                    securityKey = resolvedKey;
                    return true;
                }
            }
            catch { /* ignore external key store errors */ }

            return false;
        }

        //
        // Public stuff for server
        //
        public void RequestStatus()
        {
        }

        void EslLabel.RequestAddressChange(MAC_Address Address)
        {
        }

        /// <summary>
        /// This explicit EslLabel member, like the sound, NFC, LED and input-response members after
        /// it, returns 0 without contacting the label.
        /// </summary>
        byte EslLabel.Sound(ushort Duration, SoundVolume Volume, List<ushort> Tones)
        {
            return 0;
        }

        byte EslLabel.MidiSound(ushort Duration, SoundVolume Volume, List<EslMidiSoundOptionType> Tones)
        {
            return 0;
        }

        byte EslLabel.NfcWriteCommand(int block_offset, byte[] Data)
        {
            return 0;
        }

        byte EslLabel.LedCommand(byte SettingsSetLED, EslLedMode Mode, EslLedColor Color, ushort Duration, byte Duty_Cycle, ushort Reps, byte Brightness)
        {
            return 0;
        }

        byte EslLabel.InputResponse(byte Event, byte AckNak, uint SeqNumber, uint Control, byte? action, EslLedColor? SuccessColor, EslLedColor? FailColor)
        {
            return 0;
        }

        byte EslLabel.InputResponse(InputResponseType inputResponseType)
        {
            return 0;
        }

        public void RequestSettings()
        {
        }

        public void RequestReset(EslResetType Type)
        {
        }

        /// <summary>
        /// Only writes a log entry; settings are not sent to the label from here.
        /// </summary>
        public void ApplySettings()
        {
            EslNetworkController.LogMessage(this, "ApplySettings()");
        }
        /// <summary>
        /// Sends one image through the given gateway. The checks run in order: something to send
        /// and not busy, a gateway, a key, then a connected gateway. Only the disconnected case
        /// raises a failure event. It returns true once the request is admitted and the publish has
        /// started.
        /// </summary>
        internal bool RequestImageUpdate(BLEGatewayInfo gateway, EslImage img)
        {
            EslNetworkController.LogMessage(this, "RequestImageUpdate()");

            // The dirty check is label-wide. Any released image still pending or queued lets the
            // call go on for img, whatever img's own flags are.
            if (!IsDirty || IsBusy) return false;
            if (gateway == null) return false;
            // Without a security key the request is refused before any rendering, and no failure
            // event is raised.
            if (!TryGetSecurityKey(MAC, out var enc)) return false;
            if (gateway.Ebs?.Connected != true || gateway.Ebs?.BaseStationBroker == null)
            {
                EslNetworkController.LogMessage(
                    gateway.Ebs,
                    this,
                    $"MQTT image request was not started (gateway={gateway.ID}, image={img.Id}): gateway is disconnected.");
                // The failure is reported with the 7-bit image id, matching how the status
                // handlers compare ids.
                ImageFailedEvent(gateway.Ebs, (byte)(img.Id & 0x7F), EslCmdError.IMAGE_UPDATE_SYNC_ERROR);
                return false;
            }

            // Renders only when the image declares a bitmap that has not yet been produced.
            // AddImage normally renders it earlier.
            if (img.HasBitmap && img.Bitmap == null)
                img.RenderImage();

            var bitmap = img.Bitmap;
            SKBitmap rotatedBmp = null;

            // The rotation comes from the label variant, so the same image can be laid out
            // differently on different label types.
            var rotation = Variant.ScreenRotation;
            bool isRotated90 = rotation == ScreenRotation.Rotate90 ||
                               rotation == ScreenRotation.Rotate270;

            // For 90 and 270 degree rotations, width and height swap so the rotated image fills
            // the target bitmap. A 250x122 source becomes 122x250.
            int targetWidth = isRotated90 ? bitmap.Height : bitmap.Width;
            int targetHeight = isRotated90 ? bitmap.Width : bitmap.Height;

            // Only EPD_214 displays in black/white or black/white/red get the rounding. Adding 7
            // and clearing the low three bits rounds up: 250 + 7 = 257, and 257 & ~7 = 256.
            if (Variant.DisplayType == DisplayVariant.EPD_214 &&
    (Variant.ColorInfo == ColorVariant.BW || Variant.ColorInfo == ColorVariant.BWR))
            {
                // Hardware display height must be a multiple of 8
                targetHeight = (targetHeight + 7) & ~7;
            }

            // Hardware display height must be a multiple of 8, so the target height is rounded up
            // to the next multiple. For example, a height of 122 becomes 128 and 128 stays 128.
            // The extra rows stay blank in the new bitmap.
            var newImageInfo = new SKImageInfo
            {
                Width = targetWidth,
                Height = targetHeight,
                ColorType = bitmap.ColorType,
                AlphaType = bitmap.AlphaType
            };

            // The new bitmap copies the source color and alpha types, so the encoder sees the same
            // pixel format whatever the rotation.
            var rotatedBitmap = new SKBitmap(newImageInfo);

            using (var canvas = new SKCanvas(rotatedBitmap))
            {
                // The canvas is shifted before it is rotated so the rotated image lands inside the
                // target. For Rotate90 the origin moves to x = targetWidth, and a clockwise
                // quarter turn then sweeps the source back into 0..targetWidth. No rotation leaves
                // both offsets at 0.
                float dx = 0, dy = 0;
                switch (rotation)
                {
                    case ScreenRotation.Rotate90: dx = rotatedBitmap.Width; break;
                    case ScreenRotation.Rotate180: dx = rotatedBitmap.Width; dy = rotatedBitmap.Height; break;
                    case ScreenRotation.Rotate270: dy = rotatedBitmap.Height; break;
                }
                canvas.Translate(dx, dy);
                // The enum value is used directly as the angle in degrees.
                canvas.RotateDegrees((int)rotation);
                canvas.DrawBitmap(bitmap, 0, 0);
            }

            rotatedBmp = rotatedBitmap;
            // The encoding depends on the variant's color info, so the same bitmap can produce
            // different data for BW and BWR labels.
            string base64Image =
                Base64ImageEncoding.SaveBase64(Variant.ColorInfo, rotatedBmp ?? bitmap);

            // The rotated bitmap is disposed once encoded. The source bitmap belongs to the image
            // and is left intact.
            rotatedBmp?.Dispose();

            // Action, Version, Method, Compress and Screen are fixed values for every request. Key
            // carries the resolved security key, and Details is keyed by the lower-case MAC string
            // with an empty dictionary. ReqId is filled in only after admission.
            var jsonObj = new G1PublishJson
            {
                Action = 2,
                Version = 1,
                Method = "set_req",
                Payload = new G1PublishJsonPayload
                {
                    Key = enc,
                    Opcode = Opcode,
                    Single = true,
                    ImgId = img.Id,
                    Images = new List<G1PublishJsonImage>
                    {
                        new G1PublishJsonImage
                        {
                            Compress = "NONE",
                            Screen = new(){ "A" },
                            Data = base64Image
                        }
                    },
                    Details = new Dictionary<string, Dictionary<string, object>>
                    {
                        { MAC.ToString().ToLower(), new Dictionary<string, object>() }
                    }
                }
            };

            // The opcode is incremented for every built request, including one whose admission is
            // denied below.
            Opcode++;
            // Admission is checked after the payload is built. If the gateway refuses, the image
            // goes back to Pending and no label state is changed. ActiveImage, WaitResponse and
            // CmdStart are only set once a request id exists.
            if (!gateway.Ebs.TryRegisterImageRequest(this, img.Id, out var requestId))
            {
                img.Status = UpdateFlags.Pending;
                BleImageFlowTrace.Write(
                    $"request-remains-pending label={MAC} image={img.Id} gateway={gateway.ID} " +
                    $"reason=admission-denied waitResponse={WaitResponse} activeImage={ActiveImage?.Id.ToString() ?? "none"}");
                return false;
            }
            jsonObj.ReqId = requestId;
            ActiveImage = img;
            // OR keeps any other outstanding flags set. ApplyImageUpdateEvent later clears only
            // this bit.
            WaitResponse |= EslCmdFlag.UpdateRequest;
            CmdStart = DateTime.UtcNow;

            BleImageFlowTrace.Write(
                $"publishing label={MAC} image={img.Id} gateway={gateway.ID} request={requestId} " +
                $"waitResponse={WaitResponse}");
            // The publish is not awaited, so the caller returns at once. A publish failure is
            // reported back through the gateway's FailImageRequest using the request id, not
            // through this return value.
            _ = PublishImageUpdateAsync(gateway, jsonObj);
            return true;
        }
        /// <summary>
        /// Runs in the background, started without being awaited. The queued event and its status
        /// change happen here, after RequestImageUpdate has returned true.
        /// </summary>
        private async Task PublishImageUpdateAsync(BLEGatewayInfo gateway, G1PublishJson request)
        {
            try
            {
                // The queued event is raised before the publish is awaited. An exception from it
                // is only logged, so the publish still takes place.
                ImageQueuedEvent(gateway.Ebs, (byte)(request.Payload.ImgId & 0x7F));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Unable to report MQTT image-started state: " + ex.Message);
            }

            try
            {
                // The gateway id picks the MQTT target. A completed publish only means the message
                // was sent; the label's progress arrives later as status events.
                await gateway.Ebs.BaseStationBroker.PublishJsonImageAsync(gateway.ID, request);
                BleImageFlowTrace.Write(
                    $"publish-completed label={MAC} image={request.Payload.ImgId} gateway={gateway.ID} " +
                    $"request={request.ReqId} note=mqtt-publish-only");
            }
            catch (Exception ex)
            {
                BleImageFlowTrace.Write(
                    $"publish-failed label={MAC} image={request.Payload.ImgId} gateway={gateway.ID} " +
                    $"request={request.ReqId} exception={ex.GetType().Name}:{ex.Message}");
                // The failure is keyed by the request id. That lets the gateway find this request
                // even if a later one has started for the same label.
                gateway.Ebs.FailImageRequest(
                    request.ReqId,
                    EslCmdError.IMAGE_UPDATE_SYNC_ERROR,
                    "MQTT publish failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a completion report. It stamps LastImage, clears every wait flag, tells all
        /// gateways to cancel matching requests and drops ActiveImage before marking images, so
        /// label-wide state is reset even when no image matches.
        /// </summary>
        internal void ImageCompleteEvent(EslBaseStation ebs, byte ImageId = 0)
        {
            BleImageFlowTrace.Write(
                $"label-completing label={MAC} image={ImageId} activeImage={ActiveImage?.Id.ToString() ?? "none"} " +
                $"waitResponse={WaitResponse} source={ebs?.Name ?? "none"}");
            LastImage = DateTime.UtcNow;
            // The backing field is written directly, without taking the reader/writer lock.
            _WaitResponse = EslCmdFlag.None;
            CancelPendingGatewayRequests(ImageId);
            ActiveImage = null;

            // The loop walks a copy, so completion handlers that change Images do not break the
            // iteration.
            var images = Images.ToArray();
            var matched = false;
            foreach (var img in images)
            {
                // Image ids are compared on their low 7 bits. An ImageId of 0 matches every
                // runtime image.
                if (((byte)img.Id & 0x7F) == (ImageId & 0x7F) || ImageId == 0)
                {
                    // With ImageId 0 every image matches, so the label ends up reporting the id of
                    // the last image in the list.
                    this.ImageId = img.Id;
                    // The completion time is only recorded for MQTT gateways. It feeds the
                    // duplicate-send suppression in IsAwaitingSuccessfulImageAdvertisement.
                    if (ebs != null && MqttGatewayModel.IsMqttGateway(ebs.Variant))
                    {
                        _lastSuccessfulImageId = img.Id;
                        _lastSuccessfulImageAt = DateTime.UtcNow;
                    }
                    img.IsPending = false;
                    img.IsQueued = false;
                    matched = true;
                    BleLabelListHelper.OnImageUpdateCompleteEvent(ebs, this, (byte)img.Id);
                }
            }

            // When no runtime image matches, the label's ImageId still takes the reported value,
            // so the status reflects what the gateway reported.
            if (!matched && ImageId != 0)
                this.ImageId = ImageId;
        }

        /// <summary>
        /// Compares page and the low 7 bits of the id. Ids 3 and 131 on the same page count as the
        /// same runtime image.
        /// </summary>
        public bool HasRuntimeImage(EslImage image)
        {
            return Images.Any(obj => obj.Page == image.Page &&
                                     (obj.Id & 0x7F) == (image.Id & 0x7F));
        }

        /// <summary>
        /// Handles a verifying report. It resets all wait flags, sets the label to
        /// IMAGE_PROCESSING, and moves matching images from pending to queued, so a released one
        /// keeps the label dirty until completion.
        /// </summary>
        internal void ImageVerifyingEvent(EslBaseStation ebs, byte ImageId = 0)
        {
            _WaitResponse = EslCmdFlag.None;
            var latestImageId = ImageId;
            Status = EslStatus.IMAGE_PROCESSING;

            var images = Images.ToArray();
            foreach (var img in images)
            {
                if (((byte)img.Id & 0x7F) == (ImageId & 0x7F) || ImageId == 0)
                {
                    img.IsPending = false;
                    img.IsQueued = true;
                    latestImageId = (byte)img.Id;
                    BleLabelListHelper.OnImageUpdateRequestEvent(ebs,
                                                                 new EslEventArgs
                                                                 {
                                                                     esl = this,
                                                                     ImageUpdateVerifying = true,
                                                                     data = new byte[] { (byte)img.Id }
                                                                 });
                }
            }
        }

        /// <summary>
        /// Handles a failure report. Matching images go back to pending and each raises an error
        /// event whose data is the error code followed by the image id byte. The wait flags and
        /// ActiveImage are left as they are here.
        /// </summary>
        internal void ImageFailedEvent(EslBaseStation ebs, byte ImageId = 0,
                                       EslCmdError error = EslCmdError.TIMEOUT_ERROR)
        {
            BleImageFlowTrace.Write(
                $"label-failing label={MAC} image={ImageId} activeImage={ActiveImage?.Id.ToString() ?? "none"} " +
                $"waitResponse={WaitResponse} error={error} source={ebs?.Name ?? "none"}");
            var images = Images.ToArray();
            foreach (var img in images)
            {
                if (((byte)img.Id & 0x7F) == (ImageId & 0x7F) || ImageId == 0)
                {
                    // A failure for the image that last completed clears that record, so later
                    // sends for it are no longer suppressed.
                    if (_lastSuccessfulImageId.HasValue &&
                        (_lastSuccessfulImageId.Value & 0x7F) == (ImageId & 0x7F))
                    {
                        _lastSuccessfulImageId = null;
                        _lastSuccessfulImageAt = DateTime.MinValue;
                    }
                    img.IsPending = true;
                    img.IsQueued = false;
                    BleLabelListHelper.OnImageUpdateError(ebs, this, error, new byte[] { (byte)error, (byte)img.Id });
                }
            }
        }

        /// <summary>
        /// Raises the queued event and sets IMAGE_UPDATE_STARTED regardless of whether any runtime
        /// image matches. Image flags are not changed here.
        /// </summary>
        internal void ImageQueuedEvent(EslBaseStation ebs, byte ImageId = 0)
        {
            EslEventArgs e = new EslEventArgs
            {
                esl = this,
                ImageUpdateQueued = true,
                data = new byte[] { ImageId },
            };
            Status = EslStatus.IMAGE_UPDATE_STARTED;
            BleLabelListHelper.OnImageUpdateRequestEvent(ebs, e);
        }

        /// <summary>
        /// Routes one image status to its handler. Statuses other than the four image states do
        /// nothing. The extra report for external images runs after the handler, so the UI gets
        /// both.
        /// </summary>
        private void ApplyImageUpdateStatus(
            EslBaseStation ebs,
            EslStatus eslStatus,
            byte ImageId = 0,
            bool allowUnmatchedRuntimeImage = false,
            EslCmdError commandError = EslCmdError.TIMEOUT_ERROR)
        {
            // This is computed before the switch because the status handlers can change Images. It
            // only applies to trusted EslConnect reports with a nonzero id that no runtime image
            // matches.
            var unmatchedRuntimeImage =
                allowUnmatchedRuntimeImage &&
                ebs != null &&
                ebs.Variant == EslBaseStationVariant.EslConnect &&
                ImageId != 0 &&
                !Images.Any(image => (image.Id & 0x7F) == (ImageId & 0x7F));

            switch (eslStatus)
            {
                case EslStatus.IMAGE_UPDATE_STARTED:
                    ImageQueuedEvent(ebs, ImageId);
                    break;
                case EslStatus.IMAGE_PROCESSING:
                    ImageVerifyingEvent(ebs, ImageId);
                    break;
                case EslStatus.IMAGE_UPDATE_COMPLETED:
                    ImageCompleteEvent(ebs, ImageId);
                    break;
                case EslStatus.IMAGE_UPDATE_FAILED:
                    ImageFailedEvent(ebs, ImageId, commandError);
                    break;
            }

            // An external gateway (EslConnect) drives the image protocol with
            // its own loaded images, so they often are not the files this
            // controller runtime holds. The status loops above then apply to no
            // matching image and the progress would never reach the UI - so
            // report the transition straight from the label.
            if (unmatchedRuntimeImage)
                ReportExternalImageStatusOnRuntimeMiss(ebs, eslStatus, ImageId, commandError);
        }

        /// <summary>
        /// IMAGE_UPDATE_STARTED needs no entry here, because ImageQueuedEvent already reports it
        /// without looking for a matching image.
        /// </summary>
        private void ReportExternalImageStatusOnRuntimeMiss(
            EslBaseStation ebs,
            EslStatus status,
            byte imageId,
            EslCmdError commandError)
        {
            // Events carry the 7-bit id, matching what the per-image handlers compare.
            var eventImageId = (byte)(imageId & 0x7F);
            switch (status)
            {
                case EslStatus.IMAGE_PROCESSING:
                    BleLabelListHelper.OnImageUpdateRequestEvent(ebs,
                        new EslEventArgs
                        {
                            esl = this,
                            ImageUpdateVerifying = true,
                            data = new byte[] { eventImageId },
                        });
                    return;
                case EslStatus.IMAGE_UPDATE_COMPLETED:
                    BleLabelListHelper.OnImageUpdateCompleteEvent(ebs, this, eventImageId);
                    return;
                case EslStatus.IMAGE_UPDATE_FAILED:
                    BleLabelListHelper.OnImageUpdateError(ebs, this, commandError,
                        new byte[] { (byte)commandError, eventImageId });
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The public entry for image status reports. The whole handling runs under the
        /// image-result lock, so it cannot overlap a StartImageUpdate on the same label.
        /// </summary>
        public void ImageUpdateEvent(EslBaseStation? bs, EslStatus eslStatus, byte ImageId = 0,
                                     bool trustedExternalStatus = false,
                                     EslCmdError commandError = EslCmdError.TIMEOUT_ERROR)
        {
            lock (_imageUpdateResultLock)
            {
                // A completion clears any manual resend marker. The caller already holds the same
                // lock, and Monitor locks are re-entrant.
                if (eslStatus == EslStatus.IMAGE_UPDATE_COMPLETED)
                    ClearManualImageResend();
                ApplyImageUpdateEvent(bs, eslStatus, ImageId, trustedExternalStatus, commandError);
            }
        }

        /// <summary>
        /// Trusted external reports go straight to the status dispatch. Other reports are acted on
        /// only while a request is active or when the source is an EslConnect station; anything
        /// else is dropped without a log entry.
        /// </summary>
        private void ApplyImageUpdateEvent(EslBaseStation? bs, EslStatus eslStatus, byte ImageId,
                                           bool trustedExternalStatus, EslCmdError commandError)
        {
            if (trustedExternalStatus)
            {
                ApplyImageUpdateStatus(bs, eslStatus, ImageId,
                                       allowUnmatchedRuntimeImage: true,
                                       commandError: commandError);
            }
            else if ((ActiveImage != null) || (bs.Variant == EslBaseStationVariant.EslConnect))
            {
                EslNetworkController.LogMessage(bs, this, "ImageUpdateEvent (" + eslStatus.ToString() + ")");
                // The request bit is cleared first, so the label no longer counts the request as
                // outstanding whatever the reported state.
                _WaitResponse &= ~EslCmdFlag.UpdateRequest;

                // For an EslConnect source, StartImageUpdate marks every image Queued|Released and
                // returns true, so the queued event follows.
                if (eslStatus == EslStatus.IMAGE_UPDATE_STARTED)
                {
                    // A started report only raises the queued event if this label can actually
                    // start the update.
                    if (StartImageUpdate(bs))
                    {
                        ImageQueuedEvent(bs, ImageId);
                    }
                }
                else
                {
                    ApplyImageUpdateStatus(bs, eslStatus, ImageId,
                                           allowUnmatchedRuntimeImage: false,
                                           commandError: commandError);
                }
            }
        }

        /// <summary>
        /// Reads and writes Statuses.Status under rwLock. The image handlers also set it during
        /// processing.
        /// </summary>
        public EslStatus Status
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.Status; }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.Status = value; }
            }
        }

        /// <summary>
        /// Handles a label-level status report. The status is stored before looking up the
        /// EslConnect station, so it is kept even when no event can be raised.
        /// </summary>
        public void StatusUpdateEvent(EslStatus eslStatus, byte ImageId = 0,
                                      bool trustedExternalStatus = false)
        {
            // Any status except DISASSOCIATED refreshes the poll state and the base station.
            if (eslStatus != EslStatus.DISASSOCIATED)
            {
                UpdatePollState(DateTime.UtcNow);
            }
            Status = eslStatus;

            // BLE status = BLE but to which BLE-BaseStation it connected!
            var ble = EslNetworkController.FindBaseStation(EslBaseStationVariant.EslConnect);
            // Without an EslConnect station the status is stored, but no event is raised.
            if (ble == null) return;

            switch (eslStatus)
            {
                case EslStatus.DISASSOCIATED:
                    Disassociate();
                    break;
                case EslStatus.INFO_RECEIVED:
                    HasInfo = true;
                    BleLabelListHelper.UpdateLabelList(this, ble);
                    break;
                case EslStatus.IMAGE_UPDATE_COMPLETED:
                case EslStatus.IMAGE_UPDATE_FAILED:
                case EslStatus.IMAGE_PROCESSING:
                case EslStatus.IMAGE_UPDATE_STARTED:
                    // The command error is not passed on here, so a failed status reaches
                    // ImageFailedEvent with TIMEOUT_ERROR.
                    ImageUpdateEvent(ble, eslStatus, ImageId, trustedExternalStatus);
                    break;
                default:
                    BleLabelListHelper.UpdateLabelList(this, ble);
                    break;
            }
        }

        /// <summary>
        /// Always returns false without changing anything.
        /// </summary>
        bool EslLabel.UpdateWhiteList(List<EslBaseStation> BaseStations, ushort LanId)
        {
            return false;
        }

        public void SetLanId()
        {
        }

        public void ClearLanId()
        {
        }

        /// <summary>
        /// Chooses the source for an update while holding the image-result lock. The best ranked
        /// gateway's station is used when there is one. Otherwise the label's last-seen station is
        /// used, which may be null.
        /// </summary>
        public bool StartImageUpdate()
        {
            lock (_imageUpdateResultLock)
            {
                var gateway = GetRankedGateways().FirstOrDefault();

                if (gateway != null)
                    return StartImageUpdate(gateway.Ebs);

                // When no ranked gateway is available and the label was last seen through
                // EslConnect, the update is left pending. A poll from that station does not start
                // it.
                if (BaseStation?.Variant == EslBaseStationVariant.EslConnect)
                {
                    BleImageFlowTrace.WriteThrottled(
                        $"eslconnect-awaiting-start:{MAC}",
                        TimeSpan.FromSeconds(10),
                        $"start-remains-pending label={MAC} " +
                        $"images={string.Join(",", Images.Select(img => img.Id))} " +
                        $"reason=eslconnect-poll-does-not-own-update");
                    return false;
                }

                // A null station is not EslConnect, so the private overload goes on to rank
                // gateways itself, and with none it reports no connected gateway.
                return StartImageUpdate(BaseStation);
            }
        }

        /// <summary>
        /// Decides per source. EslConnect only marks images queued. A busy label leaves everything
        /// but the active image pending. Otherwise the first ranked gateway with capacity gets one
        /// request per image.
        /// </summary>
        private bool StartImageUpdate(EslBaseStation source)
        {
            EslNetworkController.LogMessage(this, "StartImageUpdate()");

            try
            {
                // An EslConnect source marks every image Queued|Released and reports success
                // without sending anything.
                if (source?.Variant == EslBaseStationVariant.EslConnect)
                {
                    foreach (var image in Images)
                        image.Status = UpdateFlags.Queued | UpdateFlags.Released;

                    BleImageFlowTrace.Write(
                        $"transport-selected label={MAC} transport=EslConnect " +
                        $"images={string.Join(",", Images.Select(img => img.Id))} " +
                        $"action=queued-without-g1-slot");
                    return true;
                }

                // Prevent duplicate starts
                if (IsBusy)
                {
                    var hasActiveImageResponse = ActiveImage != null;
                    // While busy, every image except the one in flight is reset to Pending so it
                    // is retried later.
                    foreach (var img in Images)
                    {
                        if (!hasActiveImageResponse || img.Id != ActiveImage.Id)
                            img.Status = UpdateFlags.Pending;
                    }

                    BleImageFlowTrace.WriteThrottled(
                        $"label-busy:{MAC}",
                        TimeSpan.FromSeconds(10),
                        $"start-remains-pending label={MAC} images=" +
                        $"{string.Join(",", Images.Select(img => img.Id))} " +
                        $"reason=label-already-in-flight activeImage={ActiveImage?.Id.ToString() ?? "none"} " +
                        $"waitResponse={WaitResponse}");
                    return false;
                }

                // Ranking is repeated here because the caller's pick only chose the source
                // station, not the gateway used to send.
                var orderedGateways = GetRankedGateways();
                // This takes the best-ranked gateway that still has spare request capacity.
                var gateway = orderedGateways.FirstOrDefault(candidate =>
                    candidate.Ebs.HasImageRequestCapacity);
                // Every image is returned to pending so a later start retries them. An exception
                // is logged only when no gateway qualified at all, not when all were full.
                if (gateway == null)
                {
                    foreach (var img in Images)
                        img.Status = UpdateFlags.Pending;

                    BleImageFlowTrace.WriteThrottled(
                        $"no-capacity:{MAC}",
                        TimeSpan.FromSeconds(10),
                        $"start-remains-pending label={MAC} images=" +
                        $"{string.Join(",", Images.Select(img => img.Id))} " +
                        $"reason={(orderedGateways.Count == 0 ? "no-connected-gateway" : "all-gateways-at-capacity")} " +
                        $"waitResponse={WaitResponse} activeImage={ActiveImage?.Id.ToString() ?? "none"}");

                    if (orderedGateways.Count == 0)
                        EslNetworkController.LogException(this, "StartImageUpdate() error: not connected");
                    return false;
                }

                BleImageFlowTrace.Write(
                    $"gateway-selected label={MAC} gateway={gateway.ID} " +
                    $"images={string.Join(",", Images.Select(img => img.Id))} " +
                    $"waitResponse={WaitResponse}");

                // Images are sent in order, and the first refusal stops the loop. The method
                // returns true even when an exception was caught.
                foreach (var img in Images)
                {
                    if (!RequestImageUpdate(gateway, img))
                        return false;
                }
            }
            catch (Exception ex)
            {
                EslNetworkController.LogMessage(this, "StartImageUpdate: " + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns -1 without storing anything for id 0 or an image without a bitmap, and 1
        /// otherwise. Pending|Released makes IsDirty true, and rendering now means
        /// RequestImageUpdate normally finds the bitmap ready.
        /// </summary>
        public int AddImage(EslImage image)
        {
            // An id of 0 is rejected because 0 means "all images" in the status handlers.
            if (image.Id == 0 || !image.HasBitmap)
            {
                EslNetworkController.LogException(this, "AddImage() Error: Id = 0");
                return -1;
            }
            EslNetworkController.LogMessage(this, "AddImage(" + image.Id.ToString() + ")");
            image.Status = UpdateFlags.Pending | UpdateFlags.Released;
            // Compact mode comes from the label variant and is set before rendering so the render
            // can use it.
            image.Compact = Variant.CompactImage;
            image.RenderImage();
            // Each page holds one image, so an image for a page already present replaces the old
            // one.
            int i = Images.FindIndex(img => img.Page == image.Page);
            if (i >= 0)
            {
                Images[i] = image;
            }
            else
            {
                Images.Add(image);
            }
            return 1;
        }

        /// <summary>
        /// Clears the runtime list only. Requests already with a gateway and the wait flags are not
        /// touched.
        /// </summary>
        public void RemoveImages()
        {
            Images.Clear();
        }

        /// <summary>
        /// This compares the id cast to a byte, not its low 7 bits like the status handlers. Id 300
        /// is removed by 44, while id 130 is not removed by 2.
        /// </summary>
        public void RemoveImage(byte ImageId)
        {
            EslNetworkController.LogMessage(this, "RemoveImage(" + ImageId.ToString() + ")");
            foreach (var img in Images)
            {
                // Only the first image whose id, truncated to a byte, matches is removed.
                if ((byte)img.Id == ImageId)
                {
                    // Breaking right after Remove keeps the foreach from continuing over a list
                    // that has just changed.
                    Images.Remove(img);
                    break;
                }
            }
        }

        public int NrOfImages
        {
            get
            {
                return Images.Count;
            }
        }

        /// <summary>
        /// Raises a poll event with the label's current last-seen station, which may be null.
        /// </summary>
        public void Associate(byte Channel, ushort PanId, ushort LanId)
        {
            BleLabelListHelper.OnPollEvent(BaseStation, this);
        }

        public void Disassociate()
        {
            Disassociate((byte)0);
        }

        /// <summary>
        /// Raises a disassociate event with the current last-seen station. StatusUpdateEvent calls
        /// this path for a DISASSOCIATED report.
        /// </summary>
        public void Disassociate(byte NrOfScans)
        {
            BleLabelListHelper.OnDisassociateEvent(BaseStation, this);
        }

        public void RequestRfTest(ushort time, byte channel, RfTestMode mode)
        {
        }

        public void RequestRfTest(ushort time, byte channel, RfTestMode mode,
                                  byte on_time, byte off_time)
        {
        }

        /// <summary>
        /// The cast makes both arguments bytes, which selects the internal two-byte overload
        /// instead of calling this one again.
        /// </summary>
        public void RequestImageRefresh(byte page = 0)
        {
            RequestImageRefresh((byte)0, page);
        }

        public bool FirmwareUpdateVariantCheck()
        {
            return false;
        }

        /// <summary>
        /// Returns 1 without starting anything.
        /// </summary>
        public int FirmwareUpdate()
        {
            return 1;
        }

        /// <summary>
        /// Only logs; no refresh is sent to the label.
        /// </summary>
        internal void RequestImageRefresh(byte ImageId, byte page)
        {
            EslNetworkController.LogMessage(this, "RequestImageRefresh()");
        }

        public bool RequestFirmwareUpdate()
        {
            return false;
        }

        public void RequestErase(EslColors color, int x, int y, int width, int height, byte ImageId)
        {

        }

        public void RequestSynchronizedImageUpdate(byte ImageId, byte SeqNr, ushort SyncTime)
        {
        }

        public void Purge()
        {
        }

        public void Purge(EslCmdType CmdType)
        {
        }

        public string ImagePath
        {
            get; set;
        }

        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        public MAC_Address MAC
        {
            get { return _MAC; }
        }
        public ushort? AssociateInterval
        {
            get;set;
        }

        /// <summary>
        /// Stored in Settings under rwLock, like the other Settings-backed properties below.
        /// </summary>
        public ushort? PollInterval
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.PollInterval;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.PollInterval = value;
                }
            }
        }

        /// <summary>
        /// Treats an unset poll interval as 0.
        /// </summary>
        public ushort ActivePollInterval
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.PollInterval ?? 0;
                }
            }
        }

        /// <summary>
        /// Reflects the last RefreshKeyStatus, with unknown read as false. Assignments are
        /// discarded.
        /// </summary>
        public bool Encrypted
        {
            get
            {
                return Statuses.Encrypted ?? false;
            }
            set
            {
            }
        }

        public ushort? PollTimeout
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.PollTimeout;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.PollTimeout = value;
                }
            }
        }

        /// <summary>
        /// Always reads false, and assignments are discarded.
        /// </summary>
        public bool Syncronized
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public ushort? PollInfoRatio
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.PollInfoRatio;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.PollInfoRatio = value;
                }
            }
        }

        public EslScanChannelType? ScanChannels
        {
            get;set;
        }

        public EslDisplayOptionType? DisplayOptions
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.DisplayOptions;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.DisplayOptions = value;
                }
            }
        }

        byte? EslLabel.TemperatureSetting
        {
            get;set;
        }

        public EslLedMode? LedMode
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.LedMode;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.LedMode = value;
                }
            }
        }

        public EslLedColor? LedColor
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return Settings.LedColor;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock())
                {
                    Settings.LedColor = value;
                }
            }
        }

        EslNfcOptionType? EslLabel.NfcOptions
        {
            get;set;
        }

        EslNfcSettings EslLabel.NfcSettings
        {
            get; set;
        }

        EslButtonSettings EslLabel.ButtonSettings
        {
            get; set;
        }

        EslPowerSavingType? EslLabel.PowerSaving
        {
            get;set;
        }

        /// <summary>
        /// The locked accessor for the wait flags. The image handlers write the backing field
        /// directly instead.
        /// </summary>
        internal EslCmdFlag WaitResponse
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return _WaitResponse; }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { _WaitResponse = value; }
            }
        }

        internal DateTime CmdStart
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return _CmdStart; }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { _CmdStart = value; }
            }
        }
        /// <summary>
        /// Writes go to Statuses.LastPoll, which the getter shows only while no gateway is known.
        /// </summary>
        public DateTime LastPoll
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    // This is the newest LastSeen over all gateways, connected or not. The stored
                    // value is used only when no gateway is known.
                    return (_Gateways.Count > 0)
            ? _Gateways.Values.Max(g => g.LastSeen)
            : Statuses.LastPoll;
                }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.LastPoll = value; }
            }
        }

        /// <summary>
        /// Reads return the poll time, while writes go to Statuses.LastInfo, which this getter
        /// never reads.
        /// </summary>
        public DateTime LastInfo
        {
            get
            {
                return LastPoll;
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.LastInfo = value; }
            }
        }

        /// <summary>The gateway that last reported the label (G1 gateway path).</summary>
        public string GateWayId { get; set; }

        /// <summary>
        /// Set by ImageCompleteEvent on every completion report, whether or not an image matched.
        /// </summary>
        public DateTime LastImage
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.LastImage; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.LastImage = value; }
            }
        }

        /// <summary>
        /// Supplies rotation, display type, color info and compact mode to the image path, so it
        /// must be set before images are rendered and sent.
        /// </summary>
        public EslVariant Variant
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.Variant; }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.Variant = value; }
            }
        }

        public bool IsBootLoader
        {
            get
            {
                var ver = Version;
                if (string.IsNullOrEmpty(ver)) return false;
                // This assumes Version has at least two characters. A one-character version
                // throws.
                return ver[1] == 'W'; // xWx.x.x
            }
        }

        public string Version
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.Version; }
            }
            set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.Version = value; }
            }
        }

        public string SubVersion
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.SubVersion; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.SubVersion = value; }
            }
        }

        /// <summary>
        /// Recomputed from the gateway map on each read, so it follows the newest connected
        /// sighting and is null when none is connected.
        /// </summary>
        public EslBaseStation BaseStation
        {
            get{
                return LastSeenGateway?.Ebs;
            }
        }

        BatteryLevels? EslLabel.BatteryStatus
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.BatteryStatus; }
            }
        }

        float? EslLabel.BatteryVoltage
        {
            get { return null; }
        }
        private static int RssiToLqi(int rssi)
        {
            // RSSI is mapped linearly onto 0..255 and clamped. -100 dBm gives 0, -50 gives 127,
            // and 0 or above gives 255.
            return (int)Math.Max(0, Math.Min(255, ((rssi + 100) * 2.55)));
        }
        /// <summary>
        /// lqi and lqi_rx return the same value, derived from the last-seen connected gateway's
        /// RSSI. For example, -75 dBm gives 25 × 2.55 = 63.75, which is truncated to 63.
        /// </summary>
        int? EslLabel.lqi
        {
            get
            {
                var lastSeenGateway = LastSeenGateway;
                if (lastSeenGateway?.RSSI != null)
                    return RssiToLqi((int)lastSeenGateway.RSSI);
                return null;
            }
        }
        int? EslLabel.lqi_rx
        {
            get
            {
                var lastSeenGateway = LastSeenGateway;
                if (lastSeenGateway?.RSSI != null)
                    return RssiToLqi((int)lastSeenGateway.RSSI);
                return null;
            }
        }

        /// <summary>
        /// Max over nullable ints skips nulls. With -70 and -55 from fresh gateways the result is
        /// -55. A gateway with no reading does not pull the value down.
        /// </summary>
        public int? Rssi
        {
            get
            {
                var now = DateTime.UtcNow;
                using (var _ = rwLock.EnterReaderLock())
                {
                    var connected = _Gateways.Values
                                             .Where(g => g.Ebs?.Connected == true)
                                             .ToList();

                    var freshConnected = connected
                                         .Where(g => now - g.LastSeen <= StaleGatewayCutoff)
                                         .ToList();

                    // Fresh connected gateways are preferred, and the result falls back to any
                    // connected one. It is null when none are connected or none has an RSSI.
                    return (freshConnected.Count > 0 ? freshConnected : connected).Max(g => g.RSSI);
                }
            }
        }

        /// <summary>
        /// Set by ImageCompleteEvent either from the matched runtime image or from the reported id.
        /// </summary>
        public int? ImageId
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.ImageId; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.ImageId = value; }
            }
        }

        public bool HasInfo
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.HasInfo; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.HasInfo = value; }
            }
        }

        /// <summary>
        /// True only when info was received, the reported image id is exactly 0 and the firmware is
        /// not a boot loader. A null ImageId gives false.
        /// </summary>
        public bool HasDefaultImage
        {
            get
            {
                if(HasInfo && (ImageId == 0) && !IsBootLoader)
                    return true;
                return false;
            }
        }

        public ushort? BootCounter
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.BootCounter; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.BootCounter = value; }
            }
        }

        public sbyte? Temperature
        {
            get;set;
        }

        /// <summary>
        /// Returns the live Statuses object itself. The lock covers only the read of the reference,
        /// not later use of its fields.
        /// </summary>
        public EslStatusses StatusInfo
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses; }
            }
        }

        /// <summary>
        /// Returns the live Settings object, in the same way as StatusInfo.
        /// </summary>
        public EslSettings SettingsInfo
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Settings; }
            }
        }

        public ushort? WhiteListedLanId
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock()) { return Statuses.WhiteListedLanId; }
            }
            internal set
            {
                using (var _ = rwLock.EnterWriterLock()) { Statuses.WhiteListedLanId = value; }
            }
        }

        public InputResponseType LastInputResponse
        {
            get; set;
        }

        /// <summary>
        /// Tests the ImageUpdateBusy bits of the wait flags. RequestImageUpdate refuses to send
        /// while it is true, and StartImageUpdate resets other images to pending.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                using (var _ = rwLock.EnterReaderLock())
                {
                    return (_WaitResponse & EslCmdFlag.ImageUpdateBusy) != 0;
                }
            }
        }

        /// <summary>
        /// True when a firmware request or firmware busy bit is set.
        /// </summary>
        internal bool IsFirmwareBusy
        {
            get
            {
                var result = false;
                using (var _ = rwLock.EnterReaderLock())
                {
                    if ((_WaitResponse & (EslCmdFlag.FirmwareUpdateRequest | EslCmdFlag.FirmwareUpdateBusy)) != 0)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public bool IsFirmwareDirty
        {
            get
            {
                return _IsFirmwareDirty;
            }
            set
            {
                _IsFirmwareDirty = value;
            }
        }

        /// <summary>
        /// Scans every runtime image under the reader lock and stops at the first released image
        /// that is still pending or queued. An empty list is not dirty.
        /// </summary>
        internal bool IsDirty
        {
            get
            {
                var dirty = false;
                using (var _ = rwLock.EnterReaderLock())
                {
                    foreach (var img in Images)
                    {
                        // A label is dirty when a released image is still pending or queued.
                        if ((img.IsPending || img.IsQueued) && img.IsReleased)
                        {
                            dirty = true;
                            break;
                        }
                    }
                }
                return dirty;
            }
        }

        /// <summary>
        /// Same value as IsDirty, exposed publicly.
        /// </summary>
        public bool IsPending
        {
            get
            {
                return IsDirty;
            }
        }

        /// <summary>
        /// Produces seven semicolon-separated fields: MAC, the stored poll time, four empty fields,
        /// image id and boot counter. Missing values become empty fields. It reads
        /// Statuses.LastPoll directly, not the gateway-derived LastPoll.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder(500);
            sb.AppendFormat("{0};{1};;;;{2};{3}", _MAC.ToString(), Statuses.LastPoll.ToString(),
                                                Statuses.ImageId.HasValue ? Statuses.ImageId.ToString() : "",
                                                (Statuses.BootCounter.HasValue ? Statuses.BootCounter.ToString() : ""));
            return sb.ToString();
        }

        public void Dispose()
        {
        }

        //=========================
        public class BLEGatewayInfo
        {
            /// <summary>
            /// MinValue means no cooldown. RegisterGatewayFailure pushes it forward and
            /// RegisterGatewaySuccess resets it.
            /// </summary>
            public DateTime NextAllowedAt {  get; set; } = DateTime.MinValue;
            public string ID { get; set; }
            /// <summary>
            /// Null when a sighting carried no RSSI. UpdateGateway keeps the previous value in that
            /// case.
            /// </summary>
            public int? RSSI { get; set; }
            /// <summary>
            /// Compared against DateTime.UtcNow in ranking and staleness checks, so callers of
            /// UpdateGateway must pass UTC.
            /// </summary>
            public DateTime LastSeen { get; set; }
            /// <summary>
            /// Each failure adds 1000 to the ranking score and 10 s to the next cooldown, up to 300
            /// s.
            /// </summary>
            public int Failures { get; set; }
            /// <summary>
            /// The station used to register, fail and cancel image requests and to reach the MQTT
            /// broker for publishing.
            /// </summary>
            public BleBaseStation Ebs { get; set; }
        }
    }
}
