/*
 * Keeps the base stations across restarts as a settings string of ';'-separated
 * "ip|port|variant|mac" entries, and brings stations and gateways up and down. Start copies
 * settings into Config and rebuilds each saved entry through Create, which registers the station
 * with EslNetworkController and starts it. It then adds the host's own EBS-50 radio and the MQTT
 * broker, and starts a one-second timer that watches each station's Reactivating flag. Add and
 * remove calls edit the saved list under _lock and save the settings right away.
 */
using System.Net;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The registry of base stations: adds and removes them, keeps the list in the settings so it
    /// comes back at the next start, runs the EBS-50's own radio and the MQTT gateways, and tells
    /// when a station starts or stops reactivating labels.
    /// </summary>
    public static class EbsController
    {
        /// <summary>
        /// Raised on the timer's thread-pool thread when at least one station's flag changed since
        /// the last check; it does not say which station.
        /// </summary>
        public static event Action ReactivationStateChanged;

        private static readonly object _lock = new object();
        /// <summary>
        /// Last seen Reactivating value per station. A station not yet in it counts as false, so a
        /// station already reactivating when first seen is reported once.
        /// </summary>
        private static readonly Dictionary<EslBaseStation, bool> _reactivating = new Dictionary<EslBaseStation, bool>();
        private static Timer _watchTimer;
        private static G1MqttBroker _broker;

        internal static void Start()
        {
            // _watchTimer also serves as the started flag: Start sets it last and Stop clears it,
            // so a second Start does nothing and RestartMqttBroker does nothing before Start.
            if (_watchTimer != null)
                return;
            Config.LogMessages = Settings.Default.LogMessages;
            Config.LogExceptions = Settings.Default.LogExceptions;
            Config.RoamingEnabled = Settings.Default.RoamingEnabled;
            Config.Ebs50M4ConfigFile = Settings.Default.Ebs50M4ConfigFile;
            EslNetworkController.RefreshHostInformation();
            BleLabelListHelper.Start();
            foreach (string entry in StationEntries())
            {
                // For an entry "ip|1002|EBS50|", f[3] is empty, so mac stays null.
                string[] f = entry.Split('|');
                // A malformed entry is logged and skipped. It stays in the saved list, because
                // nothing here rewrites the list.
                try
                {
                    var variant = Enum.Parse<EslBaseStationVariant>(f[2]);
                    // An unparsable IP leaves ip null, and it is passed on as null; only the
                    // EslConnect case in Create falls back to loopback.
                    IPAddress.TryParse(f[0], out IPAddress ip);
                    MAC_Address mac = f.Length > 3 && f[3].Length > 0 ? new MAC_Address(f[3]) : null;
                    // Create registers and starts the station without saving, so loading does not
                    // rewrite the list it is reading.
                    Create(ip, ushort.Parse(f[1]), variant, mac);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is BaseStationException)
                {
                    EslNetworkController.LogException("Base station list entry '" + entry + "': " + e.Message);
                }
            }
            StartLocalEbs50();
            BLE_Label.SetEslKeyResolver(EslKeysTableHelper.GetEslKey, mac => EslKeysTableHelper.GetEslKey(mac) != null);
            StartMqttBroker();
            if (Settings.Default.AutoBalancing)
                EslNetworkController.EnabledAutoBalancing(true, Settings.Default.AutoBalancingInt, Settings.Default.AutoBalancingTime, Config.LQI_threshold);
            // The first check runs one second after Start, then every second.
            _watchTimer = new Timer(_ => WatchReactivation(), null, 1000, 1000);
        }

        /// <summary>The broker of the MQTT gateways (G1/G3), null while MQTT is off.</summary>
        public static G1MqttBroker MqttBroker => _broker;

        /// <summary>Drops the broker connection and connects again with the Mqtt* settings (none when MQTT is off).</summary>
        public static void RestartMqttBroker()
        {
            if (_watchTimer != null)
                StartMqttBroker();
        }

        private static void StartMqttBroker()
        {
            // The old broker is disposed first. When MQTT is off or the host is blank, _broker
            // stays null.
            _broker?.Dispose();
            _broker = null;
            if (Settings.Default.MqttEnabled && !string.IsNullOrWhiteSpace(Settings.Default.MqttBrokerHost))
            {
                _broker = new G1MqttBroker(Settings.Default.MqttBrokerHost, Settings.Default.MqttBrokerPort, Settings.Default.MqttUsername,
                    Settings.Default.DecryptedMqttPassword, Settings.Default.MqttUseTls);
                // Gateways reported by the broker go only to EslNetworkController and are never
                // written to the saved list.
                _broker.GatewayDiscovered += (s, gw) => EslNetworkController.Add(gw);
                _broker.GatewayRemoved += (s, gw) => EslNetworkController.Remove(gw);
            }
        }

        internal static void Stop()
        {
            _watchTimer?.Dispose();
            _watchTimer = null;
            EslNetworkController.EnabledAutoBalancing(false, 24, DateTime.Today, Config.LQI_threshold);
            _broker?.Dispose();
            _broker = null;
            // Stations are removed and disposed but stay in the saved list, so the next Start
            // recreates them.
            foreach (var bs in EslNetworkController.BaseStations)
            {
                EslNetworkController.Remove(bs);
                bs.Dispose();
            }
            BleLabelListHelper.Stop();
            EslNetworkController.ClearLabels();
        }

        /// <summary>
        /// Adds a station and connects to it. Zigbee stations (EBS-30..50) are reached at ip:port
        /// (port 0: 1002); ESLConnect and the G1 gateway by their own classes. MQTT gateways are not
        /// added by hand: the broker reports them.
        /// </summary>
        public static void AddBaseStation(IPAddress ip, ushort port, EslBaseStationVariant variant, MAC_Address mac)
        {
            if (MqttGatewayModel.IsMqttGateway(variant))
                throw new BaseStationException("MQTT gateways are added by the broker", null);
            // Only EslConnect may have no IP; Create then uses loopback for it.
            if (ip == null && variant != EslBaseStationVariant.EslConnect)
                throw new BaseStationException("An IP address is required", null);
            // Create runs before saving, so a station whose construction or Start throws is never
            // saved.
            EslBaseStation bs = Create(ip, port, variant, mac);
            lock (_lock)
            {
                // Any entry with the same IP and port is dropped first, so adding a station again
                // replaces its entry. The entry uses bs.Port, the station's own port, not the
                // argument. A missing or invalid MAC is saved as an empty field.
                SaveEntries(StationEntries().Where(e => !IsStation(e, ip?.ToString(), bs.Port, null))
                    .Append(ip + "|" + bs.Port + "|" + variant + "|" + (mac?.IsValid == true ? mac.ToString() : "")));
            }
            EslController.LogMessage("Base station added: " + ip + ":" + bs.Port + " " + variant);
        }

        private static EslBaseStation Create(IPAddress ip, ushort port, EslBaseStationVariant variant, MAC_Address mac)
        {
            EslBaseStation bs = variant switch
            {
                EslBaseStationVariant.EslConnect => new EslConnect(ip ?? IPAddress.Loopback, port, mac),
                EslBaseStationVariant.G1_EBS => new G1BaseStation(ip, port, mac),
                _ => new EbsBaseStation(ip, mac, port, variant)
            };
            EslNetworkController.Add(bs);
            bs.Start();
            return bs;
        }

        public static void RemoveBaseStation(IPAddress ip)
        {
            EslBaseStation bs = EslNetworkController.FindBaseStation(ip);
            if (bs != null)
                RemoveBaseStation(bs);
            else
                Forget(ip?.ToString(), null, null);
        }

        public static void RemoveBaseStation(EslBaseStation bs)
        {
            if (bs == null)
                return;
            EslNetworkController.Remove(bs);
            bs.Dispose();
            // Forgets by IP and port or by MAC, so an entry that matches either one is removed.
            Forget(bs.IpAddress?.ToString(), bs.Port, bs.MAC);
            EslController.LogMessage("Base station removed: " + bs);
        }

        public static bool RemoveBaseStationByMac(MAC_Address mac)
        {
            EslBaseStation bs = EslNetworkController.FindBaseStation(mac);
            if (bs == null)
                return false;
            RemoveBaseStation(bs);
            return true;
        }

        /// <summary>Forgets the list entries of the station: its IP and port (any port when null) or its MAC.</summary>
        private static void Forget(string ip, ushort? port, MAC_Address mac)
        {
            lock (_lock)
            {
                SaveEntries(StationEntries().Where(e => !IsStation(e, ip, port, mac)));
            }
        }

        private static bool IsStation(string entry, string ip, ushort? port, MAC_Address mac)
        {
            string[] f = entry.Split('|');
            // With port null, "ip|1002|EBS50|" matches on the IP alone; with port 22 it matches
            // only through the MAC. f[0] is never null, so a null ip can match only by MAC.
            return f[0] == ip && (port == null || (f.Length > 1 && f[1] == port.ToString()))
                || mac != null && f.Length > 3 && f[3].Length > 0 && new MAC_Address(f[3]) == mac;
        }

        /// <summary>
        /// RemoveEmptyEntries makes a null or empty setting give no entries and skips stray ';'.
        /// </summary>
        private static string[] StationEntries() => (Settings.Default.BaseStationList ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);

        private static void SaveEntries(IEnumerable<string> entries)
        {
            Settings.Default.BaseStationList = string.Join(";", entries);
            SettingsManager.Save();
        }

        /// <summary>Adds the EBS-50 the server runs on to a discovery list when it is not there yet.</summary>
        public static void AddLocalEBS50ToList(ref List<EbsInfo> list)
        {
            var local = EslNetworkController.BaseStations.FirstOrDefault(EslNetworkController.IsLocalEbs50);
            // An entry with the same MAC is treated as a duplicate. If either MAC is missing, the
            // local station is added.
            if (local == null || list.Any(i => i.MAC != null && local.MAC != null && new MAC_Address(i.MAC) == local.MAC))
                return;
            list.Add(EbsInfo.FromBaseStation(local));
        }

        /// <summary>
        /// The radio of an EBS-50 is on a serial line named in the [radio] section of its
        /// configuration file ("tty").
        /// </summary>
        private static void StartLocalEbs50()
        {
            if (!EslNetworkController.RunsOnEbs50)
                return;
            string tty;
            using (var ini = new IniFile(Config.Ebs50M4ConfigFile))
                tty = ini.Get("radio", "tty");
            if (string.IsNullOrEmpty(tty))
                return;
            // The local radio is not saved to the list; each Start builds it again with loopback,
            // port 1002 and no MAC.
            var bs = new EbsBaseStation(tty, IPAddress.Loopback, null, 1002, EslBaseStationVariant.EBS50);
            EslNetworkController.Add(bs);
            bs.Start();
        }

        /// <summary>Raises ReactivationStateChanged when a station started or stopped reactivating.</summary>
        internal static void WatchReactivation()
        {
            bool changed = false;
            lock (_reactivating)
            {
                foreach (var bs in EslNetworkController.BaseStations)
                {
                    // A station seen for the first time reads as false.
                    _reactivating.TryGetValue(bs, out bool was);
                    if (was != bs.Reactivating)
                    {
                        _reactivating[bs] = bs.Reactivating;
                        changed = true;
                    }
                }
            }
            // The event is raised outside the lock, so handlers can call back into this class.
            if (changed)
                ReactivationStateChanged?.Invoke();
        }
    }
}
