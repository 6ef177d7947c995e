/*
 * Keeps the static registry of base stations and the labels they report. Add attaches forwarding
 * handlers to each station, and once to BleLabelListHelper, so consumers subscribe only once to
 * the static events here. Associate and poll events keep the label dictionary current. Remove
 * detaches the handlers, drops the station's labels and raises a disconnect event. A timer-driven
 * balancing pass moves labels off crowded stations, and the logging helpers prefix lines with the
 * station and label and respect the Config switches.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The network of base stations and labels: the list of stations, the labels they report,
    /// the fan-out of their events, label balancing and the network log.
    /// </summary>
    public class EslNetworkController
    {
        public delegate void BaseStationResetDelegate(EbsEventArgs e);
        public delegate void BaseStationConnectionDelegate(EbsEventArgs e);
        public delegate void BaseStationTimeoutDelegate(EbsEventArgs e);
        public delegate void BaseStationCommandDelegate(EbsEventArgs e);

        /// <summary>Variant masks the station list sorts by.</summary>
        public static class EbsModel
        {
            public const EslBaseStationVariant EslConnect = EslBaseStationVariant.EslConnect;
            public const EslBaseStationVariant BleTestTool = EslBaseStationVariant.BLE;
        }

        public static event BaseStationResetDelegate BaseStationResetEvent;
        public static event BaseStationConnectionDelegate BaseStationConnectionEvent;
        public static event BaseStationTimeoutDelegate BaseStationTimeoutEvent;
        public static event BaseStationCommandDelegate BaseStationCommandEvent;
        public static event Action<EslBaseStation, EslEventArgs> EslAssociateEvent;
        public static event Action<EslBaseStation, EslEventArgs> EslPollEvent;
        public static event Action<EslBaseStation, EslEventArgs> EslImageUpdateEvent;
        public static event Action<EslBaseStation, EslEventArgs> EslCommandEvent;
        public static event Action<EslBaseStation, EslEventArgs> EslInputEvent;

        /// <summary>
        /// Guarded by a lock on the list itself; readers get a copy through BaseStations.
        /// </summary>
        private static readonly List<EslBaseStation> _stations = new List<EslBaseStation>();
        /// <summary>
        /// Keyed by MAC.Int64; the latest associate or poll report for an address replaces the
        /// stored label.
        /// </summary>
        private static readonly ConcurrentDictionary<ulong, EslLabel> _labels = new ConcurrentDictionary<ulong, EslLabel>();
        /// <summary>
        /// Set on the first Add, so the BLE helper's events are forwarded only once, however many
        /// stations are added.
        /// </summary>
        private static bool _bleEventsHooked;

        /// <summary>Label firmware families ("I" + ink letter, "M" for newer ones) the stations can load.</summary>
        public static ICollection<string> SupportedVariants { get; } = new[] { "IB", "IR", "IY", "IP", "IL", "IT", "IS", "IN", "IA", "MB" };

        public static string AssemblyVersion { get; } = typeof(EslNetworkController).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

        /// <summary>A time in the future makes labels show new images together at that time.</summary>
        public static DateTime SynchronisedImageUpdateTime { get; set; } = DateTime.MinValue;

        /// <summary>The machine the server runs on; Mivanix3 when it is an EBS-50 with its own radio.</summary>
        public static HostInfo HostInformation { get; private set; } = CreateHostInfo();

        public static List<EslBaseStation> BaseStations
        {
            // Returns a copy, so callers can enumerate it while stations are added or removed.
            get { lock (_stations) return new List<EslBaseStation>(_stations); }
        }

        /// <summary>Every label some station reports, by address.</summary>
        public static IDictionary<ulong, EslLabel> EslList => new Dictionary<ulong, EslLabel>(_labels);

        /// <summary>Whether the server runs on an EBS-50 (its radio configuration file is there).</summary>
        internal static bool RunsOnEbs50 => !string.IsNullOrEmpty(Config.Ebs50M4ConfigFile) && File.Exists(Config.Ebs50M4ConfigFile);

        internal static void Add(EslBaseStation bs)
        {
            lock (_stations)
            {
                // A station that is already registered is ignored, so its handlers are never
                // attached twice; the handlers themselves are attached outside the lock.
                if (_stations.Contains(bs))
                    return;
                _stations.Add(bs);
            }
            bs.BaseStationResetEvent += OnReset;
            bs.BaseStationConnectionEvent += OnConnection;
            bs.BaseStationTimeoutEvent += OnTimeout;
            bs.BaseStationCommandEvent += OnCommand;
            bs.EslAssociateEvent += OnAssociate;
            bs.EslPollEvent += OnPoll;
            bs.EslImageUpdateEvent += OnImageUpdate;
            bs.EslCommandEvent += OnEslCommand;
            bs.EslInputEvent += OnInput;
            HookBleEvents();
            LogMessage(bs, "Added");
        }

        internal static bool Remove(EslBaseStation bs)
        {
            lock (_stations)
            {
                // Returns false for an unknown station without detaching anything or raising an
                // event.
                if (!_stations.Remove(bs))
                    return false;
            }
            bs.BaseStationResetEvent -= OnReset;
            bs.BaseStationConnectionEvent -= OnConnection;
            bs.BaseStationTimeoutEvent -= OnTimeout;
            bs.BaseStationCommandEvent -= OnCommand;
            bs.EslAssociateEvent -= OnAssociate;
            bs.EslPollEvent -= OnPoll;
            bs.EslImageUpdateEvent -= OnImageUpdate;
            bs.EslCommandEvent -= OnEslCommand;
            bs.EslInputEvent -= OnInput;
            // The matches are copied with ToList before any removal, and only labels whose
            // BaseStation is this station are dropped.
            foreach (var kv in _labels.Where(kv => kv.Value.BaseStation == bs).ToList())
                _labels.TryRemove(kv.Key, out _);
            LogMessage(bs, "Removed");
            // Consumers see the removal as a disconnect; BaseStationTableHelper, for example, then
            // writes CONNECTED 0 for the station.
            OnConnection(new EbsEventArgs { ebs = bs, Connected = false });
            return true;
        }

        private static void HookBleEvents()
        {
            if (_bleEventsHooked)
                return;
            _bleEventsHooked = true;
            BleLabelListHelper.EslAssociateEvent += OnAssociate;
            BleLabelListHelper.EslPollEvent += OnPoll;
            BleLabelListHelper.EslImageUpdateEvent += OnImageUpdate;
            BleLabelListHelper.EslCommandEvent += OnEslCommand;
        }

        private static void OnReset(EbsEventArgs e) => BaseStationResetEvent?.Invoke(e);
        private static void OnConnection(EbsEventArgs e) => BaseStationConnectionEvent?.Invoke(e);
        private static void OnTimeout(EbsEventArgs e) => BaseStationTimeoutEvent?.Invoke(e);
        private static void OnCommand(EbsEventArgs e) => BaseStationCommandEvent?.Invoke(e);

        private static void OnAssociate(object sender, EslEventArgs e)
        {
            // An event without a label address changes nothing here but is still forwarded.
            if (e.esl?.MAC != null)
            {
                // Only a pure disassociation drops the label; a re-association that sets both
                // flags keeps it and stores the new label object.
                if (e.Disassociated && !e.Associated)
                    _labels.TryRemove(e.esl.MAC.Int64, out _);
                else
                    _labels[e.esl.MAC.Int64] = e.esl;
            }
            // Senders that are not EslBaseStation, such as the BLE helper, are forwarded as null.
            EslAssociateEvent?.Invoke(sender as EslBaseStation, e);
        }

        private static void OnPoll(object sender, EslEventArgs e)
        {
            if (e.esl?.MAC != null)
                _labels[e.esl.MAC.Int64] = e.esl;
            EslPollEvent?.Invoke(sender as EslBaseStation, e);
        }

        private static void OnImageUpdate(object sender, EslEventArgs e) => EslImageUpdateEvent?.Invoke(sender as EslBaseStation, e);
        private static void OnEslCommand(object sender, EslEventArgs e) => EslCommandEvent?.Invoke(sender as EslBaseStation, e);
        private static void OnInput(object sender, EslEventArgs e) => EslInputEvent?.Invoke(sender as EslBaseStation, e);

        public static EslBaseStation FindBaseStation(MAC_Address mac)
        {
            if (mac == null)
                return null;
            lock (_stations)
                return _stations.FirstOrDefault(bs => bs.MAC != null && bs.MAC.Int64 == mac.Int64);
        }

        public static EslBaseStation FindBaseStation(IPAddress ip)
        {
            if (ip == null)
                return null;
            lock (_stations)
                return _stations.FirstOrDefault(bs => ip.Equals(bs.IpAddress));
        }

        public static EslBaseStation FindBaseStation(EslBaseStationVariant variant)
        {
            lock (_stations)
                return _stations.FirstOrDefault(bs => bs.Variant == variant);
        }

        public static EslVariant EslVariantByAddress(MAC_Address mac) => EslVariant.FromAddress(mac);

        /// <summary>Bit 0 of the feature byte of a 64-bit label address marks an external 32 kHz crystal.</summary>
        public static bool EslHasExt32kHzCrystal(MAC_Address mac) => mac != null && mac.Length == 8 && (mac.Int64 >> 48 & 1) != 0;

        public static bool IsEslConnect(EslBaseStation bs) => bs?.Variant == EslBaseStationVariant.EslConnect;

        /// <summary>The radio of the EBS-50 the server runs on: a station on this machine's own address.</summary>
        public static bool IsLocalEbs50(EslBaseStation bs)
        {
            // Only an EbsBaseStation on a server that runs on an EBS-50 can qualify. A missing,
            // Any or loopback address counts as local; otherwise, the address must be assigned to
            // one of this machine's interfaces, and a failed interface query returns false.
            if (bs is not EbsBaseStation || !RunsOnEbs50)
                return false;
            IPAddress ip = bs.IpAddress;
            if (ip == null || IPAddress.Any.Equals(ip) || IPAddress.IsLoopback(ip))
                return true;
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)));
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }

        private static HostInfo CreateHostInfo()
        {
            // The MAC comes from the first interface that is up and not loopback; it stays null
            // when there is no such interface or the query fails.
            string mac = null;
            try
            {
                mac = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)?
                    .GetPhysicalAddress().ToString();
            }
            catch (NetworkInformationException)
            {
            }
            // The initial HostInformation always has the Server variant; only
            // RefreshHostInformation switches it to Mivanix3.
            return new HostInfo(Dns.GetHostName(), 0, EslController.Version, mac, EslBaseStationVariant.Server);
        }

        internal static void RefreshHostInformation()
        {
            HostInformation = CreateHostInfo();
            HostInformation.Variant = RunsOnEbs50 ? EslBaseStationVariant.Mivanix3 : EslBaseStationVariant.Server;
        }

        internal static void ClearLabels() => _labels.Clear();

        #region Balancing
        private static Timer _balancingTimer;
        private static CancellationTokenSource _balancingRun;
        private static int _balancingPlanned, _balancingDone;
        private static DateTime? _lastBalancing;

        /// <summary>
        /// Runs a balancing pass at start and then every interval hours while on. A pass moves the
        /// weakest labels off stations that hold more than the average, skipping labels whose LQI is
        /// below lqiThreshold (they might not reach another station).
        /// </summary>
        public static void EnabledAutoBalancing(bool on, int intervalHours, DateTime start, int lqiThreshold)
        {
            Config.AutoBalancing = on;
            Config.AutoBalancingInt = intervalHours;
            Config.AutoBalancingTime = start;
            Config.LQI_threshold = lqiThreshold;
            // The old timer is disposed first, so changing the settings never leaves two schedules
            // running.
            _balancingTimer?.Dispose();
            _balancingTimer = null;
            if (!on)
                return;
            // The interval is clamped to between 1 and 24 hours, so 0 becomes 1 and 48 becomes 24,
            // although Config keeps the unclamped value. A start in the past is moved forward by
            // whole intervals; with a start at 10:00, 6 hours and a current time of 21:00, the
            // next pass is at 22:00. A past start is not run at once.
            TimeSpan interval = TimeSpan.FromHours(Math.Clamp(intervalHours, 1, 24));
            DateTime next = start;
            while (next < DateTime.Now)
                next += interval;
            // Each tick reads Config.LQI_threshold anew, so a later change to the threshold
            // applies to the following passes.
            _balancingTimer = new Timer(_ => Balance(Config.LQI_threshold), null, next - DateTime.Now, interval);
        }

        internal static void Balance(int lqiThreshold)
        {
            var run = new CancellationTokenSource();
            // Only one pass runs at a time; a call made while a pass is under way returns without
            // doing anything.
            if (Interlocked.CompareExchange(ref _balancingRun, run, null) != null)
                return;
            try
            {
                var stations = BaseStations.Where(bs => bs.Connected && bs is EbsBaseStation).ToList();
                // Only connected EbsBaseStation stations count; with fewer than two, the pass ends
                // early, and the finally block still clears the running marker.
                if (stations.Count < 2)
                    return;
                // The average is rounded down: with counts of 10, 4 and 3, it is 17 / 3 = 5. Only
                // the first station is above that, so up to 5 of its labels move, taking the
                // lowest LQI first among those at or above the threshold; a missing LQI counts as
                // 0.
                int average = stations.Sum(bs => bs.Count) / stations.Count;
                var labels = EslList.Values.ToList();
                var moves = stations.Where(bs => bs.Count > average)
                    .SelectMany(bs => labels.Where(l => l.BaseStation == bs && (l.lqi ?? 0) >= lqiThreshold)
                        .OrderBy(l => l.lqi ?? 0).Take(bs.Count - average))
                    .ToList();
                _balancingPlanned = moves.Count;
                _balancingDone = 0;
                LogMessage("Balancing: moving " + moves.Count + " labels");
                foreach (var label in moves)
                {
                    if (run.IsCancellationRequested)
                        break;
                    label.Disassociate();
                    _balancingDone++;
                    // The pause of 200 ms between moves ends early when the pass is cancelled, and
                    // the next check then stops the loop.
                    run.Token.WaitHandle.WaitOne(200);
                }
                // Also set when a cancelled pass leaves the loop, but not when the pass ends early
                // for lack of stations.
                _lastBalancing = DateTime.Now;
            }
            finally
            {
                _balancingRun = null;
            }
        }

        /// <summary>
        /// Running is true while a pass holds _balancingRun; Planned and Done keep the numbers of
        /// the last pass after it ends.
        /// </summary>
        public static object GetBalancingProgressionState() => new
        {
            Enabled = Config.AutoBalancing,
            Running = _balancingRun != null,
            Planned = _balancingPlanned,
            Done = _balancingDone,
            Last = _lastBalancing
        };

        /// <summary>Stops a balancing pass under way; the schedule stays.</summary>
        public static void TerminateBalancing() => _balancingRun?.Cancel();
        #endregion

        #region Logging
        public static void LogMessage(string message)
        {
            // When LogMessages is off, nothing is written at all, not even the file line, because
            // EslController.LogMessage itself always writes the file.
            if (Config.LogMessages)
                EslController.LogMessage(message);
        }

        public static void LogMessage(EslBaseStation bs, string message) => LogMessage(Prefix(bs, null) + message);
        public static void LogMessage(EslLabel esl, string message) => LogMessage(Prefix(null, esl) + message);
        public static void LogMessage(EslBaseStation bs, EslLabel esl, string message) => LogMessage(Prefix(bs, esl) + message);

        public static void LogException(string message)
        {
            if (Config.LogExceptions)
                EslController.LogException(message);
        }

        public static void LogException(EslBaseStation bs, string message) => LogException(Prefix(bs, null) + message);
        public static void LogException(EslLabel esl, string message) => LogException(Prefix(null, esl) + message);
        public static void LogException(EslBaseStation bs, EslLabel esl, string message) => LogException(Prefix(bs, esl) + message);

        /// <summary>Communication trace, written when condition (Config.LogComm) is on.</summary>
        public static void WriteLnIf(bool condition, string message)
        {
            if (!condition)
                return;
            // Unlike LogMessage, this ignores Config.LogMessages and always writes to Trace and
            // the log file when condition is true.
            Trace.WriteLine(message);
            EslController.LogMessage(message);
        }

        private static string Prefix(EslBaseStation bs, EslLabel esl)
        {
            // The result is empty when both arguments are null; otherwise the station part, in the
            // same form as EslController's prefix, comes before "[ESL address] ".
            string s = "";
            if (bs != null)
                s += "[" + bs.VariantAsText + " " + (bs.MAC?.ToHex48String() ?? bs.IpAddress?.ToString()) + "] ";
            if (esl != null)
                s += "[ESL " + esl.MAC + "] ";
            return s;
        }
        #endregion
    }
}
