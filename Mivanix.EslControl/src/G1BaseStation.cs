/*
 * Tracks electronic shelf labels reported by a G1 gateway over MQTT and turns them into
 * association, poll, image-update, command and firmware events for a controller. The constructor
 * subscribes to the MQTT client's status and response messages. Status advertisements create or
 * refresh BLE_Label entries in _LabelList, keyed by the MAC's Int64. Response messages mark the
 * first listed label's image update as completed or failed. Start runs a 3-second timer that
 * copies the list under its lock, then raises timeout and disassociation events outside the lock;
 * a disconnect through OnBaseStationConnectionEvent disassociates every label before listeners are
 * told.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Several EslBaseStation members here return fixed values, and the events with empty
    /// add/remove accessors drop their subscribers, so their handlers never run.
    /// </summary>
    public class G1BaseStation : EslBaseStation, IDisposable, IComparable
    {
        /// <summary>
        /// Changed only through OnBaseStationConnectionEvent, which ignores calls that would not
        /// change it.
        /// </summary>
        public bool Connected { get; private set; } = false;
        public int HeapMemoryLeft { get; } = 0;
        /// <summary>
        /// Created by Start and disposed by Stop; its callback is CheckForEslTimeout.
        /// </summary>
        private System.Threading.Timer TimeoutCheckTimer;
        /// <summary>
        /// GetStats hands out this same array instance rather than a copy.
        /// </summary>
        private string[] s = new string[5];
        /// <summary>
        /// Separate from the explicit EslBaseStation.StopThreads property further down, which has
        /// its own storage, so setting one does not change the other.
        /// </summary>
        internal bool StopThreads = false;

        /// <summary>
        /// Last text passed to LogException; a repeat of it is logged as a plain message, and a
        /// successful connect clears it.
        /// </summary>
        private string LastException;

        private MQTT_G1_Client _mqttClient;

        public ushort Port { get; set; } = 22;
        public EslVariant FirmwareVariantLoaded { get; } = new EslVariant(EslVariant.UNKNOWN);

        public string LoadedFirmwareVersion { get; } = "";
        public EslLoadVars EslLoadConfig { get; set; } = null;
        public EslBaseStationVariant Variant { get; set; } = EslBaseStationVariant.G1_EBS;
        public string FirmwareUpdateStatus { get; set; } = "Not supported";
        public int FirmwareUpdateProgress { get; set; } = 1;
        public bool EnergyScanning { get; set; } = false;
        public bool Reactivating { get; set; } = false;
        public bool ExternallyConnected { get; set; } = false;

        public IPAddress IpAddress { get; set; }
        public IPAddress LocalIpAddress { get; set; }

        /// <summary>
        /// Every add, remove or enumeration takes this object's monitor; events are raised from
        /// copies made outside the lock so handlers can reach the list again.
        /// </summary>
        internal readonly SortedList<ulong, BLE_Label> _LabelList = new SortedList<ulong, BLE_Label>(100);

        /// <summary>
        /// Throws BaseStationException before anything else when ip is null; port is both stored
        /// and passed to the MQTT client.
        /// </summary>
        public G1BaseStation(IPAddress ip, ushort port, MAC_Address mac) : base()
        {
            IpAddress = ip ?? throw new BaseStationException("Base station not found", this);
            Port = port;
            Connected = false;
            Version = "0.0";

            try
            {
                // With no mac given, the host's own interface address is used; if that lookup
                // throws, MAC stays unset and Name is skipped too, since both assignments share
                // this try.
                MAC = mac ?? new MAC_Address(GetMacAddress());
                Name = "G1_EBS";
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error retrieving MAC address: " + e.Message);
            }

            // The handlers are attached here, so messages can reach the label list as soon as the
            // client delivers them, even before Start runs the timeout timer.
            _mqttClient = new MQTT_G1_Client(ip.ToString(), port, "", "");
            _mqttClient.GatewayStatusMessageReceived += HandleGatewayStatusMessageReceived;
            _mqttClient.GatewayResponseMessageReceived += HandleGatewayResponseMessageReceived;
        }

        /// <summary>
        /// Runs once per gateway status message and handles each advertisement in it separately; a
        /// null message or advertisement list does nothing.
        /// </summary>
        private void HandleGatewayStatusMessageReceived(object? sender, GatewayStatusMessageReceivedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("G1BaseStation received a GatewayStatusMessage.");

            // Check if the message has Advertisements
            if (e.Message != null && e.Message.Advertisements != null)
            {
                // Iterate through each Advertisement
                foreach (Advertisement adv in e.Message.Advertisements)
                {
                    MAC_Address macAddress = new MAC_Address(adv.Mac);
                    var rssi = adv.Rssi;
                    var imageId = (int?)null;
                    var battery = 100;
                    // The address-based lookup comes first; an InfoV3 advertisement may replace it
                    // only while it is still UNKNOWN.
                    var screenType = EslNetworkController.EslVariantByAddress(macAddress);

                    // Check if the Advertisement is a DsAdvertisement
                    if (adv is DsAdvertisement dsAdv)
                    {
                        imageId = dsAdv.ImgId;
                    }
                    else if (adv is InfoV3Advertisement infoAdv)
                    {
                        battery = infoAdv.Battery;

                        // Screen is read as hex, so "1A" gives variant 26; text that does not
                        // parse, or parses to 0, leaves the screen type unchanged.
                        if (screenType == EslVariant.UNKNOWN && int.TryParse(infoAdv.Screen, System.Globalization.NumberStyles.HexNumber, null, out var variant) && variant != 0)
                        {
                            screenType = new EslVariant(variant);
                        }
                    }
                    else if (adv is IbAdvertisement ibAdv)
                    {
                        System.Diagnostics.Trace.WriteLine("IB Advertisement: " + ibAdv.Mac);
                    }
                    else
                    {
                        // Advertisement types other than the three above do not create or refresh
                        // any label.
                        continue;
                    }

                    // Maps RSSI onto 0..255 and truncates: -100 or lower gives 0, -50 gives 127,
                    // and any value whose product exceeds 255 is clamped to 255.
                    int LQI = (int)Math.Max(0, Math.Min(255, (rssi + 100) * 2.55));
                    // A new label is only built here; it enters _LabelList later, through
                    // OnAssociateEvent. This lookup runs without the list's lock.
                    var label = _LabelList.ContainsKey(macAddress.Int64) ? _LabelList[macAddress.Int64] : new BLE_Label(this, macAddress, screenType);

                    label.LastPoll = DateTime.UtcNow;
                    label.LastInfo = DateTime.UtcNow;
                    label.GateWayId = e.Message.GatewayId;

                    label.Statuses.LQI = LQI;

                    // The cast through ushort keeps only the low 16 bits of the image id.
                    if (imageId != null)
                        label.ImageId = (int)(ushort)imageId;

                    // Only InfoV3 advertisements carry a battery level; all other accepted types
                    // report the default of 100.
                    label.Statuses.BatteryStatus = Battery.GetBatteryStatus(battery);

                    // An unknown MAC becomes an association, which adds the label; a known MAC
                    // becomes a poll on the stored instance.
                    if (!_LabelList.ContainsKey(macAddress.Int64))
                        OnAssociateEvent(label);
                    else
                        OnPollEvent(label);

                }
            }
        }

        /// <summary>
        /// Only the first key in payload.details is looked at. Its error value decides the outcome:
        /// 0 gives IMAGE_UPDATE_COMPLETED, anything else gives IMAGE_UPDATE_FAILED. A MAC that is
        /// not in the list is ignored.
        /// </summary>
        private void HandleGatewayResponseMessageReceived(object? sender, GatewayResponseMessageReceivedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("G1BaseStation received a GatewayResponseMessage.");

            // Log general response information
            if (e.Message != null)
            {
                System.Diagnostics.Trace.WriteLine($"Action: {e.Message.action}, ReqId: {e.Message.req_id}, Version: {e.Message.version}, Method: {e.Message.method}");

                if (e.Message.payload?.details?.Count > 0)
                {
                    // Get the first key in the dictionary
                    string firstKey = e.Message.payload.details.Keys.First();
                    var mac_address = new MAC_Address(firstKey);

                    // Check if the LabelList contains the MAC address from the firstKey
                    if (_LabelList.ContainsKey(mac_address.Int64))
                    {
                        // Get the label associated with the MAC address
                        var label = _LabelList[mac_address.Int64];

                        // Check if the error value for the first key is 0 (no error), if not, set the label's status to ImageUpdateFailed
                        label.StatusUpdateEvent(e.Message.payload?.details[firstKey].error == 0 ? EslStatus.IMAGE_UPDATE_COMPLETED : EslStatus.IMAGE_UPDATE_FAILED, 0);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("No keys found in the Details dictionary.");
                }
            }
        }

        /// <summary>
        /// Serializes with default System.Text.Json options; serialization and publish exceptions
        /// are caught and traced only, so the returned task completes normally either way.
        /// </summary>
        public async Task PublishJsonImageAsync(string topic, G1PublishJson eslImage)
        {
            try
            {
                // Serialize the payload object to JSON
                string jsonPayload = JsonSerializer.Serialize(eslImage);

                // Publish the JSON string to the MQTT topic
                await _mqttClient.PublishAsync(topic, jsonPayload);
            }
            catch (JsonException jsonEx)
            {
                System.Diagnostics.Trace.WriteLine("Error serializing payload to JSON: " + jsonEx.Message);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error publishing JSON message: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes the physical address of the first interface reported as Up and inserts colons, so
        /// "001122AABBCC" becomes "00:11:22:AA:BB:CC"; an address shorter than 12 hex digits makes
        /// Substring throw.
        /// </summary>
        private string GetMacAddress()
        {
            StringBuilder retVal = new StringBuilder();
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus == OperationalStatus.Up)
                {
                    retVal.Append(n.GetPhysicalAddress().ToString());
                    break;
                }
            }
            string strIn = retVal.ToString();
            return string.Format("{0}:{1}:{2}:{3}:{4}:{5}", strIn.Substring(0, 2), strIn.Substring(2, 2), strIn.Substring(4, 2), strIn.Substring(6, 2), strIn.Substring(8, 2), strIn.Substring(10, 2));
        }

        public delegate void UploadCompleteDelegate(string path, EslLabel esl);
        public event UploadCompleteDelegate UploadCompleteEvent;

        /// <summary>
        /// Raises UploadCompleteEvent with the given path and label when it has subscribers.
        /// </summary>
        internal void UploadComplete(string path, EslLabel esl)
        {
            UploadCompleteEvent?.Invoke(path, esl);
        }

        /// <summary>
        /// The timer first fires after 3000 ms and then every 3000 ms. If setup throws, SendReset
        /// forces the disconnected state before the error is logged.
        /// </summary>
        public void Start()
        {
            try
            {
                StopThreads = false;
                TimeoutCheckTimer = new System.Threading.Timer(CheckForEslTimeout, this, 3000, 3000);

                OnBaseStationConnectionEvent(true);
            }
            catch (Exception e)
            {
                SendReset();
                LogException("G1_EBS Start: " + e.Message);
            }
        }

        /// <summary>
        /// Logs the request and returns null without starting any update.
        /// </summary>
        public string BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress)
        {
            EslNetworkController.LogMessage(this, "BeginFirmwareUpdate(" + name + ") NOT SUPPORTED");
            return null;
        }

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

        public ushort? Channel
        {
            get; set;
        }

        /// <summary>
        /// Read without taking the list's lock.
        /// </summary>
        public int Count
        {
            get
            {
                return _LabelList.Count;
            }
        }

        public void Purge()
        {
            EslNetworkController.LogMessage(this, "Purge()");
            Purge(null);
        }

        internal void Purge(EslLabel esl)
        {
        }

        /// <summary>
        /// Adds the label under the lock if its MAC key is new and sets ASSOCIATED; a key already
        /// present, even one held by a different instance, keeps the stored entry and sets POLLING.
        /// Returns true only when this call added it.
        /// </summary>
        internal bool UpdateLabelList(BLE_Label e)
        {
            try
            {
                Monitor.Enter(_LabelList);
                if (!_LabelList.ContainsKey(e.MAC.Int64))
                {
                    // not present so add
                    _LabelList.Add(e.MAC.Int64, e);
                    e.Status = EslStatus.ASSOCIATED; // Associated event
                }
                else
                {
                    e.Status = EslStatus.POLLING;
                }
            }
            finally
            {
                Monitor.Exit(_LabelList);
            }

            return (e.Status == EslStatus.ASSOCIATED);
        }

        /// <summary>
        /// The event is raised only if this call inserted the label, so a duplicate association
        /// sets POLLING and stays silent.
        /// </summary>
        internal void OnAssociateEvent(BLE_Label e)
        {
            EslNetworkController.LogMessage(e, "OnAssociateEvent()");

            // notify controller of association
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                Associated = true
            };

            if (UpdateLabelList(e))
            {
                EslAssociateEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Lookup is by value, not by key, and the lock is taken as in UpdateLabelList.
        /// </summary>
        internal void RemoveFromLabelList(BLE_Label e)
        {
            // IndexOfValue searches linearly, so removal costs grow with the list; a label that is
            // not present is left alone.
            lock (_LabelList)
            {
                if (_LabelList.ContainsValue(e))
                {
                    _LabelList.RemoveAt(_LabelList.IndexOfValue(e));
                }
            }
        }

        /// <summary>
        /// Removes the label first, so DisassociateAllLabels can finish. Pending firmware or busy
        /// image work is then reported as failed, and the status becomes DISASSOCIATED unless it
        /// already records deactivation, an address change or reactivation.
        /// </summary>
        internal void OnDisassociateEvent(BLE_Label e)
        {
            RemoveFromLabelList(e);

            if (e.IsFirmwareDirty)
            {
                OnEslFirmwareUpdateError(e, EslCmdError.SOFTWARE_UPDATE_ERROR);
            }

            if (e.IsBusy)
            {
                OnImageUpdateError(e, EslCmdError.UNKNOWN, null);
            }

            if (e.Status != EslStatus.DEACTIVATED && e.Status != EslStatus.ADDRESS_CHANGED && e.Status != EslStatus.REACTIVATED)
                e.Status = EslStatus.DISASSOCIATED;

            // notify controller of disassociation
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                Disassociated = true
            };

            EslAssociateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// UpdateLabelList may add an unseen label and set ASSOCIATED; the assignment below
        /// overrides that with POLLING before the poll event is raised.
        /// </summary>
        internal void OnPollEvent(BLE_Label e)
        {
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                PollReceived = true
            };

            e.Status = EslStatus.POLLING;

            EslPollEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Raised on EslAssociateEvent with both PollTimeout and Disassociated set.
        /// CheckForEslTimeout then disassociates the same label, so listeners receive a second,
        /// plain disassociation.
        /// </summary>
        private void OnPollTimeOut(BLE_Label e)
        {
            EslNetworkController.LogMessage(e, "OnPollTimeOut()");
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                PollTimeout = true,
                Disassociated = true
            };

            e.Status = EslStatus.POLL_TIMEOUT;
            EslAssociateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Reported on EslCommandEvent; the caller clears WaitResponse afterwards.
        /// </summary>
        private void OnCommandTimeout(BLE_Label e)
        {
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                CommandTimeout = true
            };

            e.Status = EslStatus.COMMAND_TIMEOUT;
            EslCommandEvent?.Invoke(this, args);
        }

        /// <summary>
        /// WaitResponse is cleared before the event is raised, so the timeout check will not report
        /// this command again.
        /// </summary>
        internal void OnImageUpdateError(BLE_Label esl, EslCmdError error, byte[] data)
        {
            esl.Status = EslStatus.IMAGE_UPDATE_FAILED;
            EslEventArgs args = new EslEventArgs
            {
                esl = esl,
                error = error,
                data = data,
                ImageUpdateFailed = true
            };

            esl.WaitResponse = EslCmdFlag.None;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// With no firmware-update subscriber, the failure is written to the exception log instead.
        /// </summary>
        internal void OnEslFirmwareUpdateError(EslLabel esl, EslCmdError error)
        {
            EslEventArgs args = new EslEventArgs
            {
                FirmwareUpdateFailed = true,
                esl = esl,
                error = error
            };

            esl.Status = EslStatus.FIRMWARE_UPDATE_FAILED;

            if (EslFirmwareUpdateEvent != null)
            {
                EslFirmwareUpdateEvent(this, args);
            }
            else
            {
                EslNetworkController.LogException(esl, "OnEslFirmwareUpdateError(" + error.ToString() + ")");
            }
        }

        internal void OnEslFirmwareUpdateQueued(EslLabel esl)
        {
            EslNetworkController.LogMessage(esl, "OnEslFirmwareUpdateQueued()");

            EslEventArgs args = new EslEventArgs
            {
                FirmwareUpdateQueued = true,
                esl = esl
            };

            esl.Status = EslStatus.FIRMWARE_UPDATE_STARTED;
            EslFirmwareUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// May re-add the label to the list before marking it FIRMWARE_UPDATE_COMPLETED.
        /// </summary>
        internal void OnEslFirmwareUpdateCompleteEvent(BLE_Label e)
        {
            EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateCompleteEvent()");
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                FirmwareUpdateCompleted = true,
                FirmwareUpdateQueued = false
            };

            e.Status = EslStatus.FIRMWARE_UPDATE_COMPLETED;

            if (EslFirmwareUpdateEvent != null)
            {
                EslFirmwareUpdateEvent(this, args);
            }
        }

        internal void OnImageUpdateCompleteEvent(BLE_Label e)
        {
            UpdateLabelList(e);

            // The data byte holds the low seven bits of ImageId, so ImageId 0x85 is reported as
            // 0x05.
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                ImageUpdateCompleted = true,
                data = new byte[] { (byte)(e?.ImageId & 0x7F ?? 0x1) },
            };

            e.Status = EslStatus.IMAGE_UPDATE_COMPLETED;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Subscriptions are discarded, so no reset handler ever runs.
        /// </summary>
        public event EslNetworkController.BaseStationResetDelegate BaseStationResetEvent
        {
            add { }
            remove { }
        }

        public event EslNetworkController.BaseStationTimeoutDelegate BaseStationTimeoutEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslImageUpdateRequestEvent;

        internal void OnImageUpdateRequestEvent(EslEventArgs args)
        {
            EslImageUpdateRequestEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Disconnecting disassociates all labels before the connection event fires, so listeners
        /// see an empty list. Connecting clears LastException so the next error is logged as an
        /// exception again.
        /// </summary>
        internal void OnBaseStationConnectionEvent(bool connected)
        {
            if (Connected == connected)
                return;

            Connected = connected;

            if (connected)
            {
                LastException = null;
            }
            else
            {
                DisassociateAllLabels();
            }

            BaseStationConnectionEvent?.Invoke(new EbsEventArgs { ebs = this, Connected = connected });
        }

        /// <summary>
        /// Identical consecutive messages go to the exception log once; repeats are logged as
        /// ordinary messages.
        /// </summary>
        private void LogException(string Exception)
        {
            if (LastException == null || !LastException.Equals(Exception))
            {
                EslNetworkController.LogException(this, "G1: " + Exception);
                LastException = Exception;
            }
            else
            {
                EslNetworkController.LogMessage(this, "G1: " + Exception);
            }
        }

        public event EslNetworkController.BaseStationConnectionDelegate BaseStationConnectionEvent;
        public event EslNetworkController.BaseStationCommandDelegate BaseStationCommandEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslAssociateEvent;
        public event EventHandler<EslEventArgs> EslPollEvent;
        public event EventHandler<EslEventArgs> EslReactivateEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslInputEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslCommandEvent;
        public event EventHandler<EslEventArgs> EslRfTestEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslFirmwareUpdateEvent;
        public event EventHandler<EslEventArgs> EslErrorEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslImageUpdateEvent;

        public string[] GetStats()
        {
            return s;
        }

        public MAC_Address MAC { get; set; }

        public void SetMac(MAC_Address mac)
        {

        }

        public string Name { get; set; }
        public ushort? PanId { get; set; }
        public ushort? LanId { get; set; }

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
        /// Marks the station disconnected, which disassociates every label, then logs the reset.
        /// </summary>
        public void SendReset()
        {
            OnBaseStationConnectionEvent(false);
            OnBaseSationResetEvent();
        }

        /// <summary>
        /// Disposing the timer stops future callbacks, although one already running may still
        /// finish; Start creates a new timer.
        /// </summary>
        public void Stop()
        {
            if (TimeoutCheckTimer != null)
                TimeoutCheckTimer.Dispose();

            StopThreads = true;
            OnBaseStationConnectionEvent(false);
        }

        /// <summary>
        /// Copies the labels under the lock and disassociates them outside it. The outer loop
        /// repeats while labels remain, which covers labels added by handlers in the meantime.
        /// </summary>
        public void DisassociateAllLabels()
        {
            while (Count > 0)
            {
                var labelList = new List<EslLabel>();

                try
                {
                    Monitor.Enter(_LabelList);
                    foreach (var label in _LabelList)
                    {
                        labelList.Add(label.Value);
                    }
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }

                foreach (var label in labelList)
                {
                    OnDisassociateEvent((BLE_Label)label);
                }

                labelList.Clear();
            }
        }

        public bool? DynamicPollIntervals { get; set; }
        public bool? RadioTuning_SERange { get; set; }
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
            return IpAddress.ToString();
        }

        public string VariantAsText
        {
            get
            {
                return Variant.ToString();
            }
        }

        /// <summary>
        /// Explicit interface implementation with its own storage, separate from the internal
        /// StopThreads field.
        /// </summary>
        bool EslBaseStation.StopThreads { get; set; }

        /// <summary>
        /// Timer callback. It works on a copy of the list, so events and removals can take the lock
        /// freely. An exception for one label is logged, and checking continues with the next.
        /// </summary>
        private void CheckForEslTimeout(object state)
        {
            var expiredLabels = new List<BLE_Label>();
            var labelCopies = new Dictionary<ulong, BLE_Label>();

            try
            {
                Monitor.Enter(_LabelList);
                foreach (var label in _LabelList)
                {
                    labelCopies.Add(label.Key, label.Value);
                }
            }
            finally
            {
                Monitor.Exit(_LabelList);
            }

            foreach (var label in labelCopies.Values)
            {
                try
                {
                    // A label is expired when its status is DISASSOCIATED, DEACTIVATED,
                    // ADDRESS_CHANGED or REACTIVATED; all other statuses fall through to the poll
                    // check.
                    if (!(label.Status != EslStatus.DISASSOCIATED && label.Status != EslStatus.DEACTIVATED && label.Status != EslStatus.ADDRESS_CHANGED) || label.Status == EslStatus.REACTIVATED)
                    {
                        expiredLabels.Add(label);
                    }
                    else if (label.Status != EslStatus.POLL_TIMEOUT)
                    {
                        // A label last polled 5 minutes 2 seconds ago times out on the next tick;
                        // one already in POLL_TIMEOUT is not reported again.
                        if (DateTime.UtcNow - label.LastPoll > TimeSpan.FromMinutes(5))
                        {
                            label.Status = EslStatus.POLL_TIMEOUT;
                            OnPollTimeOut(label);
                            expiredLabels.Add(label);
                        }
                    }
                    
                    // The command check runs even for labels just queued for expiry, using the
                    // same 5-minute limit measured from CmdStart.
                    if (label.WaitResponse != EslCmdFlag.None)
                    {
                        if (DateTime.UtcNow - label.CmdStart > TimeSpan.FromMinutes(5))
                        {
                            if (label.IsBusy)
                            {
                                label.Status = EslStatus.COMMAND_TIMEOUT;
                                OnImageUpdateError(label, EslCmdError.TIMEOUT_ERROR, null);

                                // OnImageUpdateError has already cleared WaitResponse, so the
                                // generic command-timeout path is skipped for busy labels.
                                continue;
                            }

                            label.Status = EslStatus.COMMAND_TIMEOUT;
                            OnCommandTimeout(label);
                            label.WaitResponse = EslCmdFlag.None;
                        }
                    }
                }
                catch (Exception e)
                {
                    EslNetworkController.LogMessage(this, "G1_EBS timeout check: " + e.Message);
                }
            }

            // Disassociation happens only after the whole copy has been checked, so removals never
            // disturb the loop above.
            if (expiredLabels.Count > 0)
            {
                foreach (var label in expiredLabels)
                {
                    OnDisassociateEvent(label);
                }
            }

            expiredLabels.Clear();
        }

        private void OnBaseSationResetEvent()
        {
            EslNetworkController.LogMessage(this, "BaseSation Reset Event");
        }

        /// <summary>
        /// Stop is called only while Connected is true.
        /// </summary>
        public virtual void Dispose()
        {
            if (Connected)
                Stop();
        }

        public int CompareTo(object bs)
        {
            return IpAddress.ToString().CompareTo(((EslBaseStation)bs).IpAddress.ToString());
        }

    }
}
