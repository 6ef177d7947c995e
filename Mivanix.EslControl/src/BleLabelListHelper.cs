/*
 * Tracks Bluetooth Low Energy labels in a shared table keyed by the MAC's 64-bit value, guarded by
 * one lock, and turns observations and timeouts into events for subscribers. Observations go from
 * RegisterBleObservation through GetOrCreate and UpdateLabelList, which choose an associate or a
 * poll event depending on label status and gateway changes. Start runs a timer every three seconds
 * that drops gateways not heard from in five minutes, disassociates labels left with none, and
 * fails commands unanswered after two minutes. Event handlers run outside the lock, often on the
 * timer thread, and many of them change label status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mivanix.EslControl
{
    /// <summary>
    /// BLE-specific label tracking and event forwarding.
    /// </summary>
    public static class BleLabelListHelper
    {
        private static readonly object _lock = new();
        /// <summary>
        /// Sorted by MAC value and only touched inside _lock; readers get copied lists so they
        /// never iterate the live collection.
        /// </summary>
        private static readonly SortedList<ulong, BLE_Label> _LabelList = new(100);
        /// <summary>
        /// Checked between labels in the timer callback and the disassociate loop, so Stop also
        /// cuts short a pass that is already running.
        /// </summary>
        private static bool StopThreads = false;
        private static readonly TimeSpan BleGatewayTimeout = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan BleCommandTimeout = TimeSpan.FromMinutes(2);
        private static Timer? TimeoutCheckTimer;

        public static event EventHandler<EslEventArgs>? EslAssociateEvent;
        public static event EventHandler<EslEventArgs>? EslPollEvent;
        public static event EventHandler<EslEventArgs>? EslCommandEvent;
        /// <summary>
        /// Subscriptions to this event are accepted and discarded, so no handler attached here is
        /// ever called.
        /// </summary>
        public static event EventHandler<EslEventArgs>? EslErrorEvent { add { } remove { } }
        public static event EventHandler<EslEventArgs>? EslImageUpdateEvent;
        public static event EventHandler<EslEventArgs>? EslImageUpdateRequestEvent;

        public static void Start()
        {
            try
            {
                StopThreads = false;
                // First check runs three seconds after Start and then every three seconds.
                TimeoutCheckTimer = new Timer(CheckForEslTimeout, null, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
            }
            catch (Exception ex)
            {
                EslNetworkController.LogException("Failed to start BLE timeout checker: " + ex.Message);
            }
        }

        public static void Stop()
        {
            // Disposing the timer stops new callbacks, while the flag below makes a callback
            // already in progress stop at its next label.
            TimeoutCheckTimer?.Dispose();
            StopThreads = true;
        }

        internal static BLE_Label? Get(MAC_Address? mac)
        {
            if (mac == null) return null;
            lock (_lock) { _ = _LabelList.TryGetValue(mac.Int64, out BLE_Label? label); return label; }
        }

        public static EslLabel? RegisterBleLabel(MAC_Address MAC, int? rssi = null)
            => RegisterBleObservation(MAC, rssi, null);

        /// <summary>
        /// Returns null for a non-BLE address or when any step throws, after logging it. Battery
        /// and image id are only applied when supplied, and the label is always reported against
        /// the EslConnect base station found here.
        /// </summary>
        public static BLE_Label? RegisterBleObservation(MAC_Address MAC, int? rssi, int? batteryPercent, int? imageId = null)
        {
            try
            {
                if (!MAC.IsBle) return null;
                var variant = EslNetworkController.EslVariantByAddress(MAC);
                var bs = EslNetworkController.FindBaseStation(EslBaseStationVariant.EslConnect);
                var label = GetOrCreate(MAC, variant);
                if (batteryPercent != null) label.SetBatteryStatusFromPercent(batteryPercent.Value);
                if (imageId != null) label.ImageId = imageId.Value;
                UpdateLabelList(label, bs, rssi);
                return label;
            }
            catch (Exception ex)
            {
                EslNetworkController.LogException("Register Ble failed: " + ex.Message);
                return null;
            }
        }

        internal static BLE_Label? GetOrCreate(MAC_Address mac, EslVariant variant)
        {
            if (mac == null) return null;
            lock (_lock)
            {
                _ = _LabelList.TryGetValue(mac.Int64, out BLE_Label? label);
                if (label == null)
                {
                    label = new BLE_Label(mac, variant);
                    // A new label is added with the variant passed in, while a known label is set
                    // back to POLLING whenever it is seen again.
                    _LabelList.Add(mac.Int64, label);
                }
                else
                {
                    label.Status = EslStatus.POLLING;
                }

                if (variant == null || variant == EslVariant.UNKNOWN)
                {
                    if (label.Variant != EslVariant.UNKNOWN) variant = label.Variant;
                    else variant = EslNetworkController.EslVariantByAddress(mac);
                }
                return label;
            }
        }

        /// <summary>
        /// When no time is given, the current UTC time counts as the moment the label was seen. An
        /// associate event is raised if the label is still ASSOCIATED or UpdateGateway reports a
        /// different source gateway; otherwise a poll event, which sets the label to POLLING.
        /// </summary>
        internal static BLE_Label? UpdateLabelList(BLE_Label label, EslBaseStation? ebs, int? rssi = null, DateTime? lastSeen = null)
        {
            if (label == null) return null;
            var seen = lastSeen ?? DateTime.UtcNow;
            bool sourceChanged = label.UpdateGateway((BleBaseStation?)ebs, rssi, seen);
            if (label.Status == EslStatus.ASSOCIATED || sourceChanged) OnAssociateEvent(ebs, label);
            else OnPollEvent(ebs, label);
            return label;
        }

        internal static bool RemoveFromLabelList(MAC_Address mac)
        {
            if (mac == null) return false;
            lock (_lock) { return _LabelList.Remove(mac.Int64); }
        }

        internal static bool Contains(MAC_Address mac)
        {
            if (mac == null) return false;
            lock (_lock) { return _LabelList.ContainsKey(mac.Int64); }
        }

        internal static IReadOnlyList<BLE_Label> GetAll(EslBaseStation? ebs = null)
        {
            lock (_lock)
            {
                // The lists returned are copies, so callers such as the timeout check can change
                // labels or the table while iterating.
                if (ebs == null) return _LabelList.Values.ToList();
                var gatewayId = GetBaseStationId(ebs);
                return _LabelList.Values.Where(label => label.Gateways.ContainsKey(gatewayId)).ToList();
            }
        }

        internal static int Count(EslBaseStation? ebs = null)
        {
            lock (_lock)
            {
                if (ebs == null) return _LabelList.Count;
                var gatewayId = GetBaseStationId(ebs);
                return _LabelList.Values.Count(label => label.Gateways.ContainsKey(gatewayId));
            }
        }

        internal static int Count(string? gatewayId)
        {
            // A null or blank gateway id counts all labels.
            if (string.IsNullOrWhiteSpace(gatewayId)) return Count();
            lock (_lock) { return _LabelList.Values.Count(label => label.Gateways.ContainsKey(gatewayId)); }
        }

        internal static void Clear()
        {
            lock (_lock) { _LabelList.Clear(); }
        }

        private static string? GetBaseStationId(EslBaseStation? ebs)
        {
            if (ebs == null) return null;
            if (ebs is BleBaseStation ble) return ble.GatewayId;
            // A BLE gateway is matched by its GatewayId; other base stations fall back to their
            // MAC text, or to ToString when there is no MAC.
            return ebs.MAC?.ToString() ?? ebs.ToString();
        }

        internal static void DisassociateAll(BleBaseStation ebs)
        {
            var disassociateList = new List<BLE_Label>();
            // Only labels left with no gateway after this one is removed are disassociated; the
            // rest get an associate event from RemoveGateway. This base station is passed as the
            // event sender for every disassociation.
            foreach (var label in GetAll())
            {
                if (RemoveGateway(label, ebs.GatewayId, ebs))
                    disassociateList.Add(label);
            }
            RaiseDisassociateEvents(disassociateList, ebs);
        }

        internal static void CheckForEslTimeout(object? state)
        {
            // One timestamp is used for the whole pass so every label is judged against the same
            // moment.
            var now = DateTime.UtcNow;
            var disassociateList = new List<BLE_Label>();
            foreach (var BleLabel in GetAll())
            {
                if (StopThreads) break;

                try
                {
                    CheckGatewayTimeouts(BleLabel, now, disassociateList);
                    CheckCommandTimeout(BleLabel, now);
                }
                catch (Exception ex)
                {
                    // A failure on one label is logged and the loop moves on to the next label.
                    EslNetworkController.LogMessage(BleLabel.BaseStation, "BLE timeout check: " + ex.Message);
                }
            }
            // Disassociations are raised after the loop, since they remove labels from the table
            // the loop got its copy from.
            RaiseDisassociateEvents(disassociateList);
        }

        private static void CheckGatewayTimeouts(BLE_Label label, DateTime now, List<BLE_Label> disassociateList)
        {
            // Labels already marked DISASSOCIATED are queued directly, and POLL_TIMEOUT labels are
            // skipped because they are already queued or disassociated.
            if (label.Status == EslStatus.DISASSOCIATED)
            {
                disassociateList.Add(label);
                return;
            }

            if (label.Status == EslStatus.POLL_TIMEOUT) return;

            // Iterates a copy because RemoveGateway changes label.Gateways.
            foreach (var gateway in label.Gateways.Values.ToList())
            {
                // Example: last seen at 10:00:00 and checked at 10:05:01 is 5:01 ago, more than
                // five minutes, so the gateway is dropped; a disconnected gateway is dropped at
                // once.
                bool offline = !gateway.Ebs.Connected || now - gateway.LastSeen > BleGatewayTimeout;
                if (!offline) continue;

                if (RemoveGateway(label, gateway.ID, gateway.Ebs))
                {
                    // Set only when the last gateway goes, so OnDisassociateEvent can flag the
                    // event as a poll timeout.
                    label.Status = EslStatus.POLL_TIMEOUT;
                    disassociateList.Add(label);
                }
            }
        }

        private static void CheckCommandTimeout(BLE_Label label, DateTime now)
        {
            if (label.WaitResponse == EslCmdFlag.None) return;

            var elapsed = now - label.CmdStart;
            var traceKey = $"command-waiting:{label.MAC}";
            // Logged at most once every 10 seconds per label while a response is awaited, keyed by
            // the label's MAC.
            BleImageFlowTrace.WriteThrottled(
                traceKey,
                TimeSpan.FromSeconds(10),
                $"command-still-waiting label={label.MAC} activeImage={label.ActiveImage?.Id.ToString() ?? "none"} " +
                $"waitResponse={label.WaitResponse} elapsedMs={elapsed.TotalMilliseconds:F0} " +
                $"isBusy={label.IsBusy}");

            // Example: a command started at 12:00:00 and checked at 12:02:30 has waited 150
            // seconds, more than 120, so it times out.
            if (elapsed <= BleCommandTimeout) return;

            BleImageFlowTrace.Write(
                $"command-timeout label={label.MAC} activeImage={label.ActiveImage?.Id.ToString() ?? "none"} " +
                $"waitResponse={label.WaitResponse} elapsedMs={elapsed.TotalMilliseconds:F0} " +
                $"isBusy={label.IsBusy}");

            label.Status = EslStatus.COMMAND_TIMEOUT;
            if (label.IsBusy)
            {
                // When the pending gateway request accepts the failure, nothing else is raised
                // here; otherwise the image update fails directly.
                if (label.FailPendingGatewayRequest(
                    EslCmdError.TIMEOUT_ERROR,
                    "No correlated gateway response was received before the command timeout."))
                {
                    return;
                }

                OnImageUpdateError(label.BaseStation, label, EslCmdError.TIMEOUT_ERROR);
            }
            else
            {
                OnCommandTimeout(label.BaseStation, label);
                // Clearing the flag stops the same timeout firing again on the next three-second
                // tick.
                label.WaitResponse = EslCmdFlag.None;
            }
        }

        /// <summary>
        /// Returns true only when the removed gateway was the label's last one, meaning the caller
        /// must disassociate the label.
        /// </summary>
        private static bool RemoveGateway(BLE_Label label, string gatewayId, BleBaseStation ebs)
        {
            if (!label.Gateways.ContainsKey(gatewayId)) return false;

            label.RemoveGateway(gatewayId);
            if (label.Gateways.Count == 0) return true;

            // With more gateways available, this is not a full label disassociation.
            EslAssociateEvent?.Invoke(ebs, new EslEventArgs { esl = label, Disassociated = true, Associated = true });
            return false;
        }

        private static void RaiseDisassociateEvents(List<BLE_Label> labels, EslBaseStation? fallbackBaseStation = null)
        {
            foreach (var label in labels)
            {
                if (StopThreads) break;
                // A fallback base station passed in takes priority over the label's own as the
                // event sender.
                OnDisassociateEvent(fallbackBaseStation ?? label.BaseStation, label);
            }
            labels.Clear();
        }

        internal static void OnDisassociateEvent(EslBaseStation? ebs, BLE_Label label)
        {
            // Removed first, so a later observation of the same MAC creates a new entry instead of
            // reviving this one.
            RemoveFromLabelList(label.MAC);

            // Fire this while LastSeenGateway is still the last known useful gateway.
            label.Statuses.BaseStation = label.LastSeenGateway?.Ebs;
            // A busy label gets an image update failure before the disassociation is reported.
            if (label.IsBusy) OnImageUpdateError(ebs, label, EslCmdError.UNKNOWN);

            var args = new EslEventArgs
            {
                esl = label,
                Disassociated = true,
                PollTimeout = label.Status == EslStatus.POLL_TIMEOUT,
            };
            label.Status = EslStatus.DISASSOCIATED;
            EslAssociateEvent?.Invoke(ebs, args);
        }

        internal static void OnAssociateEvent(EslBaseStation? ebs, BLE_Label e)
        {
            var args = new EslEventArgs { esl = e, Associated = true };
            e.Statuses.BaseStation = ebs;
            EslAssociateEvent?.Invoke(ebs, args);
        }

        internal static void OnPollEvent(EslBaseStation? ebs, BLE_Label e)
        {
            var args = new EslEventArgs { esl = e, PollReceived = true };
            // A poll always moves the label back to POLLING.
            e.Status = EslStatus.POLLING;
            e.Statuses.BaseStation = ebs;
            EslPollEvent?.Invoke(ebs, args);
        }

        private static void OnCommandTimeout(EslBaseStation? ebs, BLE_Label e)
        {
            var args = new EslEventArgs { esl = e, CommandTimeout = true };
            e.Status = EslStatus.COMMAND_TIMEOUT;
            EslCommandEvent?.Invoke(ebs, args);
        }

        /// <summary>
        /// Marks the label IMAGE_UPDATE_FAILED and clears WaitResponse, which also stops
        /// CheckCommandTimeout from checking it again.
        /// </summary>
        internal static void OnImageUpdateError(EslBaseStation? ebs, BLE_Label e, EslCmdError error, byte[]? data = null)
        {
            e.Status = EslStatus.IMAGE_UPDATE_FAILED;
            var args = new EslEventArgs { esl = e, error = error, data = data, ImageUpdateFailed = true };
            e.WaitResponse = EslCmdFlag.None;
            EslImageUpdateEvent?.Invoke(ebs, args);
        }

        internal static void OnImageUpdateCompleteEvent(EslBaseStation? ebs, BLE_Label e, byte imageId)
        {
            // Runs first because it can raise a poll event that sets POLLING; the status set after
            // it leaves the label IMAGE_UPDATE_COMPLETED.
            UpdateLabelList(e, ebs);
            var args = new EslEventArgs
            {
                esl = e,
                ImageUpdateCompleted = true,
                data = new byte[] { (byte)(imageId & 0x7f) },
            };
            e.Status = EslStatus.IMAGE_UPDATE_COMPLETED;
            e.Statuses.BaseStation = ebs;
            EslImageUpdateEvent?.Invoke(ebs, args);
        }

        internal static void OnImageUpdateRequestEvent(EslBaseStation? ebs, EslEventArgs args)
        {
            // The arguments built by the caller are passed on unchanged.
            EslImageUpdateRequestEvent?.Invoke(ebs, args);
        }
    }
}
