using System.Net;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The work behind the REST API (Program.MainService). The last argument of an action,
    /// apiUser, is the user the action is logged for.
    /// </summary>
    public partial class EslService
    {
        #region Labels
        /// <summary>
        /// Makes the label send its RF test pattern: time periods on the channel, in the mode named
        /// or numbered as an RfTestMode (on_time/off_time for NO_MODULATION and PER). Param1..3 are
        /// time, channel and the mode's name.
        /// </summary>
        public EslServerApiObject RfTest(string mac, ushort time, byte channel, string mode, byte on_time, byte off_time, string apiUser)
        {
            var address = new MAC_Address(mac);
            if (!address.IsValid)
            {
                return new EslServerApiObject(ESL_ACTION.ESL_TEST, mac, "ERROR: Invalid MAC address supplied");
            }
            if (!Enum.TryParse(mode, true, out RfTestMode testMode) || !Enum.IsDefined(testMode) || testMode == RfTestMode.UNKNOWN)
            {
                return new EslServerApiObject(ESL_ACTION.ESL_TEST, mac, "ERROR: Unknown RF test mode '" + mode + "'");
            }
            if (!EslNetworkController.EslList.TryGetValue(address.Int64, out EslLabel label))
            {
                return new EslServerApiObject(ESL_ACTION.ESL_TEST, mac, $"ERROR: No ESL found with MAC '{mac}'");
            }
            EslController.LogUserAction(apiUser, "RF test " + address + ": " + testMode + ", channel " + channel + ", " + time + " periods");
            label.RequestRfTest(time, channel, testMode, on_time, off_time);
            return new EslServerApiObject(ESL_ACTION.ESL_TEST, mac, "OK", time, channel, testMode);
        }
        #endregion

        #region Base stations
        /// <summary>
        /// The connected base stations.
        /// </summary>
        public List<EbsInfo> GetBaseStations()
        {
            return EbsInfo.OutputEslBaseStationAsEbsInfo(EslNetworkController.BaseStations.Where(bs => bs.Connected).ToList());
        }

        /// <summary>
        /// The station with this MAC, or an empty EbsInfo (MAC null) when there is none.
        /// </summary>
        public EbsInfo GetEbsInfo(string mac)
        {
            EslBaseStation bs = Find(mac);
            return bs == null ? new EbsInfo() : EbsInfo.FromBaseStation(bs);
        }

        /// <summary>
        /// One field of GetEbsInfo, named in any case.
        /// </summary>
        public string GetEbsProperty(string mac, string property)
        {
            EslBaseStation bs = Find(mac) ?? throw new ArgumentException(NotFound(mac));
            PropertyInfo field = typeof(EbsInfo).GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new ArgumentException("ERROR: Unknown property '" + property + "'");
            return field.GetValue(EbsInfo.FromBaseStation(bs))?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The stations the server knows, connected or not; none is added or removed. With reset,
        /// the Zigbee stations not connected are restarted, so they try to connect again at once.
        /// </summary>
        public List<EbsInfo> DiscoverEbs(string apiUser, bool reset)
        {
            List<EslBaseStation> stations = EslNetworkController.BaseStations;
            if (reset)
            {
                foreach (EbsBaseStation bs in stations.OfType<EbsBaseStation>().Where(bs => !bs.Connected))
                {
                    EslController.LogUserAction(apiUser, bs, "Discover: restart inactive");
                    bs.Stop();
                    bs.Start();
                }
            }
            return EbsInfo.OutputEslBaseStationAsEbsInfo(stations);
        }

        /// <summary>
        /// The connected stations, one entry per MAC.
        /// </summary>
        public List<EbsInfo> SingularDiscoverBaseStations(string apiUser)
        {
            return GetBaseStations().GroupBy(i => i.MAC ?? i.IP).Select(g => g.First()).ToList();
        }

        /// <summary>
        /// Connects the station at ip:port; a station already known by its MAC or IP is reset instead.
        /// </summary>
        public EslServerApiObject AddEbs(string mac, string ip, string port, string variant, string apiUser)
        {
            var result = new EslServerApiObject(ESL_ACTION.EBS_ADD, mac, "OK", ip, port, variant);
            try
            {
                if (!IPAddress.TryParse(ip, out IPAddress address))
                {
                    result.Result = "ERROR: Invalid IP address supplied";
                    return result;
                }
                var macAddress = new MAC_Address(mac);
                EslBaseStation known = Find(mac) ?? EslNetworkController.FindBaseStation(address);
                if (known != null)
                {
                    EslController.LogUserAction(apiUser, known, "Reset inactive; ADD (API v1)");
                    known.SendReset();
                    return result;
                }
                EslController.LogUserAction(apiUser, "EBS ADD " + ip + ":" + port + " " + variant + " (API v1)");
                EbsController.AddBaseStation(address, ushort.Parse(port), Enum.Parse<EslBaseStationVariant>(variant), macAddress.IsValid ? macAddress : null);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is BaseStationException)
            {
                result.Result = "ERROR: " + e.Message;
            }
            return result;
        }

        public EslServerApiObject ResetEbs(string mac, string apiUser)
        {
            EslBaseStation bs = Find(mac);
            if (bs == null)
            {
                return new EslServerApiObject(ESL_ACTION.EBS_PROPERTIES, mac, NotFound(mac), "RESET");
            }
            EslController.LogUserAction(apiUser, bs, "RESET");
            bs.SendReset();
            return new EslServerApiObject(ESL_ACTION.EBS_PROPERTIES, mac, "OK", "RESET");
        }

        /// <summary>
        /// Starts a firmware update from a file uploaded earlier (UploadFile keeps them in the
        /// Uploads folder); progress is read from the station.
        /// </summary>
        public EslServerApiObject EbsFirmwareUpdate(string mac, string filename, string apiUser)
        {
            EslBaseStation bs = Find(mac);
            if (bs == null)
            {
                return new EslServerApiObject(ESL_ACTION.EBS_FIRMWARE_UPDATE, mac, NotFound(mac), filename);
            }
            string path = Path.Combine(Settings.GetTempPath(), "Uploads", Path.GetFileName(filename ?? string.Empty));
            if (!File.Exists(path))
            {
                return new EslServerApiObject(ESL_ACTION.EBS_FIRMWARE_UPDATE, mac, "ERROR: " + Strings.FileNotFound, filename);
            }
            EslController.LogUserAction(apiUser, bs, "Firmware update, file " + filename);
            string version = bs.BeginFirmwareUpdate(path, (p, state, progress) => { });
            if (version == null && Path.GetExtension(path).Equals(".hex", StringComparison.OrdinalIgnoreCase))
            {
                return new EslServerApiObject(ESL_ACTION.EBS_FIRMWARE_UPDATE, mac, "ERROR: " + Strings.InvalidFile, filename);
            }
            return new EslServerApiObject(ESL_ACTION.EBS_FIRMWARE_UPDATE, mac, "OK: Firmware update started", filename, version);
        }

        /// <summary>
        /// Makes the labels of the station that lost it look for a station again for time minutes;
        /// Param1 is the number of labels the station reports.
        /// </summary>
        public EslServerApiObject ReactivateStart(string mac, string time, string apiUser)
        {
            if (!int.TryParse(time, out int minutes))
            {
                return new EslServerApiObject(ESL_ACTION.REACTIVATE_START, mac, "ERROR: Invalid time '" + time + "'");
            }
            return Reactivate(ESL_ACTION.REACTIVATE_START, mac, true, minutes, apiUser);
        }

        public EslServerApiObject ReactivateStop(string mac, string apiUser)
        {
            return Reactivate(ESL_ACTION.REACTIVATE_STOP, mac, false, 0, apiUser);
        }

        private EslServerApiObject Reactivate(ESL_ACTION action, string mac, bool enable, int minutes, string apiUser)
        {
            EslBaseStation bs = Find(mac);
            if (bs == null)
            {
                return new EslServerApiObject(action, mac, NotFound(mac));
            }
            EslController.LogUserAction(apiUser, bs, action + (enable ? " " + minutes : ""));
            int count = bs.ReactivateESLs(enable, minutes);
            if (count >= 0)
            {
                bs.Reactivating = enable;
                EbsController.WatchReactivation();
            }
            return count < 0
                ? new EslServerApiObject(action, mac, "ERROR: The base station did not answer or its firmware is too old (" + count + ")")
                : new EslServerApiObject(action, mac, "OK", count);
        }

        /// <summary>
        /// Starts a balancing pass (EslNetworkController.Balance) in the background.
        /// </summary>
        public EslServerApiObject BalanceEsls(string apiUser)
        {
            EslController.LogUserAction(apiUser, "BALANCE_ESLS");
            Task.Run(() => EslNetworkController.Balance(Config.LQI_threshold));
            return new EslServerApiObject(ESL_ACTION.BALANCE_ESLS, null, "OK: Balancing started");
        }

        /// <summary>
        /// Asks every connected Zigbee station to report its labels again; Param1 is the number of
        /// stations asked.
        /// </summary>
        public EslServerApiObject RefreshEsls(string apiUser)
        {
            EslController.LogUserAction(apiUser, "REFRESH_ESLS");
            List<EbsBaseStation> stations = EslNetworkController.BaseStations.OfType<EbsBaseStation>().Where(bs => bs.Connected).ToList();
            stations.ForEach(bs => bs.RequestEslList());
            return new EslServerApiObject(ESL_ACTION.REFRESH_ESLS, null, "OK", stations.Count);
        }

        /// <summary>
        /// Sets one setting of a station by its EbsInfo name (LOCAL_NAME, CHANNEL, LANID and PANID
        /// in hex, DYNAMIC_POLL_INT, RADIO_TUNING_SE_RANGE), or runs the station action named by an
        /// ESL_ACTION. The station takes a setting when it answers.
        /// </summary>
        public ActionResult<EslServerApiObject> SetEbsProperty(string mac, string property, string param1, string apiUser)
        {
            var result = new EslServerApiObject { Action = property?.ToUpperInvariant(), MAC = mac, Result = "OK", Param1 = param1 };
            EslBaseStation bs = Find(mac);
            if (bs == null)
            {
                result.Result = NotFound(mac);
                return new NotFoundObjectResult(result);
            }
            try
            {
                switch (result.Action)
                {
                    case "LOCAL_NAME":
                        bs.Name = param1 ?? string.Empty;
                        break;
                    case "CHANNEL":
                    case nameof(ESL_ACTION.SET_EBS_CHANNEL):
                        bs.Channel = ushort.Parse(param1);
                        break;
                    case "LANID":
                        bs.LanId = Convert.ToUInt16(param1, 16);
                        break;
                    case "PANID":
                        bs.PanId = Convert.ToUInt16(param1, 16);
                        break;
                    case "DYNAMIC_POLL_INT":
                        bs.DynamicPollIntervals = bool.Parse(param1);
                        break;
                    case "RADIO_TUNING_SE_RANGE":
                        bs.RadioTuning_SERange = bool.Parse(param1);
                        break;
                    case nameof(ESL_ACTION.SYNC_ESLS):
                    case nameof(ESL_ACTION.REFRESH_ESLS):
                        (bs as EbsBaseStation)?.RequestEslList();
                        break;
                    case nameof(ESL_ACTION.EBS_REMOVE):
                        EbsController.RemoveBaseStation(bs);
                        break;
                    case nameof(ESL_ACTION.REACTIVATE_START):
                        return ReactivateStart(mac, param1, apiUser);
                    case nameof(ESL_ACTION.REACTIVATE_STOP):
                        return ReactivateStop(mac, apiUser);
                    case nameof(ESL_ACTION.EBS_FIRMWARE_UPDATE):
                        return EbsFirmwareUpdate(mac, param1, apiUser);
                    case nameof(ESL_ACTION.BALANCE_ESLS):
                        return BalanceEsls(apiUser);
                    default:
                        result.Result = "ERROR: Unknown property '" + property + "'";
                        return new BadRequestObjectResult(result);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is BaseStationException)
            {
                result.Result = "ERROR: " + e.Message;
                return new BadRequestObjectResult(result);
            }
            EslController.LogUserAction(apiUser, bs, "SET " + result.Action + (param1 == null ? "" : " " + param1));
            return result;
        }

        private static EslBaseStation Find(string mac)
        {
            var address = new MAC_Address(mac);
            return address.IsValid ? EslNetworkController.FindBaseStation(address) : null;
        }

        private static string NotFound(string mac) => $"ERROR: No Base Station found with MAC '{mac}'";
        #endregion
    }
}
