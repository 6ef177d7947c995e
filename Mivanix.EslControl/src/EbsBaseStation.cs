/*
 * Drives one base station link: commands go into txQueue, and ESLCommThread writes them to the
 * serial or TCP transport in comm. The same thread reads framed packets, checks their CRC16 and
 * passes label packets and non-acknowledge station replies through rxQueue to RxEventThread. That
 * thread calls HandleBaseStationCommand, which updates cached settings, creates label objects and
 * raises events. Property getters return cached values; setters and Get methods only queue a
 * query, and the cache changes when the reply is handled. PingTimer polls for missing settings
 * every second, and AutoReconnectTimer restarts the link after a reset. Start must run before
 * commands can flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Threading.Timer;

namespace Mivanix.EslControl
{
    // Base station object
    internal class EbsBaseStation : EslBaseStation, IDisposable, IComparable
    {
        /// <summary>
        /// PingTimer ticks every PING_CHECK ms, so PingBaseStation counts down in seconds. Any
        /// packet received while connected with all settings known puts the countdown back to 30,
        /// so the settings query in PingCallback only goes out after 30 silent seconds.
        /// </summary>
        private static int PING_INTERVAL = 30;
        /// <summary>
        /// Used three ways: the period of PingTimer, the delay before sending resumes after a
        /// BUFFER_ERROR reply, and the pause between closing and reopening a dropped transport in
        /// ESLCommThread_DoWork.
        /// </summary>
        const int PING_CHECK = 1000;
        /// <summary>
        /// How long, in milliseconds, SendAndWaitForResponse, BaseStationFirmwareUpdate and
        /// SendActivationCommand wait for a matching reply before giving up.
        /// </summary>
        const int ResponseTimeout = 2500;
        /// <summary>
        /// Poll interval assumed by the rate estimates when a label reports none. It also serves as
        /// the firmware-update parallel limit for EBS50 in MAX_FIRMWAREUPDATECOUNT.
        /// </summary>
        const int DEFAULT_POLL_INTERVAL = 20;

        /// <summary>
        /// Created once, on the first true assignment, so setting EnergyScanning to true again does
        /// not attach a second Elapsed handler to EnergyScanTimer.
        /// </summary>
        private ElapsedEventHandler EnergyScanHandler;
        public EslBaseStationVariant Variant { get; set; }
        public string VariantAsText { get => Variant.ToString(); }
        /// <summary>
        /// Setting true arms a one-shot 10 second timer whose handler disables the timer and clears
        /// the flag again. Each true assignment re-sets Interval and Enabled, so the window
        /// restarts from the latest call. Setting false only clears the flag; a timer that is
        /// already armed still fires later.
        /// </summary>
        public bool EnergyScanning { 
            get => _EnergyScanning;
            set {
                if (value) {
                    if (EnergyScanHandler == null) {
                        EnergyScanHandler = (object source, ElapsedEventArgs e) =>
                        {
                            EnergyScanTimer.Enabled = false;
                            _EnergyScanning = false;
                        };
                        EnergyScanTimer.Elapsed += EnergyScanHandler;
                        EnergyScanTimer.Interval = 10000; // msec = 10 sec
                        EnergyScanTimer.AutoReset = false;
                    }
                    EnergyScanTimer.Interval = 10000; // msec = 10 sec
                    EnergyScanTimer.Enabled = true;
                }
                _EnergyScanning = value;
            }
        }

        /// <summary>
        /// Volatile because it is read from the receive and timer threads. In this file only the
        /// property below writes it.
        /// </summary>
        private volatile bool _Reactivating = false;
        public bool Reactivating { 
            get => _Reactivating;
            set => _Reactivating = value;
        }

        /// <summary>
        /// Upper bound on labels in FirmwareUpdateList that RequestParallelUpdate admits: 20 for
        /// EBS50 (DEFAULT_POLL_INTERVAL) and 10 for every other variant. A label already in the
        /// list is not blocked by the limit.
        /// </summary>
        private int MAX_FIRMWAREUPDATECOUNT { get => Variant == EslBaseStationVariant.EBS50 ? DEFAULT_POLL_INTERVAL : 10; }
        /// <summary>
        /// Text set by CallUpdateProgressCallBack, such as "42% Complete", "100% Completed" or
        /// "Failed: " followed by the message. FirmwareUpdateProgress stays -1 until
        /// BeginFirmwareUpdate sets it to 0.
        /// </summary>
        public string FirmwareUpdateStatus { get; set; } = "Unknown";
        public uint FirmwarePacketCount { get; set; } = 0;
        public int FirmwareUpdateProgress { get; set; } = -1;
        /// <summary>
        /// Set and cleared by the TCP listener callbacks in RunAsyncListener. While it is true,
        /// EnqueueCmd drops label commands, and RxEventThread_DoWork leaves rxQueue to the
        /// listener's TransmitCallback.
        /// </summary>
        public bool ExternallyConnected { get; set; } = false;

        private System.Net.IPAddress _IpAddress = null;
        public System.Net.IPAddress IpAddress
        {
            get
            {
                return _IpAddress == null ? new System.Net.IPAddress(new byte[] { 0, 0, 0, 0 }) : _IpAddress;
            }
            set
            {
                _IpAddress = value;
                // close comm if ip changes
                try
                {
                    // A comm that is still open is left alone, so a new address takes effect only
                    // after the link has dropped and IpAddress is assigned again.
                    if (comm == null || (comm != null && !comm.IsOpen()))
                    {
                        if (EslNetworkController.IsLocalEbs50(this) == false)
                        {
                            if (comm != null && comm is TcpClientPortComm)
                                ((TcpClientPortComm)comm).Dispose();
                            if (value != null)
                                comm = new TcpClientPortComm(value, Port, this);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        private System.Net.IPAddress _LocalIpAddress = null;
        /// <summary>
        /// Refreshed from the open TCP comm on each read. When the link is closed or is not TCP,
        /// the last value seen is returned, which is null if the link never opened.
        /// </summary>
        public System.Net.IPAddress LocalIpAddress
        {
            get
            {
                if (comm is TcpClientPortComm && comm.IsOpen())
                {
                    _LocalIpAddress = ((TcpClientPortComm)comm).LocalIp;
                }
                return _LocalIpAddress;
            }
        }
        /// <summary>
        /// Port 68 makes GetMac return the cached MAC without asking, SetMac do nothing, and
        /// BaseStationFirmwareUpdate report success without sending.
        /// </summary>
        public UInt16 Port { get; set; }

        private string ttyName;
        private bool txHold;
        public bool StopThreads { get; set; }
        /// <summary>
        /// Packet counters reported by GetStats. _tx_retry_count counts delays after BUFFER_ERROR
        /// replies and is reset by any ACKNOWLEDGED or forwarded station reply. None of them are
        /// locked.
        /// </summary>
        private ulong _tx_packets;
        private ulong _rx_packets;
        private ulong _tx_retried_packets;
        private ulong _rx_checksum_error;
        private ulong _rx_timeout;
        private ulong _tx_retry_count;

        /// <summary>
        /// The byte transport, either TcpClientPortComm or TtyClientPortComm. It stays null when no
        /// IP address or tty name produced one, and every use goes through ?. or an IsOpen check.
        /// </summary>
        private IClientPortComm comm = null;
        /// <summary>
        /// Non-null only while a firmware update runs. FirmwareUploadInProgress reads it,
        /// ESLCommThread and PingCallback leave the ping countdown long while it is set, and
        /// CallUpdateProgressCallBack clears it on a terminal state.
        /// </summary>
        private FirmwareUpdateProgress UpdateProgressCallBack = null;
        /// <summary>
        /// Filled by ESLCommThread with label packets and non-acknowledge station replies. It is
        /// drained by RxEventThread, or by the listener's TransmitCallback while externally
        /// connected, and every access locks the queue itself.
        /// </summary>
        private readonly Queue<Cmd> rxQueue = new Queue<Cmd>(100);
        /// <summary>
        /// Every access locks the queue itself. ESLCommThread peeks, writes outside the lock, then
        /// dequeues that exact command, so a command whose write fails stays at the head and is
        /// sent again.
        /// </summary>
        private readonly CommandQueue txQueue = new CommandQueue();
        private readonly AutoResetEvent rxQueueEvent = new AutoResetEvent(false);
        /// <summary>
        /// The latest station reply, handed to SendAndWaitForResponse through rxBsEvent.
        /// HandleBaseStationCommand sets both for every handled station command except VERSION, so
        /// VERSION replies never wake a waiter.
        /// </summary>
        private BaseStationCmd rxBsResponse = null;
        private readonly AutoResetEvent rxBsEvent = new AutoResetEvent(false);
        /// <summary>
        /// Serializes SendActivationCommand, so at most one ActivationRequest is published in
        /// pendingActivationRequest at a time.
        /// </summary>
        private readonly object activationCommandLock = new object();

        /// <summary>
        /// Null until the station reports the value. HasMissingSettings and PingCallback use the
        /// null state to decide which query to send next.
        /// </summary>
        private UInt16? _panId = null;
        private UInt16? _lanId = null;
        private UInt16? _channel = null;
        /// <summary>
        /// Raw version text from a running-version VERSION reply. EbsVersionCheck reads the first
        /// three characters as the family and compares from index 4 on.
        /// </summary>
        internal string _version = null;
        private MAC_Address _mac = null;
        private string _name = null;
        /// <summary>
        /// 65535 in both fields means "not set". GetSetMinMaxLoad sends an empty query instead of
        /// new limits whenever either field holds that value.
        /// </summary>
        private readonly EslLoadVars _EslLoad = new EslLoadVars() { MinLoad = 65535, MaxLoad = 65535 };
        /// <summary>
        /// Null means no firmware staged. A VERSION reply of type 2 fills it character by
        /// character, and EbsUpdater sets it to the hex file version after all frames are
        /// acknowledged.
        /// </summary>
        private string _FirmwareLoaded = null;
        private byte[] _ScanResults = null;
        private int _RfTestResult = 0;
        private int _MemoryLeft = 0;
        private int _ReportedEslCount = 0;
        /// <summary>
        /// Null until the station answers a DYNAMIC_POLL_INT_CMD or SELECT_RADIO_CMD query. After
        /// that it is true only when the first reply byte was 1.
        /// </summary>
        private bool? _DynamicPollIntervalRcvd = null;
        private bool? _RadioTuning_SERangRcvd = null;

        /// <summary>
        /// Null before the first connection event. OnBaseStationConnectionEvent uses the null state
        /// to tell a first connect from a drop, which starts EbsReconnectedTime.
        /// </summary>
        private bool? _connected = null;
        private Thread UpdateFirmware = null;

        /// <summary>
        /// Throttle for image update requests: ImageUpdateRequest moves it 5 seconds ahead when it
        /// asks a label, and OnImageUpdateRequestEvent sets it back to now when the label answers.
        /// </summary>
        private DateTime CurrentImageUpdateRequest = DateTime.UtcNow;

        /// <summary>
        /// Filled from image update request data. MemoryLeft is a budget that is reduced by each
        /// image's packet count plus 2 as images are sent without asking again.
        /// </summary>
        private UInt32 MemoryShortage = 0;
        private UInt32 MemoryLeft = 0;
        /// <summary>
        /// PingCallback adds one each second. EbsConnectedTime caps how many images run at once.
        /// EbsReconnectedTime is -1 until a drop follows a known state, and then counts connected
        /// seconds; RequestEslList is skipped while it is between 0 and 60. EbsDisconnectedTime
        /// drives the offline fatal error.
        /// </summary>
        private UInt32 EbsConnectedTime = 0;
        private int EbsReconnectedTime = -1;
        private int EbsDisconnectedTime = 0;

        private bool _EnergyScanning = false;
        private readonly System.Timers.Timer EnergyScanTimer = new System.Timers.Timer();

        /// <summary>
        /// retryDelayTimer is a one-shot started after a BUFFER_ERROR. timeoutTimer is the 5 second
        /// reply watchdog created by ESLCommThread.
        /// </summary>
        private Timer retryDelayTimer = null;
        private Timer timeoutTimer = null;
        private Timer AutoReconnectTimer = null;
        /// <summary>
        /// Set on each connect so that the first MAC_ADDRESS or running-version VERSION reply, with
        /// a MAC known, runs RequestAllSettings exactly once.
        /// </summary>
        private volatile bool RequestSettings = false;
        /// <summary>
        /// Station commands written but not yet answered. Each write adds one and each station
        /// reply takes one off. The watchdog only treats a timeout as a lost link while it is above
        /// zero.
        /// </summary>
        private int expectedResponses = 0;

        /// <summary>
        /// Keyed by the label's MAC64. These lists hold the labels with a firmware or image
        /// transfer in progress, feed the parallel limits and rate estimates, and are emptied by
        /// ResetCounters.
        /// </summary>
        private readonly SortedList<UInt64, EslLabel> FirmwareUpdateList = new SortedList<UInt64, EslLabel>();
        private readonly SortedList<UInt64, EslLabel> ImageUpdateList = new SortedList<UInt64, EslLabel>();

        public event EslNetworkController.BaseStationResetDelegate BaseStationResetEvent = null;
        public event EslNetworkController.BaseStationTimeoutDelegate BaseStationTimeoutEvent = null;
        public event EslNetworkController.BaseStationConnectionDelegate BaseStationConnectionEvent = null;
        public event EslNetworkController.BaseStationCommandDelegate BaseStationCommandEvent = null;

        public event EventHandler<EslEventArgs> EslAssociateEvent = null;
        public event EventHandler<EslEventArgs> EslPollEvent = null;
        public event EventHandler<EslEventArgs> EslReactivateEvent = null;
        public event EventHandler<EslEventArgs> EslInputEvent = null;
        public event EventHandler<EslEventArgs> EslCommandEvent = null;
        public event EventHandler<EslEventArgs> EslRfTestEvent = null;
        public event EventHandler<EslEventArgs> EslImageVerifyErrorEvent = null;
        public event EventHandler<EslEventArgs> EslFirmwareUpdateEvent = null;
        public event EventHandler<EslEventArgs> EslErrorEvent = null;
        public event EventHandler<EslEventArgs> EslImageUpdateEvent = null;
        public event EventHandler<EslEventArgs> EslImageUpdateRequestEvent = null;

        private bootp_server BootpServer = null;
        /// <summary>
        /// Labels known to this station, keyed by MAC64. Every reader and writer wraps access in
        /// Monitor.Enter/Exit on the dictionary itself.
        /// </summary>
        private Dictionary<UInt64, RfEslLabel> _LabelList = new Dictionary<UInt64, RfEslLabel>(100);
        /// <summary>
        /// Read by the receive thread when an ACTIVATE reply arrives. Volatile so the request
        /// published by SendActivationCommand is seen there without a lock.
        /// </summary>
        private volatile EbsBaseStation.ActivationRequest pendingActivationRequest;

        /// <summary>
        /// Seconds left before PingCallback sends the next settings query. Start sets 2, a
        /// successful reconnect sets 5, a BOOTP update sets 60, and traffic on a connected link
        /// sets 30.
        /// </summary>
        private int PingBaseStation = PING_INTERVAL;

        /// <summary>
        /// Cached rates, null until UpdatePacketsPerSecond first runs. The getters below compute
        /// them on demand.
        /// </summary>
        internal double? _PollPerSecond = null;
        internal double? _DataPacketsPerSecond = null;

        /// <summary>
        /// PingCallback raises OnBaseStationFatalErrorEvent(null) each time EbsDisconnectedTime
        /// reaches a multiple of this many seconds.
        /// </summary>
        private int MAX_EBS50_OFFLINE_TIME = 60;

        /// <summary>
        /// A port of 0 becomes 1002. IpAddress is assigned last because its setter builds the TCP
        /// comm from Port, which must already be set.
        /// </summary>
        public EbsBaseStation(System.Net.IPAddress ip, MAC_Address mac, UInt16 port, EslBaseStationVariant variant)
        {
            Variant = variant;
            Port = port == 0 ? (UInt16)1002 : port;
            if (mac != null)
                _mac = mac;
            IpAddress = ip;
        }
        /// <summary>
        /// Serial constructor. An empty ttyName throws inside the try, which is only traced, so the
        /// object is left without a transport. Otherwise comm ends up as a TtyClientPortComm,
        /// replacing any TCP comm the IpAddress setter may have created.
        /// </summary>
        public EbsBaseStation(string ttyName, System.Net.IPAddress ip, MAC_Address mac, UInt16 port, EslBaseStationVariant variant)
        {
            try
            {
                if (string.IsNullOrEmpty(ttyName))
                {
                    throw new InvalidOperationException("ttyName  not set!! ");
                }
                IpAddress = ip;
                Variant = variant;
                Port = port;
                if (mac != null)
                    _mac = mac;
            }
            catch (Exception e)
            {
                Trace.WriteLine("EbsBaseStation: " + e.Message);
            }
            if (!string.IsNullOrEmpty(ttyName))
            {
                this.ttyName = ttyName;
                comm = new TtyClientPortComm(ttyName);
            }
        }

        /// <summary>
        /// Reads false until the first connection event, because _connected starts as null.
        /// </summary>
        public bool Connected { get => _connected ?? false; internal set => _connected = value; }
        #region Firmware Update
        /// <summary>
        /// Stores the progress and builds the status text, for example progress 42 in a
        /// non-terminal state gives "42% Complete". It then either logs terminal states, when no
        /// caller callback is set, or forwards to the caller. After an error, abort or completion
        /// it drops the callback, so FirmwareUploadInProgress turns false.
        /// </summary>
        private void CallUpdateProgressCallBack(FirmwareUpdateParams p, FirmwareUpdateState state, uint progress)
        {
            this.FirmwareUpdateProgress = (int)progress;

            Trace.WriteLine($"{p.BaseStation.IpAddress?.ToString() ?? p.BaseStation.MAC.ToHex48String()}: {progress}% Complete");

            switch (state)
            {
                case FirmwareUpdateState.UploadError:
                    FirmwareUpdateStatus = "Failed: " + p.Message;
                    break;
                case FirmwareUpdateState.UploadAborted:
                    FirmwareUpdateStatus = "Aborted: " + p.Message;
                    break;
                case FirmwareUpdateState.UploadFirmwareComplete:
                    FirmwareUpdateStatus = "100% Completed";
                    break;
                default:
                    FirmwareUpdateStatus = progress.ToString() + "% Complete";
                    break;
            }

            if (UpdateProgressCallBack == null)
            {
                if (state == FirmwareUpdateState.UploadError || state == FirmwareUpdateState.UploadAborted)
                    EslNetworkController.LogException(this, "Firmware update: " + p.Message);
                else if (state == FirmwareUpdateState.UploadFirmwareComplete)
                    EslNetworkController.LogMessage(this, "Firmware update completed");
            }
            else
            {
                UpdateProgressCallBack(p, state, progress);

                if (state == FirmwareUpdateState.UploadError || state == FirmwareUpdateState.UploadAborted || state == FirmwareUpdateState.UploadFirmwareComplete)
                    UpdateProgressCallBack = null;
            }
        }

        // returns true if the BaseStation is currently preforming a firmware update
        public bool FirmwareUploadInProgress
        {
            get => UpdateProgressCallBack != null;

        }
        #endregion

        /// <summary>
        /// Formats the counters as read at this moment. The counters are updated by the
        /// communication thread without locking.
        /// </summary>
        public string[] GetStats()
        {
            return new string[] { String.Format("Rx    : {0}", _rx_packets),
                String.Format("Tx    : {0}", _tx_packets),
                String.Format("Nak   : {0}", _tx_retried_packets),
                String.Format("Timeout: {0}", _rx_timeout),
                String.Format("CS Error: {0}", _rx_checksum_error)};
        }

        /// <summary>
        /// Opens the transport, creates both worker threads and the timers, and waits until both
        /// threads are alive. AutoReconnectTimer is created disarmed (-1, -1) and is only armed by
        /// OnBaseStationResetEvent. Exceptions are logged, and counters are reset either way.
        /// </summary>
        public void Start()
        {
            try
            {
                comm?.Open();

                StopThreads = false;
                ESLCommThread = new Thread(ESLCommThread_DoWork)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.AboveNormal,
                    Name = "ESLCommThread"
                };
                RxEventThread = new Thread(RxEventThread_DoWork)
                {
                    IsBackground = true,
                    Name = "RxEventThread",
                    Priority = ThreadPriority.BelowNormal
                };
                // The relay listener only starts for a local EBS50 when remote connections are
                // allowed. Its thread method is async void, so the thread ends at the first await
                // and the listener goes on running on the thread pool.
                if (Config.AllowRemoteConnections)
                {
                    if (EslNetworkController.IsLocalEbs50(this))
                    {
                        RxEbs50EventThread = new Thread(RxEventThread_EBS50)
                        {
                            IsBackground = true,
                            Name = "RxEbs50EventThread",
                            Priority = ThreadPriority.BelowNormal
                        };
                        RxEbs50EventThread.Start(this);
                    }
                }
                AutoReconnectTimer = new Timer(AutoReconnectTimer_Tick, this, -1, -1);
                PingTimer = new System.Threading.Timer(PingCallback, this, PING_CHECK, PING_CHECK);

                RxEventThread.Start(this);
                ESLCommThread.Start(this);

                // Busy-waits in 100 ms steps, so Start returns only after both threads have begun
                // running.
                while (RxEventThread.IsAlive == false || ESLCommThread.IsAlive == false)
                {
                    Thread.Sleep(100);
                }
                // The first settings query goes out about 2 seconds after start rather than after
                // the full 30 second interval.
                PingBaseStation = 2;
            }
            catch (Exception e)
            {
                EslNetworkController.LogException(this, "Start: " + e.Message);
            }
            ResetCounters();
        }

        /// <summary>
        /// Clears the memory budget and both update lists, so every in-flight transfer is
        /// forgotten. It runs on start, stop, timeouts and every connection change.
        /// </summary>
        void ResetCounters()
        {
            MemoryShortage = 0;
            MemoryLeft = 0;

            FirmwareUpdateList.Clear();
            ImageUpdateList.Clear();
        }
        public void Stop()
        {
            Stop(true);
        }
        /// <summary>
        /// Disarms and drops the reconnect timer, stops pings, flags and interrupts the threads and
        /// waits until all are dead before closing comm. With dispose true it also aborts BOOTP and
        /// the firmware thread. Reset passes false, so a running firmware update survives a
        /// reconnect, and the connection event is marked as a scheduled reset.
        /// </summary>
        private void Stop(bool dispose)
        {
            if (AutoReconnectTimer != null)
            {
                AutoReconnectTimer?.Change(-1, -1);
                AutoReconnectTimer?.Dispose();
                AutoReconnectTimer = null;
            }
            PingTimer?.Dispose();
            StopThreads = true;
            RxEventThread?.Interrupt();
            ESLCommThread?.Interrupt();
            RxEbs50EventThread?.Interrupt();
            // Interrupt wakes threads blocked in Sleep or in rxQueueEvent.WaitOne. Their loops
            // then see StopThreads and return, which ends this wait.
            while (RxEventThread?.IsAlive == true || ESLCommThread?.IsAlive == true || RxEbs50EventThread?.IsAlive == true)
            {
                Thread.Sleep(1);
            }
            comm?.Close();
            if (dispose)
            {
                if (UpdateFirmware != null)
                {
                    BootpServer?.Abort();
                    UpdateFirmware.Interrupt();
                    while (UpdateFirmware.IsAlive)
                        Thread.Sleep(1);
                    UpdateFirmware.Join();
                    UpdateFirmware = null;
                }
            }
            OnBaseStationConnectionEvent(false, !dispose);
            ResetCounters();
        }
        /// <summary>
        /// Restarts the link: stop without disposing, drop every queued command and any pending
        /// reply, then Start. Clearing rxBsEvent and rxBsResponse keeps a stale reply from matching
        /// a command sent after the restart.
        /// </summary>
        private void Reset()
        {
            EslNetworkController.LogMessage(this, "Reset()");
            Stop(false);
            lock (txQueue)
            {
                txQueue.Clear();
            }
            lock (rxQueue)
            {
                rxQueue.Clear();
            }
            rxBsEvent.Reset();
            rxBsResponse = null;

            Start();
        }

        // This command has no response!
        public void SendReset()
        {
            EslNetworkController.LogMessage(this, "Send Reset command");
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.RESET);
            SendAndWaitAsync(cmd);
        }

        public string Version { get => _version; }

        /// <summary>
        /// Only queues the query. The reply updates _version and may correct Variant in
        /// HandleBaseStationCommand.
        /// </summary>
        public void GetVersion()
        {
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.VERSION);
            SendAndWaitAsync(cmd);
        }
        /// <summary>
        /// True for any non-null value, including the empty string left by a type 2 VERSION reply
        /// with no characters.
        /// </summary>
        public bool HasFirmwareLoaded { get => FirmwareLoaded != null; }

        public string FirmwareLoaded { get => _FirmwareLoaded; 
            set => _FirmwareLoaded = value; }

        public EslVariant FirmwareVariantLoaded { get => EslVariant.FromFirmwareVersion(FirmwareLoaded); }

        public string FirmwareVersionLoaded { get => FirmwareLoaded; }

        /// <summary>
        /// Sends a VERSION query with payload 0x02 and returns without waiting. The value returned
        /// is the one cached from an earlier reply, with an empty string reported as null; EBS30
        /// firmware below 0013p gets null with no query.
        /// </summary>
        public string LoadedFirmwareVersion
        {
            get
            {
                if (!EbsVersionCheck("0013p", null))
                    return null;
                BaseStationCmd cmd = new BaseStationCmd(BsCmdId.VERSION)
                {
                    Data = new byte[] { 0x02 }
                };
                SendAndWaitAsync(cmd);
                return FirmwareLoaded?.Length == 0 ? null : FirmwareLoaded;
            }
        }

        /// <summary>
        /// On firmware that passes the check, reading queues an empty MIN_MAX_ESL_COUNT query and
        /// returns the cached limits, which change only when the reply arrives. Writing sends the
        /// limits through GetSetMinMaxLoad.
        /// </summary>
        public EslLoadVars EslLoadConfig
        {
            get
            {
                if (!EbsVersionCheck("0013k", null))
                    return _EslLoad;
                else
                    return GetSetMinMaxLoad(_EslLoad);
            }
            set
            {
                GetSetMinMaxLoad(value);
            }
        }

        /// <summary>
        /// EBS50 always passes, and EBS40/41 pass when no EBS40 minimum is given. Otherwise the
        /// version must be at least 8 characters. An "IBM" prefix compares the text from index 4
        /// with MinEbs30Version, and an "IBU" prefix compares it with MinEbs40Version, where a null
        /// minimum passes. Any other prefix fails. Example: "IBMV0072" gives "0072", which compares
        /// at or above "0013p", so it passes.
        /// </summary>
        internal Boolean EbsVersionCheck(string MinEbs30Version, string MinEbs40Version)
        {
            if (Variant == EslBaseStationVariant.EBS50)
                return true;
            if (Variant == EslBaseStationVariant.EBS40 || Variant == EslBaseStationVariant.EBS41)
            {
                if (MinEbs40Version == null)
                    return true;
            }
            if (_version == null || _version.Length < 8)
                return false;
            else if (_version.Substring(0, 3).Equals("IBM"))
            {
                if (MinEbs30Version == null)
                    return true;
                else
                    return _version.Substring(4).CompareTo(MinEbs30Version) >= 0;
            }
            else if (_version.Substring(0, 3).Equals("IBU"))
            {
                if (MinEbs40Version == null)
                    return true;
                else
                    return _version.Substring(4).CompareTo(MinEbs40Version) >= 0;
            }
            else
                return false;
        }

        /// <summary>
        /// Non-sentinel limits go out big-endian, so Min 100 and Max 300 become 00 64 01 2C. A
        /// sentinel in either field sends an empty query. The cached _EslLoad is returned at once,
        /// before any reply.
        /// </summary>
        private EslLoadVars GetSetMinMaxLoad(EslLoadVars NewEslLoad)
        {
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.MIN_MAX_ESL_COUNT);
            if (NewEslLoad.MinLoad != 65535 && NewEslLoad.MaxLoad != 65535)
            {
                cmd.Data = new byte[4];
                cmd.Data[0] = (byte)(NewEslLoad.MinLoad >> 8);
                cmd.Data[1] = (byte)NewEslLoad.MinLoad;
                cmd.Data[2] = (byte)(NewEslLoad.MaxLoad >> 8);
                cmd.Data[3] = (byte)NewEslLoad.MaxLoad;
            }
            else
            {       // don't set anything
                cmd.Data = new byte[0];
            }
            SendAndWaitAsync(cmd);
            return _EslLoad;
        }

        public override string ToString()
        {
            return IpAddress?.ToString() ?? "-";
        }

        /// <summary>
        /// The setter rejects values outside 11 to 28 and then queues SetRFChannel. _channel only
        /// changes when the station's RF_CHANNEL reply is handled.
        /// </summary>
        public UInt16? Channel
        {
            get
            {
                return _channel;
            }

            set
            {
                if (value < 11 || value > 28)
                    throw new BaseStationException("Invalid channel specified. Allowed range 11...26", this);
                SetRFChannel(value);
            }
        }

        /// <summary>
        /// Zero is below 11, so SetRFChannel sends the command with no payload, which asks for the
        /// current channel.
        /// </summary>
        private void GetRFChannel()
        {
            SetRFChannel(0);
        }

        /// <summary>
        /// Only a value of 11 or more becomes the one-byte payload. Null or anything smaller sends
        /// an empty command, used as a query.
        /// </summary>
        private void SetRFChannel(UInt16? new_channel)
        {
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.RF_CHANNEL);
            if (new_channel != null && new_channel >= 11)
            {
                cmd.Data = new byte[1];
                cmd.Data[0] = (byte)new_channel;
            }
            SendAndWaitAsync(cmd);
        }

        /// <summary>
        /// Only a local EBS50 mirrors radio values into the "radio" section of its config file.
        /// Every other station leaves the file untouched.
        /// </summary>
        private void UpdateRadioConfigFile(string variable, string value)
        {
            if (EslNetworkController.IsLocalEbs50(this))
            {
                using (IniFile f = new IniFile(Config.Ebs50M4ConfigFile))
                {
                    f.Set("radio", variable, value);
                }
            }
        }

        /// <summary>
        /// 0xFFFF is rejected because SetPanId uses it to mean "query only". An accepted value is
        /// sent big-endian, so 0x1234 becomes 12 34, and _panId updates when the reply comes back.
        /// </summary>
        public UInt16? PanId
        {
            get
            {
                return _panId;
            }
            set
            {
                if (value == null || value == 0xffff)
                    throw new BaseStationException("Invalid PAN ID specified", this);
                SetPanId((UInt16)value);
            }
        }

        private void GetPanId()
        {
            SetPanId(0xffff);
        }

        private void SetPanId(UInt16 new_panid)
        {
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.PAN_ID);

            if (new_panid != 0xffff)
            {
                cmd.Data = new byte[2];
                cmd.Data[0] = (byte)(new_panid >> 8);
                cmd.Data[1] = (byte)new_panid;
            }
            SendAndWaitAsync(cmd);
        }
        public UInt16? LanId
        {
            get
            {
                return _lanId;
            }
            set
            {
                if (value == null || value == 0xffff)
                    throw new BaseStationException("Invalid LAN ID specified", this);
                SetLanId((UInt16)value);
            }
        }

        private void GetLandId()
        {
            SetLanId(0xffff);
        }

        /// <summary>
        /// Writing a LAN ID needs EBS30 firmware 0014c or later and otherwise returns without
        /// sending. The 0xFFFF query is always sent. The payload is big-endian like the PAN ID.
        /// </summary>
        private void SetLanId(UInt16 lanid)
        {
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.LAN_ID);

            if (lanid != 0xffff)
            {
                if (!EbsVersionCheck("0014c", null))
                    return;
                cmd.Data = new byte[2];
                cmd.Data[0] = (byte)(lanid >> 8);
                cmd.Data[1] = (byte)lanid;
            }
            SendAndWaitAsync(cmd);
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetLocalName(value);
            }
        }

        private void GetLocalName()
        {
            StringBuilder new_name = new StringBuilder("");

            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.LOCAL_NAME);
            SendAndWaitAsync(cmd);
        }

        /// <summary>
        /// Null is ignored. Each character is cut to its low byte, so the payload length equals the
        /// string's character count.
        /// </summary>
        private void SetLocalName(string new_name)
        {
            if (new_name == null)
                return;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.LOCAL_NAME)
            {
                Data = new byte[new_name.Length]
            };
            int i = 0;
            foreach (char c in new_name)
                cmd.Data[i++] = (byte)c;
            SendAndWaitAsync(cmd);
        }

        /// <summary>
        /// Except on port 68, this only queues a MAC_ADDRESS query and returns null. The
        /// MAC_ADDRESS reply handler fills _mac later.
        /// </summary>
        private MAC_Address GetMac()
        {
            if (Port == 68)
                return _mac;

            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.MAC_ADDRESS);
            SendAndWaitAsync(cmd);
            return null;
        }

        /// <summary>
        /// Sends the address as an 8-byte payload written by MAC_Address.CopyTo. A null MAC or port
        /// 68 sends nothing.
        /// </summary>
        public void SetMac(MAC_Address mac)
        {
            if (Port == 68)
                return;
            if (mac == null)
                return;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.MAC_ADDRESS);
            if (mac != null)
            {
                cmd.Data = new byte[8];
                mac.CopyTo(cmd.Data, 0);
            }
            SendAndWaitAsync(cmd);
        }

        public MAC_Address MAC
        {
            get { return _mac; }
            set { _mac = value; }
        }

        /// <summary>
        /// Takes the _LabelList monitor so the count is not read while the receive thread adds or
        /// removes labels.
        /// </summary>
        public int Count
        {
            get
            {
                int res;
                try
                {
                    Monitor.Enter(_LabelList);
                    res = _LabelList.Count;
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }
                return res;
            }
        }

        /// <summary>
        /// Blocks for up to ResponseTimeout on a MEMORY_STATS query. It gives 0 on EBS30 firmware
        /// below 0013p, and -1 on timeout or a short reply.
        /// </summary>
        public int HeapMemoryLeft
        {
            get
            {
                if (!EbsVersionCheck("0013p", null))
                    return 0;
                else
                    return RequestMemoryStats();
            }
        }

        // Purge all queued commands
        public void Purge()
        {
            EslNetworkController.LogMessage(this, "Purge()");
            Purge(null);
        }

        /// <summary>
        /// For one label, drops its queued commands, clears its firmware tracking and waiting
        /// flags, and queues a purge. When EbsVersionCheck("0025", "0057") fails, that purge is a
        /// station PURGE carrying the 8-byte MAC; otherwise it is a label PURGE_CMD. With no label,
        /// the whole txQueue is cleared and a bare PURGE is sent.
        /// </summary>
        internal void Purge(RfEslLabel esl)
        {
            int offset = 0;

            // Backward compatible!
            Cmd cmd = new BaseStationCmd(BsCmdId.PURGE);

            EslNetworkController.LogMessage(this, esl, "Purge()");
            if (esl != null)
            {
                lock (txQueue)
                {
                    txQueue.Purge(esl.MAC);
                }
                if (!EbsVersionCheck("0025", "0057"))
                {
                    cmd.Data = new byte[8];
                    BinArray.WriteMAC(cmd.Data, esl.MAC, ref offset);
                    rxBsEvent.Reset();
                }
                else
                {
                    cmd = new EslCmd(esl.MAC, EslCmdId.PURGE_CMD);
                }
                if (FirmwareUpdateList.ContainsKey(esl.MAC64))
                    FirmwareUpdateList.Remove(esl.MAC64);
                esl.WaitResponse = EslCmdFlag.None;
                esl.IsFirmwareDirty = false;
            }
            else   // all
            {
                lock (txQueue)
                {
                    txQueue.Clear();
                }
                rxBsEvent.Reset();
            }
            // Sent through EnqueueCmd, so while externally connected a label-level PURGE_CMD is
            // dropped, while a station PURGE still goes out.
            EnqueueCmd(cmd);
        }
        public bool Scan(out byte[] data)
        {
            return Scan(11, 26, out data);
        }

        /// <summary>
        /// A valid range sends [0, start, end]; otherwise the payload is just [0]. This waits up to
        /// ResponseTimeout for an ENERGY_SCAN reply, and any other station reply arriving first
        /// returns false at once because retries is 0. On success, data is the byte array stored by
        /// the reply handler.
        /// </summary>
        public bool Scan(int start, int end, out byte[] data)
        {
            EslNetworkController.LogMessage(this, "Scan(" + start + "," + end + ")");
            int offset = 0;
            data = new byte[0];
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.ENERGY_SCAN);
            if (start < end)
            {
                cmd.Data = new byte[3];
                BinArray.WriteByte(cmd.Data, 0, ref offset);
                BinArray.WriteByte(cmd.Data, (byte)start, ref offset);
                BinArray.WriteByte(cmd.Data, (byte)end, ref offset);
            }
            else
            {
                cmd.Data = new byte[1];
                BinArray.WriteByte(cmd.Data, 0, ref offset);

            }

            if (SendAndWaitForResponse(cmd, ResponseTimeout) == null)
                return false;

            if ((_ScanResults?.Length ?? 0) == 0)
                return false;

            data = _ScanResults;
            return true;
        }

        /// <summary>
        /// Returns -2 when EbsVersionCheck("0014") fails. Otherwise returns the label count from
        /// the ACTIVATE reply, or -1 after ResponseTimeout. Time is cut to one byte, so 300 becomes
        /// 44, and disabling sends 0.
        /// </summary>
        public int ReactivateESLs(bool enable, int time)
        {
            if (!EbsVersionCheck("0014", null))
                return -2;
            EslNetworkController.LogMessage(this, "ReactivateESLs(" + enable + "," + time + ")");
            int offset = 0;

            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.ACTIVATE, 1);
            BinArray.WriteByte(cmd.Data, enable ? (byte)time : (byte)0, ref offset);
            return SendActivationCommand(cmd);
        }

        /// <summary>
        /// Error codes: -2 and -3 for firmware below the needed versions, -4 before a LAN ID is
        /// known, -5 when enabling without a variant. Enabling sends 20 bytes: time, the first
        /// letter of the variant's short string, the LAN ID, then both MACs via CopyToRev.
        /// RangeStart and RangeEnd must not be null in that case.
        /// </summary>
        public int ReactivateESLs(bool enable, int time, MAC_Address RangeStart, MAC_Address RangeEnd, EslVariant Variant)
        {
            if (!EbsVersionCheck("0014", null))
                return -2;
            if (!EbsVersionCheck("0021", "0054"))
                return -3;
            if (!_lanId.HasValue)
                return -4;
            if (enable)
                if (Variant == EslVariant.UNKNOWN)
                    return -5;
            EslNetworkController.LogMessage(this, "ReactivateESLs(" + enable + "," + time
                + "," + RangeStart?.ToString() + "," + RangeEnd?.ToString() + "," + Variant.ToString() + ")");
            int offset = 0;
            BaseStationCmd cmd;

            if (!enable)
            {
                cmd = new BaseStationCmd(BsCmdId.ACTIVATE, 1);
                BinArray.WriteByte(cmd.Data, 0, ref offset);
            }
            else
            {
                cmd = new BaseStationCmd(BsCmdId.ACTIVATE, 1 + 1 + 2 + 8 + 8);
                BinArray.WriteByte(cmd.Data, (byte)time, ref offset);
                BinArray.WriteByte(cmd.Data, (byte)Variant.ToShortString()[0], ref offset);
                BinArray.WriteUInt16(cmd.Data, (UInt16)_lanId, ref offset);
                RangeStart.CopyToRev(cmd.Data, ref offset);
                RangeEnd.CopyToRev(cmd.Data, ref offset);
            }

            return SendActivationCommand(cmd);
        }

        /// <summary>
        /// A first payload byte of 0 marks a stop request, which the ACTIVATE handler completes
        /// only on a reply reporting 0 labels. The request is published before the command is
        /// queued, so a fast reply finds it. The finally block unpublishes it after a result or
        /// after the ResponseTimeout wait returns -1.
        /// </summary>
        private int SendActivationCommand(BaseStationCmd command)
        {
            lock (activationCommandLock)
            {
                var request = new ActivationRequest(command.Data[0] == 0);
                pendingActivationRequest = request;
                try
                {
                    EnqueueCmd(command);

                    if (request.Reply.Task.Wait(ResponseTimeout))
                        return request.Reply.Task.Result;
                    return -1;
                }
                finally
                {
                    pendingActivationRequest = null;
                }
            }
        }

        /// <summary>
        /// RunContinuationsAsynchronously keeps TrySetResult, called on the receive thread, from
        /// running continuations inline there. The caller here waits on Task.Wait.
        /// </summary>
        private sealed class ActivationRequest
        {
            public readonly bool Stopping;
            public readonly System.Threading.Tasks.TaskCompletionSource<int> Reply = new(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            public ActivationRequest(bool stopping) => Stopping = stopping;
        }

        public int RfTestmode(UInt16 time, byte channel, RfTestMode mode)
        {
            return RfTestmode(time, channel, mode, 0, 0);
        }
        /// <summary>
        /// A short 4-byte payload (channel, time, mode) is used unless mode is zero and both
        /// on_time and off_time are non-zero, which selects the 6-byte form with the two times
        /// appended. Returns the first byte of the RF_TEST reply, or -1 on timeout. A non-empty
        /// reply also disassociates every label.
        /// </summary>
        public int RfTestmode(UInt16 time, byte channel, RfTestMode mode, byte on_time, byte off_time)
        {
            EslNetworkController.LogMessage(this, "RfTestmode(" + time + "," + channel + "," + mode + ")");
            int offset = 0;
            BaseStationCmd cmd;
            if ((mode != 0) || on_time == 0 || off_time == 0)
            {
                cmd = new BaseStationCmd(BsCmdId.RF_TEST, 1 + 2 + 1);
                BinArray.WriteByte(cmd.Data, channel, ref offset);
                BinArray.WriteUInt16(cmd.Data, time, ref offset);
                BinArray.WriteByte(cmd.Data, (byte)mode, ref offset);
            }
            else
            {
                cmd = new BaseStationCmd(BsCmdId.RF_TEST, 1 + 2 + 1 + 2);
                BinArray.WriteByte(cmd.Data, channel, ref offset);
                BinArray.WriteUInt16(cmd.Data, time, ref offset);
                BinArray.WriteByte(cmd.Data, (byte)mode, ref offset);
                BinArray.WriteByte(cmd.Data, on_time, ref offset);
                BinArray.WriteByte(cmd.Data, off_time, ref offset);
            }
            if (SendAndWaitForResponse(cmd, ResponseTimeout) == null)
                return -1;
            return _RfTestResult;
        }

        /// <summary>
        /// The MEMORY_STATS handler decodes four bytes big-endian, so 00 01 00 00 becomes 65536. A
        /// shorter reply gives -1, and a timeout returns -1 before any decode.
        /// </summary>
        public int RequestMemoryStats()
        {
            EslNetworkController.LogMessage(this, "RequestMemoryStats()");
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.MEMORY_STATS, 0);
            if (SendAndWaitForResponse(cmd, ResponseTimeout) == null)
                return -1;
            return _MemoryLeft;
        }

        /// <summary>
        /// The payload is the sequence byte followed by the frame. Bytes past length are filled
        /// with 0xFF, so the last frame is always full size; a length of 10 in a 64-byte frame
        /// leaves 54 bytes of 0xFF. The packet is only queued and this always returns true;
        /// EbsUpdater sees the acknowledgement through BaseStationCommandEvent.
        /// </summary>
        private bool SendEslFirmwareUpdatePacket(int seq, byte[] data, int length)
        {
            int index = 0;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.SOFTWARE_DATA, data.Length + 1);
            int offset = 0;
            BinArray.WriteByte(cmd.Data, (byte)seq, ref offset);
            
            while(index < length)
            {
                cmd.Data[offset + index] = data[index];
                index++;
            }
            
            if (length < data.Length)
            {
                while (index < data.Length)
                {
                    cmd.Data[offset + index] = 0xff;
                    index++;
                }
            }
            SendAndWaitAsync(cmd);
            return true;
        }
        /// <summary>
        /// Port 68 reports success without sending, and a disconnected link reports failure.
        /// Otherwise SOFTWARE_EXECUTE is sent once, and the result is true only if a
        /// SOFTWARE_EXECUTE reply arrives within ResponseTimeout.
        /// </summary>
        internal bool BaseStationFirmwareUpdate()
        {
            if (Port == 68)  // Bootloader - failed
                return true;
            if (!Connected)
                return false;
            EslNetworkController.LogMessage(this, "BaseStationFirmwareUpdate()");
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.SOFTWARE_EXECUTE);
            return SendAndWaitForResponse(cmd, ResponseTimeout, 0) != null;
        }

        /// <summary>
        /// Despite the name, this only clears the reply event and queues the command. The reply is
        /// handled later on the receive thread.
        /// </summary>
        private void SendAndWaitAsync(BaseStationCmd cmd)
        {
            rxBsEvent.Reset();
            EnqueueCmd(cmd);
        }
        /// <summary>
        /// Each pass clears the event, queues the command and waits. A reply with the same command
        /// id is copied out and returned. A different reply returns null at once when retries is 0,
        /// and otherwise counts as a failed pass. Timeouts resend until retries runs out, so
        /// retries 2 allows up to 3 sends. Only the final timeout raises the timeout event, which
        /// marks the link down.
        /// </summary>
        private byte[] SendAndWaitForResponse(BaseStationCmd cmd, int timeout, int retries = 0)
        {
            while (true)
            {
                rxBsEvent.Reset();
                EnqueueCmd(cmd);
                if (rxBsEvent.WaitOne(timeout))
                {
                    if (rxBsResponse.CmdId == cmd.CmdId)
                    {
                        byte[] result = new byte[rxBsResponse.Data.Length];
                        Array.Copy(rxBsResponse.Data, result, result.Length);
                        return result;
                    }
                    if (retries == 0)
                        // retries = 0: Command w/o response or not part of firmware update
                        // retries > 0: Part of firmware update. In this case, the Bootstrap or the BS could reply
                        //              unexpectedly and therefore trigger a timeout - which is expected and ok!
                        return null;
                }
                if (retries <= 0)
                    break;
                retries--;
            }
            OnBaseStationTimeoutEvent(cmd.CmdId);
            rxBsEvent.Reset();
            return null;
        }

        private void DoSendEslFirmwareUpdate(object p)
        {
            EslNetworkController.LogMessage(this, "DoSendEslFirmwareUpdate()");
            EbsUpdater updater = (EbsUpdater)p;
            updater.Start();
        }

        internal byte[] GetLocalMacAddress()
        {
            PhysicalAddress lanMacAddress = null;
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork && unicastIPAddressInformation.Address.ToString().Equals("127.0.0.1") == false)
                            {
                                byte[] adr = unicastIPAddressInformation.Address.GetAddressBytes();
                                byte[] msk = unicastIPAddressInformation.IPv4Mask.GetAddressBytes();
                                byte[] rem = IpAddress.GetAddressBytes();
                                int i;
                                for (i = 0; i < adr.Length; i++)
                                {
                                    if ((adr[i] & msk[i]) != (rem[i] & msk[i]))
                                    {
                                        break;
                                    }
                                }
                                if (i == adr.Length)
                                {
                                    lanMacAddress = adapter.GetPhysicalAddress();
                                    break;
                                }
                                if (lanMacAddress == null)
                                    lanMacAddress = adapter.GetPhysicalAddress();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EslNetworkController.LogException("GetLocalMacAddress: " + e.Message);
            }
            if (lanMacAddress != null)
                return lanMacAddress.GetAddressBytes();
            return null;
        }

        /// <summary>
        /// Connecting a datagram socket sends no packet, but it makes the OS pick the route to
        /// remoteIp. The socket's local endpoint is then the source address that route uses, or
        /// null if connecting fails.
        /// </summary>
        private static IPAddress GetLocalIPAddressForRemote(IPAddress remoteIp)
        {
            using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                try
                {
                    socket.Connect(remoteIp, 65530);
                    var ip = (socket.LocalEndPoint as IPEndPoint)?.Address;
                    return ip;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// BOOTP update of an EBS30/31/40/41. It reads a 9-character version at byte 288 or 512 of
        /// the file, checks the family prefix, picks the local address, and hands off to
        /// bootp_server. Every failure goes through CallUpdateProgressCallBack with UploadError and
        /// returns. EBS50 and unknown variants are refused.
        /// </summary>
        private void DoEbsFirmwareUpdate(object p)
        {
            FirmwareUpdateParams param = (FirmwareUpdateParams)p;
            UpdateProgressCallBack = param.UpdateProgress;
            EslNetworkController.LogMessage(this, "DoEbsFirmwareUpdate()");
            if (File.Exists(param.FileName) == false)
            {
                param.Message = param.FileName + " doesn't exist";
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                return;
            }
            try
            {
                FileStream file = File.Open(param.FileName, FileMode.Open);
                byte[] buf = new byte[9];
                if (Variant == EslBaseStationVariant.EBS30 || Variant == EslBaseStationVariant.EBS31)
                    file.Position = 288;
                else if (Variant == EslBaseStationVariant.EBS40 || Variant == EslBaseStationVariant.EBS41)
                    file.Position = 512;
                else
                {
                    param.Message = "Base station variant unknown";
                    CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                    file.Close();
                    return;
                }
                int offset = 0;
                // Loops because Read may return fewer bytes than asked for. A file that ends
                // before 9 bytes throws, and the catch below reports it as an open error.
                while (offset < buf.Length)
                {
                    int r;
                    r = file.Read(buf, offset, buf.Length - offset);
                    if (r == 0)
                        throw new EndOfStreamException("Firmware file does not contain a complete version field");
                    offset += r;
                }
                file.Close();
                param.Version = Encoding.ASCII.GetString(buf);
            }
            catch (Exception ex)
            {
                param.Message = "Could not open file (" + ex.Message + ")";
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                return;
            }

            // EBS30/31 accept only files whose version starts with "IBM", and EBS40/41 accept
            // "IBU" or "IAU". Other prefixes are refused before anything is sent.
            if ((Variant == EslBaseStationVariant.EBS30 || Variant == EslBaseStationVariant.EBS31) && !param.Version.Substring(0, 3).Equals("IBM"))
            {
                param.Message = "File not for EBS30: " + param.FileName;
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                return;
            }
            if ((Variant == EslBaseStationVariant.EBS40 || Variant == EslBaseStationVariant.EBS41) && 
                (!param.Version.Substring(0, 3).Equals("IBU") && !param.Version.Substring(0, 3).Equals("IAU")))
            {
                param.Message = "File not for EBS-40 / EBS-41: " + param.FileName;
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                return;
            }
            FirmwareLoaded = null;
            FirmwarePacketCount = 0;
            UnicastIPAddressInformation adapterUnicast = null;
            var local = LocalIpAddress;
            if (local == null)
            {
                try
                {
                    local = GetLocalIPAddressForRemote(IpAddress);
                }
                catch
                {
                }
            }
            // True when the local address used is in the station's subnet. An address equal to
            // local decides it and ends that adapter's scan. Otherwise the first same-subnet
            // address replaces local. If nothing yields an address, the first non-loopback IPv4
            // address is used with npcap false.
            bool npcap = false;
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                        {
                            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork && unicastIPAddressInformation.Address.ToString().Equals("127.0.0.1") == false)
                            {
                                byte[] adr = unicastIPAddressInformation.Address.GetAddressBytes();
                                byte[] msk = unicastIPAddressInformation.IPv4Mask.GetAddressBytes();
                                byte[] rem = IpAddress.GetAddressBytes();
                                int i;
                                for (i = 0; i < adr.Length; i++)
                                {
                                    if ((adr[i] & msk[i]) != (rem[i] & msk[i]))
                                    {
                                        break;
                                    }
                                }
                                if (local != null && unicastIPAddressInformation.Address.ToString() == local.ToString())
                                {
                                    npcap = (i == adr.Length);
                                    break;
                                }
                                if (i == adr.Length)
                                {
                                    local = unicastIPAddressInformation.Address;
                                    npcap = true;
                                }
                                if (adapterUnicast == null)
                                    adapterUnicast = unicastIPAddressInformation;
                            }
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                EslNetworkController.LogMessage("Error finding local network adapter: " + ex2.Message);
            }
            if (local == null)
            {
                if (adapterUnicast == null)
                {
                    param.Message = "Failed to find local network adapter";
                    CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                    return;
                }
                else
                {
                    local = adapterUnicast.Address;
                    npcap = false;
                }
            }
            // A station on a link-local 169.254 address cannot be reached from outside its subnet,
            // so the update stops with setup instructions.
            if (IpAddress.ToString().StartsWith("169.254") && !npcap)
            {
                param.Message = "Please make sure your IPv4 settings are set to"
                    + " 169.254.19.61 / 255.255.0.0 when directly connecting to an EBS-4x";
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                return;
            }
            try
            {
                if (!npcap)
                {
                    // Cross-subnet updates need EBS30 firmware 0072 or later; older firmware stops
                    // here with an explanatory message.
                    if (!EbsVersionCheck("0072", null))
                    {
                        param.Message = "Firmware versions IBMV0070 and lower do not support updating on different subnets";
                        param.Message += "\n\nTo upgrade the firmware, please make sure that the base station (" + IpAddress.ToString() + ") and ESL server (" + local.ToString() + ") are on the same subnet.";
                        CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                        return;
                    }
                }
                CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadProgress, 0);
                MAC_Address baseMac = this.MAC;
                if (baseMac != null)
                {
                    // The text before the first ':' in comm.GetName() is parsed as an IPv4 address
                    // for bootp_server; a failed parse leaves ethIp null. A null comm throws here
                    // and ends in the outer catch.
                    string[] ethVersion = comm.GetName().Split(':');
                    byte[] ethMac = new byte[6];
                    System.Net.IPAddress.TryParse(ethVersion[0], out System.Net.IPAddress ethIp);
                    // A stored MAC of zero or equal to that constant is replaced by the fixed six
                    // bytes below; any other MAC is copied as it is.
                    if (baseMac.Int64 == 0xFFFFFF0000FFFFFFUL || baseMac.Int64 == 0UL)
                    {
                        ethMac[0] = 0x00;
                        ethMac[1] = 0x1A;
                        ethMac[2] = 0xB6;
                        ethMac[3] = 0x00;
                        ethMac[4] = 0x64;
                        ethMac[5] = 0x00;
                    }
                    else
                    {
                        baseMac.CopyTo(ethMac, 0);
                    }
                    BootpServer = new bootp_server(this, ethMac, local, ethIp);
                    // Stretches the ping countdown to 60 seconds so no settings query interrupts
                    // the BOOTP transfer; ESLCommThread also skips its shortening while
                    // UpdateProgressCallBack is set.
                    PingBaseStation = PING_INTERVAL * 2;

                    var Error = BootpServer.StartBOOTPUpdate(param, new FirmwareUpdateProgress(CallUpdateProgressCallBack), npcap);
                    if (Error != Error_Code.Mivanix_Error_NoError)
                    {
                        if (!npcap)
                        {
                            param.Message += "\n\nPlease make sure that the base station (" + IpAddress.ToString()
                                + ") and ESL server (" + local.ToString() + ") are on the same subnet.";
                        }
                        CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                        return;
                    }
                    CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadFirmwareComplete, 100);
                    // After a successful upload the station restarts, so the link is marked down
                    // and a reconnect is armed for 5 seconds.
                    OnBaseStationResetEvent(5000);
                }
                else
                {
                    param.Message = "MAC address required for update";
                    CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                }
            }
            catch (Exception e)
            {
                try
                {
                    param.Message = e.Message;
                    if (!npcap)
                    {
                        param.Message += "\n\nPlease make sure that the base station (" + IpAddress.ToString()
                            + ") and ESL server (" + local.ToString() + ") are on the same subnet.";
                    }
                    CallUpdateProgressCallBack(param, FirmwareUpdateState.UploadError, 0);
                }
                catch
                {
                    Trace.WriteLine("Firmware update error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Stops any earlier BOOTP server and update thread, then starts a new one. A .hex file is
        /// streamed by EbsUpdater as SOFTWARE_DATA frames, and any other file goes through
        /// DoEbsFirmwareUpdate. On that second path the version is read on the worker thread, so it
        /// may not be set when this returns.
        /// </summary>
        public string BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress)
        {
            EslNetworkController.LogMessage(this, "BeginFirmwareUpdate(" + name + ")");
            FirmwareUpdateProgress = 0;

            FirmwareUpdateParams p = new FirmwareUpdateParams()
            {
                FileName = name,
                BaseStation = this,
                UpdateProgress = UpdateProgress
            };
            BootpServer?.Abort();
            BootpServer = null;
            if (UpdateFirmware != null)
            {
                UpdateFirmware?.Interrupt();
                while (UpdateFirmware?.IsAlive == true)
                    Thread.Sleep(1);
                UpdateFirmware?.Join();
                UpdateFirmware = null;
            }

            if (Path.GetExtension(name).ToLower().Equals(".hex"))
            {
                EbsUpdater updater = new EbsUpdater(ref p);
                UpdateProgressCallBack = UpdateProgress;
                // The caller's callback was used by the EbsUpdater constructor, so file errors
                // went straight to it. From here on, progress passes through
                // CallUpdateProgressCallBack, which also keeps FirmwareUpdateStatus current.
                p.UpdateProgress = CallUpdateProgressCallBack;
                // An invalid file clears the callback so FirmwareUploadInProgress stays false, and
                // returns null without starting a thread.
                if (p.Status != FirmwareUpdateState.FirmwareFileValid)
                {
                    UpdateProgressCallBack = null;
                    return null;
                }
                UpdateFirmware = new Thread(DoSendEslFirmwareUpdate);
                UpdateFirmware.Start(updater);
                return p.Version;
            }
            UpdateFirmware = new Thread(DoEbsFirmwareUpdate);
            UpdateFirmware.Start(p);
            return p.Version;
        }


        /// <summary>
        /// Takes a snapshot of the labels under the lock and raises each label's disassociate
        /// outside it, so handlers can lock _LabelList again. The outer loop ends only when
        /// _LabelList is empty; OnDisassociateEvent removes each label as it runs.
        /// </summary>
        private void DisassociateAllLabels()
        {
            while (Count > 0)
            {
                List<RfEslLabel> labels_to_remove = new List<RfEslLabel>();
                try
                {
                    Monitor.Enter(_LabelList);
                    // loop through list of known labels
                    foreach (KeyValuePair<UInt64, RfEslLabel> kvp in _LabelList)
                    {
                        labels_to_remove.Add(kvp.Value);
                    }
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }
                foreach (RfEslLabel e in labels_to_remove)
                {
                    e.OnDisassociateEvent();
                }
                labels_to_remove.Clear();
            }
        }
        /// <summary>
        /// Skipped on EBS30 firmware below 0013k and during the first 60 connected seconds after a
        /// reconnect. The reply only stores the reported count in _ReportedEslCount.
        /// </summary>
        public void RequestEslList()
        {
            if (!EbsVersionCheck("0013k", null))
                return;
            if (EbsReconnectedTime >= 0 && EbsReconnectedTime <= 60)
                return;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.REPORT_ALL_ESLS);
            SendAndWaitAsync(cmd);
        }

        public bool? DynamicPollIntervals {
            get => _DynamicPollIntervalRcvd; 
            set => SetDynamicPollIntervals(value);
        }
        public void GetDynamicPollIntervals()
        {
            SetDynamicPollIntervals(null);
        }
        /// <summary>
        /// Needs firmware 0028 (EBS30) or 0064 (EBS40). A null argument sends an empty query, while
        /// true or false sends 1 or 0.
        /// </summary>
        public void SetDynamicPollIntervals(bool? enable)
        {
            if (!EbsVersionCheck("0028", "0064"))
                return;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.DYNAMIC_POLL_INT_CMD);
            if (enable != null)
            {
                cmd.Data = new byte[1];
                cmd.Data[0] = enable == true ? (byte)1 : (byte)0;
            }
            SendAndWaitAsync(cmd);
        }

        public bool? RadioTuning_SERange
        {
            get => _RadioTuning_SERangRcvd; 
            set => SetRadioTuning_SERange(value);
        }
        public void GetRadioTuning_SERange()
        {
            SetRadioTuning_SERange(null);
        }
        /// <summary>
        /// Only sent to an EBS41; every other variant returns without sending. Null queries the
        /// setting, true or false sets it.
        /// </summary>
        public void SetRadioTuning_SERange(bool? enable)
        {
            if (Variant != EslBaseStationVariant.EBS41)
                return;
            BaseStationCmd cmd = new BaseStationCmd(BsCmdId.SELECT_RADIO_CMD);
            if (enable != null)
            {
                cmd.Data = new byte[1];
                cmd.Data[0] = enable == true ? (byte)1 : (byte)0;
            }
            SendAndWaitAsync(cmd);
        }

        private void RemoveFromLabelList(RfEslLabel esl)
        {
            try
            {
                Monitor.Enter(_LabelList);
                _LabelList.Remove(esl.MAC64);
            }
            finally
            {
                Monitor.Exit(_LabelList);
            }
        }

#region OnEvents

        /// <summary>
        /// The event data is the command id byte followed by the reply payload. EbsUpdater relies
        /// on this layout, reading data[0] as the id and data[1] as the acknowledged sequence
        /// number.
        /// </summary>
        internal void OnBaseStationCommandCompleteEvent(BaseStationCmd Cmd, bool infoChanged)
        {
            byte[] command = new byte[1 + (Cmd.Data != null ? Cmd.Data.Length : 0)];
            command[0] = (byte)Cmd.CmdId;
            if (Cmd.Data != null)
                Array.Copy(Cmd.Data, 0, command, 1, Cmd.Data.Length);
            var e = new EbsEventArgs()
            {
                ebs = this,
                Connected = true,
                CommandCompleted = true,
                InfoChanged = infoChanged,
                data = command
            };
            BaseStationCommandEvent?.Invoke(e);
        }

        internal void OnEslCommandCompleteEvent(RfEslLabel e, EslCmdId CmdId, byte[] data)
        {
            byte[] command = new byte[1 + (data != null ? data.Length : 0)];
            command[0] = (byte)CmdId;
            if (data != null)
                Array.Copy(data, 0, command, 1, data.Length);
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = false,
                InfoChanged = true,
                data = command
            };
            EslCommandEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Removes the label first, then raises EslAssociateEvent with Disassociated set. This
        /// removal is what lets the loop in DisassociateAllLabels finish. Exceptions from handlers
        /// are only traced.
        /// </summary>
        internal void OnDisassociateEvent(RfEslLabel e)
        {
            try
            {
                RemoveFromLabelList(e);
                EslEventArgs eslargs = new EslEventArgs()
                {
                    esl = e,
                    Disassociated = true
                };
                EslAssociateEvent?.Invoke(this, eslargs);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnDisassociateEvent: " + ex.Message);
            }
        }

        internal void OnAssociateEvent(RfEslLabel e)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                Associated = true
            };
            EslAssociateEvent?.Invoke(this, args);
        }

        internal void OnPollEvent(RfEslLabel e)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                PollReceived = true
            };
            EslPollEvent?.Invoke(this, args);
        }

        internal void OnReactivateEvent(RfEslLabel e)
        {
            e.Status = EslStatus.REACTIVATED;
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                Reactivated = true
            };
            EslReactivateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// The label's status becomes INPUT_RECEIVED only when a handler is attached. With no
        /// subscriber the input is traced and otherwise dropped.
        /// </summary>
        internal void OnInputEvent(RfEslLabel e, byte[] data)
        {
            Trace.WriteLine(e.MAC + ": InputEvent " + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString());
            var handler = EslInputEvent;
            if (handler != null)
            {
                e.Status = EslStatus.INPUT_RECEIVED;
                EslEventArgs args = new EslEventArgs()
                {
                    esl = e,
                    data = data,
                    InputReceived = true
                };
                handler(this, args);
            }
        }

        internal void OnEncryptedInputEvent(RfEslLabel e, byte[] data)
        {
            Trace.WriteLine(MAC + ": InputEvent(Encrypted) " + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString());
            var handler = EslInputEvent;
            if (handler != null)
            {
                e.Status = EslStatus.INPUT_RECEIVED;
                EslEventArgs args = new EslEventArgs()
                {
                    error = EslCmdError.ENCRYPTED_CONTENT,
                    esl = e,
                    data = data,
                    InputReceived = true
                };
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises a combined poll-timeout and disassociate event when someone is subscribed;
        /// otherwise it only logs.
        /// </summary>
        internal void OnPollTimeOut(RfEslLabel e)
        {
            var handler = EslAssociateEvent;
            if (handler != null)
            {
                EslEventArgs args = new EslEventArgs()
                {
                    esl = e,
                    PollTimeout = true,
                    Disassociated = true
                };
                EslAssociateEvent?.Invoke(this, args);
            }
            else
            {
                EslNetworkController.LogMessage(e, "OnPollTimeOut()");
            }
        }

        internal void OnCommandTimeout(RfEslLabel e)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = true
            };
            e.Status = EslStatus.COMMAND_TIMEOUT;
            EslCommandEvent?.Invoke(this, args);
        }

        internal void OnCommandPending(RfEslLabel e)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = false,
                CommandCompleted = false
            };
            EslCommandEvent?.Invoke(this, args);
        }

        internal void OnRfTestCommand(RfEslLabel esl, byte[] rf_test_data)
        {
            if (rf_test_data == null || rf_test_data.Length == 0)
                return;
            if (Config.LogMessages)
            {
                StringBuilder s = new StringBuilder();
                s.AppendFormat("OnRfTestCommand(");
                foreach (byte b in rf_test_data)
                    s.AppendFormat("{0:x2}", b);
                s.Append(")");
                EslNetworkController.LogMessage(esl, s.ToString());
            }

            EslEventArgs args = new EslEventArgs()
            {
                esl = esl,
                data = rf_test_data
            };
            EslRfTestEvent?.Invoke(this, args);
        }
            
        /// <summary>
        /// If the label can resend the failed frames, a verify-error event is raised and the update
        /// goes on. Otherwise it turns into an image update error with data [error, imageId].
        /// </summary>
        internal void OnImageVerifyError(RfEslLabel esl, byte ImageId, EslCmdError error, List<UInt16> error_frames)
        {
            EslNetworkController.LogMessage(esl, "OnImageVerifyError(" + ImageId + ")");
            if (esl.ResendImageData(ImageId, error_frames))
            {
                EslEventArgs args = new EslEventArgs()
                {
                    esl = esl,
                };
                EslImageVerifyErrorEvent?.Invoke(this, args);
                return;
            }
            OnImageUpdateError(esl, EslCmdError.IMAGE_ID_ERROR, new byte[] { (byte)error, ImageId });
        }

        internal void OnImageVerifyError(RfEslLabel esl, byte ImageId, EslCmdError error, byte[] error_frames)
        {
            if (esl.ResendImageData(ImageId, error_frames))
            {
                EslNetworkController.LogMessage(esl, "OnImageVerifyError(" + ImageId + ")");
                EslEventArgs args = new EslEventArgs()
                {
                    esl = esl,
                };
                EslImageVerifyErrorEvent?.Invoke(this, args);
                return;
            }
            OnImageUpdateError(esl, EslCmdError.IMAGE_ID_ERROR, new byte[] { (byte)error, ImageId });
        }

        /// <summary>
        /// Only display busy, unhandled image and update busy are non-fatal. Every other error
        /// code, including success, counts as fatal here.
        /// </summary>
        internal static bool IsFatalImageUpdateError(EslCmdError error)
        {
            switch (error)
            {
                case EslCmdError.DISPLAY_BUSY_ERROR:
                case EslCmdError.IMAGE_UNHANDLED_ERROR:
                case EslCmdError.IMAGE_UPDATE_BUSY:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Stops tracking the label's image. With at least two data bytes, the image id in data[1]
        /// is dequeued; a non-fatal error that left the queue intact is logged as a warning and no
        /// event is raised. Bit 0x80 of that byte prints as 'R', so 0x83 logs as "3R". Otherwise
        /// the event is raised, then a non-zero error purges all queued images while zero clears
        /// the waiting flags.
        /// </summary>
        internal void OnImageUpdateError(RfEslLabel e, EslCmdError error, byte[] data)
        {
            e.Status = EslStatus.IMAGE_UPDATE_FAILED;
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                error = error,
                data = data,
                ImageUpdateFailed = true
            };

            if (ImageUpdateList.ContainsKey(e.MAC64))
                ImageUpdateList.Remove(e.MAC64);

            if (data != null && data.Length >= 2)
            {
                var broken = e.Dequeue(data[1]);
                if (!IsFatalImageUpdateError(error) && !broken)
                {
                    byte imageId = (byte)(args.data[1] & ~0x80);
                    EslNetworkController.LogMessage(this, $"Display Update warning ({imageId}{((args.data[1] & 0x80) != 0 ? "R" : "")} {error})");
                    return;
                }
            }
            EslImageUpdateEvent?.Invoke(this, args);

            if (error != 0)
            {
                e.Purge(EslCmdType.IMAGE);
                e.DequeueAll();
            }
            else
            {
                e.WaitResponse = 0;
            }

        }

        /// <summary>
        /// FIRMWARE_INVALID_ERROR fails every label in FirmwareUpdateList and forgets the staged
        /// firmware; any other error fails only this label. The failures are first copied into a
        /// separate list because the loop removes entries from FirmwareUpdateList.
        /// </summary>
        internal void OnEslFirmwareUpdateError(RfEslLabel esl, EslCmdError error)
        {
            EslEventArgs args = new EslEventArgs()
            {
                FirmwareUpdateFailed = true,
                esl = esl,
                error = error,
            };
            List<EslLabel> failed = new List<EslLabel>();
            if (error == EslCmdError.FIRMWARE_INVALID_ERROR)
            {
                foreach (EslLabel atfl in FirmwareUpdateList.Values)
                    failed.Add(atfl);
                _FirmwareLoaded = null;
            }
            else
            {
                failed.Add(esl);
            }

            foreach (RfEslLabel sftl in failed)
            {
                RfEslLabel atfl = sftl;
                atfl.Status = EslStatus.FIRMWARE_UPDATE_FAILED;
                if (FirmwareUpdateList.ContainsKey(atfl.MAC64))
                {
                    FirmwareUpdateList.Remove(atfl.MAC64);
                }
                atfl.IsFirmwareDirty = false;
                atfl.WaitResponse &= EslCmdFlag.ClearFirmware;
                if (EslFirmwareUpdateEvent != null)
                {
                    EslNetworkController.LogMessage(atfl, "OnEslFirmwareUpdateError(" + error + ")(" + FirmwareUpdateList.Count + ")");
                    // Every event in the loop carries the same args, whose esl is the reporting
                    // label, not the label in the current loop step.
                    EslFirmwareUpdateEvent(this, args);
                }
                else
                {
                    EslNetworkController.LogException(atfl, "OnEslFirmwareUpdateError(" + error + ")(" + FirmwareUpdateList.Count + ")");
                }
            }
        }

        /// <summary>
        /// The label is added and its data rate counted only once, so a repeated queue event does
        /// not inflate _DataPacketsPerSecond.
        /// </summary>
        internal void OnEslFirmwareUpdateQueued(RfEslLabel e)
        {
            EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateQueued(" + FirmwareUpdateList.Count + ")");
            EslEventArgs args = new EslEventArgs()
            {
                FirmwareUpdateQueued = true,
                esl = e
            };
            e.Status = EslStatus.FIRMWARE_UPDATE_STARTED;
            if (FirmwareUpdateList.ContainsKey(e.MAC64) == false)
            {
                FirmwareUpdateList.Add(e.MAC64, e);
                UpdateDataPacketsPerSecond(e, true);
            }
            EslFirmwareUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Formats the payload as hex for the log, or "-" when empty. data is read for its length,
        /// so it must not be null.
        /// </summary>
        internal void OnEslErrorReport(RfEslLabel esl, EslCmdError error, byte[] data)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = esl,
                data = data,
                error = error
            };
            var s = new StringBuilder("OnEslErrorReport(" + error + ", ");
            if (data.Length == 0)
            {
                s.Append("-");
            }
            else
            {
                foreach (var b in data)
                {
                    s.AppendFormat(string.Format("{0:X2}", b));
                }
            }
            s.Append(")");
            if (EslErrorEvent != null)
            {
                EslNetworkController.LogMessage(esl, s.ToString());
                EslErrorEvent(this, args);
            }
            else
            {
                EslNetworkController.LogException(esl, s.ToString());
            }
        }

        /// <summary>
        /// Only a final completion removes the label from ImageUpdateList. Every call marks the
        /// image completed and clears the label's image wait flag.
        /// </summary>
        internal void OnImageUpdateEvent(RfEslLabel e, byte ImageId, bool done)
        {
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                ImageUpdateCompleted = true,
                data = new byte[] { ImageId }
            };

            if (done)
            {
                if (ImageUpdateList.ContainsKey(e.MAC64))
                {
                    ImageUpdateList.Remove(e.MAC64);
                }
            }
            e.Status = EslStatus.IMAGE_UPDATE_COMPLETED;
            e.WaitResponse &= EslCmdFlag.ClearImage;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        internal void OnImageVerifyingEvent(RfEslLabel e, byte[] data)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                ImageUpdateVerifying = true,
                data = data
            };
            e.Status = EslStatus.IMAGE_PROCESSING;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// The label's reply carries MemoryShortage in 4 bytes and, optionally, MemoryLeft in the
        /// next 4; shorter data keeps the previous values. Images are sent only with no shortage
        /// and less than 32768 left. The packet count plus 2 is deducted, so 1000 left and 48
        /// packets leaves 950, and too little leaves 0. A refused parallel slot returns without
        /// raising the event.
        /// </summary>
        internal void OnImageUpdateRequestEvent(RfEslLabel e, byte[] data)
        {
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
            };
            int offset = 0;

            CurrentImageUpdateRequest = DateTime.UtcNow;
            PingBaseStation = PING_INTERVAL;
            if (data != null && data.Length >= 4)
            {
                MemoryShortage = BinArray.ReadUInt32(data, ref offset);
                if (data.Length >= 8)
                    MemoryLeft = BinArray.ReadUInt32(data, ref offset);
            }
            if (MemoryShortage == 0 && MemoryLeft < 32768)
            {
                if (!e.IsBusy)
                {
                    if (!ImageUpdateList.ContainsKey(e.MAC64))
                    {
                        if (!RequestParallelUpdate(e, false))
                            return;
                    }
                    else
                    {
                        EslNetworkController.LogMessage(e, "Unexpected image status!");
                    }

                    if (MemoryLeft != 0)
                    {
                        uint imagePackets = (uint)(2 + e.Images.PacketCount);
                        MemoryLeft = (MemoryLeft > imagePackets) ? MemoryLeft - imagePackets : 0;
                    }

                    if (!ImageUpdateList.ContainsKey(e.MAC64))
                    {
                        ImageUpdateList.Add(e.MAC64, e);
                        UpdateDataPacketsPerSecond(e, false);
                    }
                    e.SendAllImageData();
                }
            }
            else
            {
                MemoryLeft = 0;
            }
            EslImageUpdateRequestEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Marks the link down as a scheduled reset and arms AutoReconnectTimer with the same due
        /// time and period. It keeps firing every retry_time until AutoReconnectTimer_Tick disarms
        /// it.
        /// </summary>
        private void OnBaseStationResetEvent(int retry_time = 5000)
        {
            OnBaseStationConnectionEvent(false, true);
            EslNetworkController.LogMessage(this, "BaseStation Reset Event");
            if (AutoReconnectTimer != null)
                AutoReconnectTimer.Change(retry_time, retry_time);
        }

        /// <summary>
        /// Marks the link down, forgets in-flight transfers and reports which command id went
        /// unanswered.
        /// </summary>
        private void OnBaseStationTimeoutEvent(BsCmdId CmdId)
        {
            OnBaseStationConnectionEvent(false, false);
            ResetCounters();
            var e = new EbsEventArgs()
            {
                ebs = this,
                Connected = false,
                CommandTimeout = true,
                error = EslCmdError.TIMEOUT_ERROR,
                data = new byte[] { (byte)CmdId }
            };
            BaseStationTimeoutEvent?.Invoke(e);
        }

        /// <summary>
        /// With a command, the event data is its id followed by its payload. PingCallback passes
        /// null after long offline periods, which gives null data.
        /// </summary>
        private void OnBaseStationFatalErrorEvent(BaseStationCmd Cmd)
        {
            byte[] data;
            data = new byte[1 + (Cmd?.Data != null ? Cmd.Data.Length : 0)];
            data[0] = (byte)(Cmd?.CmdId ?? BsCmdId.BOOT_EVENT);
            if (Cmd?.Data != null)
                Array.Copy(Cmd.Data, 0, data, 1, Cmd.Data.Length);

            var e = new EbsEventArgs()
            {
                ebs = this,
                FatalError = true,
                CommandTimeout = true,
                error = EslCmdError.TIMEOUT_ERROR,
                data = Cmd == null ? null : data
            };
            OnBaseStationConnectionEvent(false, false);
            ResetCounters();
            BaseStationTimeoutEvent?.Invoke(e);
        }

        /// <summary>
        /// Does nothing when the state is unchanged. A null state does not equal false, so the
        /// first false still runs once. Any change clears tracking and the staged firmware. Going
        /// down disassociates all labels. Coming up queues MAC and version queries, whose replies
        /// then run RequestAllSettings through the RequestSettings flag.
        /// </summary>
        internal void OnBaseStationConnectionEvent(bool connected, bool scheduledReset = false)
        {
            if (_connected == connected)
                return;
            ResetCounters();
            EbsConnectedTime = 0;
            FirmwareLoaded = null;
            FirmwarePacketCount = 0;

            if (_connected != null && connected == false)
                EbsReconnectedTime = 0;
            _connected = connected;
            if (connected == false)
            {
                DisassociateAllLabels();
            }
            else
            {
                RequestSettings = true;
                RequestEssentials();
            }
            var args = new EbsEventArgs()
            {
                ebs = this,
                Connected = connected,
                ScheduledReset = scheduledReset
            };
            BaseStationConnectionEvent?.Invoke(args);
        }

        internal void RequestEssentials()
        {
            try
            {
                GetMac();
                GetVersion();
            }
            catch (Exception e)
            {
                EslNetworkController.LogException(this, e.Message);
            }
        }
        /// <summary>
        /// Queues channel, name, LAN ID and PAN ID queries, the label list request and the two
        /// radio option queries. None of them waits, so the replies arrive later in order.
        /// </summary>
        internal void RequestAllSettings()
        {
            try
            {
                GetRFChannel();
                GetLocalName();
                GetLandId();
                GetPanId();
                RequestEslList();
                GetDynamicPollIntervals();
                GetRadioTuning_SERange();
            }
            catch(Exception e)
            {
                EslNetworkController.LogException(this, e.Message);
            }
        }

        /// <summary>
        /// Clears firmware tracking and sets HasInfo false for the label, so its information has to
        /// be fetched again after the new firmware.
        /// </summary>
        internal void OnEslFirmwareUpdateCompleteEvent(RfEslLabel e)
        {
            if (FirmwareUpdateList.ContainsKey(e.MAC64))
                FirmwareUpdateList.Remove(e.MAC64);
            e.Status = EslStatus.FIRMWARE_UPDATE_COMPLETED;
            e.HasInfo = false;
            e.IsFirmwareDirty = false;
            e.WaitResponse &= EslCmdFlag.ClearFirmware;
            EslEventArgs args = new EslEventArgs()
            {
                esl = e,
                FirmwareUpdateCompleted = true,
                FirmwareUpdateQueued = false
            };
            if (EslFirmwareUpdateEvent != null)
            {
                EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateCompleteEvent(" + FirmwareUpdateList.Count + ")");
                EslFirmwareUpdateEvent(this, args);
            }
            else
            {
                EslNetworkController.LogException(e, "OnEslFirmwareUpdateCompleteEvent(" + FirmwareUpdateList.Count + ")");
            }
        }

#endregion
        /// <summary>
        /// While a remote client is relaying, label commands are dropped without any notice;
        /// station commands are always queued.
        /// </summary>
        internal void EnqueueCmd(Cmd cmd)
        {
            if (!ExternallyConnected || cmd.Type != CmdType.ESL)
            {
                lock (txQueue)
                {
                    txQueue.Enqueue(cmd);
                }
            }
        }
        /// <summary>
        /// Returns true only when a new update request was sent to the label. Inside the 5 second
        /// window with no memory budget, it waits. An image with no packets (2 overhead only) fails
        /// with a content error. If the image fits in MemoryLeft it is sent directly and false is
        /// returned, so 30 packets against 500 left sends 32 and leaves 468. Otherwise it asks the
        /// label and opens a new 5 second window.
        /// </summary>
        internal bool ImageUpdateRequest(RfEslLabel e)
        {
            if (!e.IsPending)
                return false;
            if (e.IsBusy)
                return false;
            if (DateTime.UtcNow < CurrentImageUpdateRequest && MemoryLeft == 0)
                return false;
            if (!ImageUpdateList.ContainsKey(e.MAC64))
            {
                if (!RequestParallelUpdate(e, false))
                    return false;
            }
            uint imagePackets = (uint)(2 + e.Images.PacketCount);
            if (imagePackets == 2)
            {
                OnImageUpdateError(e, EslCmdError.IMAGE_CONTENT_ERROR, null);
                return false;
            }
            if (imagePackets != 2 && imagePackets < MemoryLeft)
            {
                if (!ImageUpdateList.ContainsKey(e.MAC64))
                {
                    ImageUpdateList.Add(e.MAC64, e);
                    UpdateDataPacketsPerSecond(e, false);
                }
                MemoryLeft -= imagePackets;
                e.SendAllImageData();
                return false;
            }
            if (DateTime.UtcNow < CurrentImageUpdateRequest)
                return false;
            CurrentImageUpdateRequest = DateTime.UtcNow.AddSeconds(5);
            e.RequestImageUpdate(); // Base will call OnImageUpdateRequestEvent if ESL responds
            // The poll counter restarts so later code can tell how many polls passed since this
            // request.
            e.PollsReceived = 0; // so we can keep track
            return true;
        }

        internal bool FirmwareUpdateRequest(RfEslLabel e)
        {
            if (!RequestParallelUpdate(e, true))
                return false;
            if (!e.RequestFirmwareUpdate())
                return false;
            OnEslFirmwareUpdateQueued(e);
            return true;
        }

        /// <summary>
        /// Releases the send hold after the NAK delay. The counter check uses its value before
        /// incrementing, so the call that finds 101 already counted, the 102nd without an
        /// acknowledgement in between, purges every queued command.
        /// </summary>
        private void delayTimerCallback(Object stateInfo)
        {
            txHold = false;
            if (_tx_retry_count++ > 100)
            {
                _tx_retry_count = 0;
                Purge(null);
            }
            retryDelayTimer.Dispose();
        }

        /// <summary>
        /// Fires 5 seconds after the last station command was written. If any reply is still owed,
        /// it counts a timeout, closes the transport and marks the link down; ESLCommThread then
        /// sees the closed transport and reopens it.
        /// </summary>
        private void timeoutTimerCallback(Object stateInfo)
        {
            txHold = false;
            timeoutTimer.Change(-1, -1);        //Disable the timer
            if (expectedResponses > 0)
            {
                expectedResponses = 0;
                _rx_timeout++;
                comm?.Close();
                OnBaseStationConnectionEvent(false);
            }
            EslNetworkController.LogMessage(this, "No response from base station");
        }

        private Thread ESLCommThread = null;
        private Thread RxEventThread = null;
        private Thread RxEbs50EventThread = null;

        /// <summary>
        /// Loops until StopThreads. With the link open, it writes queued commands unless a NAK hold
        /// is active, then reads at most one packet per pass. A closed link is marked down, closed,
        /// reopened after PING_CHECK, and given another 5 seconds if it is still closed. Any
        /// exception closes the transport and marks the link down.
        /// </summary>
        private void ESLCommThread_DoWork(object sender)
        {
            EbsBaseStation ebs = (EbsBaseStation)sender;
            CrcTool Crc = new CrcTool(CrcTool.CrcCodeTypes.Crc16);

            timeoutTimer = new Timer(timeoutTimerCallback, this, -1, -1);
            byte[] rx_packet = new byte[255];
            ulong crc;
            byte[] crc_b = new byte[2];
            Cmd tx = null;
            Cmd rx;
            int count, offset;
            int count_in = 0;
            int ncmds = 0;
            while (StopThreads == false)
            {
                try
                {
                    if (comm?.IsOpen() == true)
                    {
                        // Send
                        lock (txQueue)
                        {
                            ncmds = txQueue.Count;
                        }
                        // Sending stops at the first short write, and that command stays queued.
                        // Station commands arm the 5 second watchdog and raise expectedResponses,
                        // while label commands do not.
                        if (ncmds > 0 && (txHold == false))
                        {
                            while (ncmds > 0 && txHold == false)
                            {
                                lock (txQueue)
                                {
                                    tx = txQueue.Peek();
                                }
                                if (comm.Write(tx) != tx.Length)
                                {
                                    EslNetworkController.WriteLnIf(Config.LogComm, ">> " + comm.GetName() + " " + tx + "FAILED!!!");
                                    break;
                                }
                                EslNetworkController.WriteLnIf(Config.LogComm, ">> " + comm.GetName() + " " + tx);
                                _tx_packets++;
                                if (tx.Type == CmdType.BS)
                                {
                                    timeoutTimer.Change(5000, 0);   // Start Timeout-timer
                                    expectedResponses++;
                                }
                                lock (txQueue)
                                {
                                    txQueue.Dequeue(tx);
                                    ncmds = txQueue.Count;
                                }
                            }
                            comm.Flush();
                        }

                        // receive
                        if (comm.BytesToRead() >= 3)
                        {
                            // A frame starts with 'B' or 'E' followed by two more header bytes,
                            // the third being the payload length. Any other first byte except 'P'
                            // is skipped one byte at a time until a frame start appears.
                            comm.Read(rx_packet, 0, 1);
                            if (rx_packet[0] == 'B' || rx_packet[0] == 'E')
                            {
                                comm.Read(rx_packet, 1, 2);
                                // len + 2 bytes follow the header: the payload and two CRC bytes.
                                // With len 4, bytes 3 to 8 are read, and the CRC sits at 7 (low)
                                // and 8 (high). A zero-byte read throws, which drops the link.
                                count_in = rx_packet[2];
                                count_in += 2;
                                offset = 0;
                                do
                                {
                                    count = comm.Read(rx_packet, 3 + offset, count_in - offset);
                                    if (count == 0)
                                        throw new InvalidDataException();
                                    offset += count;
                                }
                                while (offset < count_in && count != 0);

                                // The CRC is checked only when both CRC bytes are non-zero. It
                                // covers header and payload, len + 3 bytes. A mismatch clears
                                // pending replies and the send hold, and skips the packet.
                                if ((rx_packet[count_in + 2] != 0) && (rx_packet[count_in + 1] != 0))
                                {
                                    crc = Crc.ComputeCRC16(rx_packet, count_in + 3 - 2, 0) & 0xffff;
                                    if (rx_packet[count_in + 2] != ((crc & 0xff00) >> 8) || rx_packet[count_in + 1] != (crc & 0xff))
                                    {
                                        expectedResponses = 0;
                                        txHold = false;
                                        _rx_checksum_error++;
                                        EslNetworkController.LogMessage(this, "RX Checksum error.");
                                        continue;
                                    }
                                }

                                rx = Cmd.Create(rx_packet);
                                _rx_packets++;

                                if (rx.CmdId != 0)       // Filter keep alive
                                    EslNetworkController.WriteLnIf(Config.LogComm, "<< " + comm.GetName() + " " + rx);

                                // While connected, traffic restarts the 30 second countdown only
                                // when every setting is known, so queries for missing ones keep
                                // going. While disconnected, the countdown is cut to 2 to probe
                                // soon, unless a firmware update is running.
                                if (Connected)
                                {
                                    if (!HasMissingSettings)
                                        PingBaseStation = PING_INTERVAL;
                                }
                                else
                                {
                                    if (PingBaseStation > 2 && UpdateProgressCallBack == null)
                                        PingBaseStation = 2;
                                }
                                if (rx.Type == CmdType.ESL)
                                {
                                    lock (rxQueue)
                                    {
                                        rxQueue.Enqueue(rx);
                                    }
                                    rxQueueEvent.Set();
                                }
                                else if (rx.Type == CmdType.BS)
                                {
                                    // The watchdog is disarmed once every owed reply has arrived.
                                    // A reply nobody waited for also disarms it.
                                    if (expectedResponses == 0 || --expectedResponses == 0)
                                        timeoutTimer.Change(-1, -1);  // Disable Timeout-timer only if message was from BS
                                    switch (((BaseStationCmd)rx).CmdId)
                                    {
                                        // A NAK holds sending for PING_CHECK ms and is not passed
                                        // on. An ACK only resets the retry counter. Every other
                                        // station reply, errors included, goes to the receive
                                        // thread.
                                        case BsCmdId.BUFFER_ERROR: // NAK!
                                            txHold = true;
                                            EslNetworkController.LogMessage(comm.GetName() + " NAK " + rx);
                                            _tx_retried_packets++;
                                            retryDelayTimer = new Timer(delayTimerCallback, this, PING_CHECK, -1);
                                            break;
                                        case BsCmdId.ACKNOWLEDGED:
                                            _tx_retry_count = 0;
                                            break;
                                        case BsCmdId.INTERNAL_ERROR:
                                        default:
                                            _tx_retry_count = 0;
                                            lock (rxQueue)
                                            {
                                                rxQueue.Enqueue(rx);
                                            }
                                            rxQueueEvent.Set();
                                            break;
                                    }
                                }
                            }
                            else if (rx_packet[0] == 'P')
                            {
                                // A 'P' byte is a one-byte keep-alive that only touches the ping
                                // countdown, following the same connected and disconnected rules
                                // as full packets.
                                if (Connected)
                                {
                                    PingBaseStation = PING_INTERVAL;
                                }
                                else
                                {
                                    if (PingBaseStation > 2 && UpdateProgressCallBack == null)
                                        PingBaseStation = 2;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Connected)
                            OnBaseStationConnectionEvent(false);
                        try
                        {
                            comm?.Close();
                            try
                            {
                                Thread.Sleep(PING_CHECK);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                            comm?.Open();
                        }
                        catch (Exception e)
                        {
                            EslNetworkController.LogException(this, "Comm.Open: " + e.Message);
                        }
                        if (comm?.IsOpen() != true)
                        {
                            try
                            {
                                Thread.Sleep(5000);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        EslNetworkController.LogException(this, "Comm.Close: " + e.Message);
                        comm?.Close();
                    }
                    catch
                    {
                    }
                    OnBaseStationConnectionEvent(false);
                }
                try
                {
                    Thread.Sleep(1);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        /// <summary>
        /// Label packets with an invalid MAC are dropped. A label is created only by association,
        /// poll, info, active-poll-interval or reactivate packets, so other packets from unknown
        /// labels are ignored. Processing happens outside the lock. Station replies update caches
        /// and events.
        /// </summary>
        private void HandleBaseStationCommand(Cmd cmd)
        {
            RfEslLabel esl = null;
            if (cmd.Type == CmdType.ESL)
            {
                MAC_Address mac = new MAC_Address(((EslCmd)cmd).mac);
                if (!mac.IsValid)
                {
                    EslNetworkController.LogMessage(this, "Invalid MAC: " + mac.ToLongString());
                    return;
                }
                try
                {
                    Monitor.Enter(_LabelList);
                    // determine if this message is from a known label...
                    EslCmdId CmdId = (EslCmdId)cmd.CmdId;
                    if (!_LabelList.ContainsKey(mac.Int64))
                    {
                        if (CmdId == EslCmdId.ASSOCIATE ||
                                CmdId == EslCmdId.POLL ||
                                CmdId == EslCmdId.INFO ||
                                CmdId == EslCmdId.ACTIVE_POLL_INTERVAL ||
                                CmdId == EslCmdId.REACTIVATE_EVENT)
                        {
                            esl = new RfEslLabel(this, mac);
                            _LabelList.Add(esl.MAC64, esl);
                            esl.Status = EslStatus.ASSOCIATED;
                        }
                    }
                    else
                    {
                        esl = _LabelList[mac.Int64];
                        esl.Status = EslStatus.POLLING;
                    }
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }

                if (esl != null)
                {
                    esl.ProcessEslCommand(cmd, this);
                }
            }
            else if (cmd.Type == CmdType.BS)
            {
                bool changed = false;
                switch ((BsCmdId)cmd.CmdId)
                {
                    case BsCmdId.RESET:
                        OnBaseStationResetEvent(5000);
                        break;
                    case BsCmdId.MAC_ADDRESS:
                        if ((cmd.Data?.Length ?? 0) == 8)
                        {
                            MAC_Address mac = new MAC_Address(cmd.Data, 0, 6);
                            // A new MAC is accepted only when IsValidEbs holds. A change on a
                            // non-EBS50 that already had a MAC forces a reconnect. On EBS50 only
                            // the low 24 bits are kept and the upper bits come from the constant.
                            if (mac.Int64 != _mac?.Int64 && mac.IsValidEbs)
                            {
                                changed = true;
                                if (Variant != EslBaseStationVariant.EBS50 && _mac != null)
                                {
                                    OnBaseStationResetEvent(5000);
                                }
                                else if (Variant == EslBaseStationVariant.EBS50)
                                {
                                    mac = new MAC_Address(0x3889DC000000 | (mac.Int64 & 0xFFFFFF));
                                }
                                _mac = mac;
                            }
                            if (_mac != null && RequestSettings)
                            {
                                RequestSettings = false;
                                RequestAllSettings();
                            }
                        }
                        break;

                    case BsCmdId.LOCAL_NAME:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            StringBuilder Name = new StringBuilder(cmd.Data.Length);
                            foreach (byte b in cmd.Data)
                                Name.Append((char)b);
                            if (Name.ToString().Equals(_name) == false)
                            {
                                changed = true;
                                _name = Name.ToString();
                                UpdateRadioConfigFile("name", _name);
                            }
                        }
                        break;

                    case BsCmdId.LAN_ID:
                        // Decoded big-endian, so 12 34 gives 0x1234, stored in the config file as
                        // "1234". A change of a known value on non-EBS50 forces a reconnect, while
                        // the first value or any EBS50 change disassociates all labels.
                        if ((cmd.Data?.Length ?? 0) == 2)
                        {
                            UInt16 LanId = cmd.Data[0];
                            LanId <<= 8;
                            LanId += cmd.Data[1];
                            if (LanId != _lanId)
                            {
                                changed = true;
                                UpdateRadioConfigFile("lanid", LanId.ToString("X4"));
                                if (_lanId != null && Variant != EslBaseStationVariant.EBS50)
                                {
                                    OnBaseStationResetEvent(5000);
                                }
                                else
                                    DisassociateAllLabels();
                                _lanId = LanId;
                            }
                        }
                        break;

                    case BsCmdId.PAN_ID:
                        if ((cmd.Data?.Length ?? 0) == 2)
                        {
                            UInt16 PanId = cmd.Data[0];
                            PanId <<= 8;
                            PanId += cmd.Data[1];
                            if (PanId != _panId)
                            {
                                changed = true;
                                UpdateRadioConfigFile("panid", PanId.ToString("X4"));
                                if (_panId != null && Variant != EslBaseStationVariant.EBS50)
                                {
                                    OnBaseStationResetEvent(5000);
                                }
                                else
                                    DisassociateAllLabels();
                                _panId = PanId;
                            }
                        }
                        break;

                    case BsCmdId.RF_CHANNEL:
                        // The same change rules as LAN and PAN ID apply: a reconnect for non-EBS50
                        // with a known channel, otherwise disassociation. The config file gets the
                        // channel as a decimal number.
                        if ((cmd.Data?.Length ?? 0) == 1)
                        {
                            byte b = (byte)cmd.Data[0];
                            UInt16 NewChannel = b;
                            if (NewChannel != _channel)
                            {
                                changed = true;
                                UpdateRadioConfigFile("channel", b.ToString());
                                if (_channel != null && Variant != EslBaseStationVariant.EBS50)
                                {
                                    OnBaseStationResetEvent(5000);
                                }
                                else
                                    DisassociateAllLabels();
                                _channel = b;
                            }
                        }
                        break;

                    case BsCmdId.BOOT_EVENT:
                        EslNetworkController.LogMessage(this, "Base station reboot");
                        OnBaseStationResetEvent(5000);
                        break;

                    // The first byte selects the kind. 2 means the staged firmware version, whose
                    // remaining bytes become _FirmwareLoaded. Above 3 the whole payload, first
                    // byte included, is the running version, so its first character is that byte.
                    // Values 0, 1 and 3 are ignored.
                    case BsCmdId.VERSION:
                        if ((cmd.Data?.Length ?? 0) > 1)
                        {
                            int offset = 0;
                            byte type;
                            type = BinArray.ReadByte(cmd.Data, ref offset);
                            if (type == 2)   // Loaded FW version
                            {
                                _FirmwareLoaded = "";
                                while (offset < cmd.Data.Length)
                                {
                                    type = BinArray.ReadByte(cmd.Data, ref offset);
                                    _FirmwareLoaded += String.Format("{0}", (char)type);
                                }
                            }
                            else if (type > 3)
                            {       // Running version
                                StringBuilder version = new StringBuilder(cmd.Data.Length - 1);
                                foreach (byte b in cmd.Data)
                                    version.Append((char)b);
                                if (version.ToString().Equals(_version) == false)
                                {
                                    changed = true;
                                    _version = version.ToString();
                                }

                                // The variant follows the version family: an "IBM" prefix makes
                                // any non-EBS30/31 station an EBS30, and an "IBU" prefix makes any
                                // non-EBS40/41 station an EBS40.
                                if (_version.Length >= 8 && _version.Substring(0, 3).Equals("IBM") && Variant != EslBaseStationVariant.EBS30 && Variant != EslBaseStationVariant.EBS31)
                                {
                                    Variant = EslBaseStationVariant.EBS30;
                                    changed = true;
                                }
                                else if (_version.Length >= 8 && _version.Substring(0, 3).Equals("IBU") && Variant != EslBaseStationVariant.EBS40 && Variant != EslBaseStationVariant.EBS41)
                                {
                                    Variant = EslBaseStationVariant.EBS40;
                                    changed = true;
                                }
                                if (MAC != null && RequestSettings)
                                {
                                    RequestSettings = false;
                                    RequestAllSettings();
                                }
                            }
                        }
                        break;

                    case BsCmdId.MIN_MAX_ESL_COUNT:
                        // Both limits are decoded big-endian from four bytes. Shorter replies
                        // leave the cached values unchanged.
                        if ((cmd.Data?.Length ?? 0) >= 4)
                        {
                            _EslLoad.MinLoad = cmd.Data[0];
                            _EslLoad.MinLoad = _EslLoad.MinLoad * 256 + cmd.Data[1];
                            _EslLoad.MaxLoad = cmd.Data[2];
                            _EslLoad.MaxLoad = _EslLoad.MaxLoad * 256 + cmd.Data[3];
                        }
                        break;

                    case BsCmdId.ENERGY_SCAN:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            _ScanResults = new byte[cmd.Data.Length];
                            Array.Copy(cmd.Data, _ScanResults, cmd.Data.Length);
                        }
                        break;

                    case BsCmdId.ACTIVATE:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            // The first byte is the label count. It completes a start request with
                            // any count, and a stop request only with 0. A count of 0 also forces
                            // a reconnect on non-EBS50 stations, and disassociates all labels on
                            // EBS50.
                            int NumberOfEsls = cmd.Data[0];
                            var pending = pendingActivationRequest;
                            if (pending != null && (!pending.Stopping || NumberOfEsls == 0))
                                pending.Reply.TrySetResult(NumberOfEsls);
                            if (NumberOfEsls == 0)
                            {
                                if (Variant != EslBaseStationVariant.EBS50)
                                {
                                    OnBaseStationResetEvent(5000);
                                }
                                else
                                    DisassociateAllLabels();
                            }
                        }
                        break;

                    case BsCmdId.RF_TEST:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            _RfTestResult = cmd.Data[0];
                            DisassociateAllLabels();
                        }
                        else
                        {
                            _RfTestResult = -1;
                        }
                        break;

                    case BsCmdId.MEMORY_STATS:
                        if ((cmd.Data?.Length ?? 0) >= 4)
                        {
                            _MemoryLeft = cmd.Data[0] << 24;
                            _MemoryLeft |= cmd.Data[1] << 16;
                            _MemoryLeft |= cmd.Data[2] << 8;
                            _MemoryLeft |= cmd.Data[3];
                        }
                        else
                        {
                            _MemoryLeft = -1;
                        }
                        break;

                    case BsCmdId.SOFTWARE_DATA:
                        break;

                    case BsCmdId.SOFTWARE_EXECUTE:
                        break;

                    case BsCmdId.REPORT_ALL_ESLS:
                        // The two-byte count is big-endian, so 01 02 gives 258; shorter data sets
                        // 0.
                        if ((cmd.Data?.Length ?? 0) >= 2)
                        {
                            _ReportedEslCount = cmd.Data[0];
                            _ReportedEslCount *= 256;
                            _ReportedEslCount += cmd.Data[1];
                        }
                        else
                        {
                            _ReportedEslCount = 0;
                        }
                        break;
                    case BsCmdId.DYNAMIC_POLL_INT_CMD:
                        _DynamicPollIntervalRcvd = (cmd.Data?.Length ?? 0) < 1 || cmd.Data[0] != 1 ? false : true;
                        break;
                    case BsCmdId.SELECT_RADIO_CMD:
                        // The completion event is raised here, before any reconnect, so
                        // subscribers see the reply first. A reconnect follows only when a
                        // previously known value changed.
                        var previousRadioSERange = _RadioTuning_SERangRcvd;
                        _RadioTuning_SERangRcvd = (cmd.Data?.Length ?? 0) < 1 || cmd.Data[0] != 1 ? false : true;
                        OnBaseStationCommandCompleteEvent((BaseStationCmd)cmd, changed);
                        if (previousRadioSERange != null && (cmd.Data?.Length ?? 0) >= 1 && previousRadioSERange != _RadioTuning_SERangRcvd)
                        {
                            OnBaseStationResetEvent(5000);
                        }
                        break;

                    case BsCmdId.INTERNAL_ERROR:
                        EslNetworkController.LogException(this, "Internal error: " + (cmd.Data != null ? Encoding.ASCII.GetString(cmd.Data) : "No data"));
                        OnBaseStationFatalErrorEvent((BaseStationCmd)cmd);
                        break;
                    case BsCmdId.PING:
                        OnBaseStationConnectionEvent(true);
                        break;
                    // Unknown station commands return here: no completion event, no hand-off to a
                    // waiting sender and no connection update.
                    default:
                        return;
                }

                // Every handled reply ends here, including those that scheduled a reset above, so
                // the link is reported connected again right away while the reconnect timer stays
                // armed.
                if ((BsCmdId)cmd.CmdId != BsCmdId.SELECT_RADIO_CMD)
                {
                    OnBaseStationCommandCompleteEvent((BaseStationCmd)cmd, changed);
                }
                if ((BsCmdId)cmd.CmdId != BsCmdId.VERSION)
                {
                    rxBsResponse = (BaseStationCmd)cmd;
                    rxBsEvent.Set();
                }
                OnBaseStationConnectionEvent(true);
            }
        }

        /// <summary>
        /// True while any of LAN ID, PAN ID, name or channel has not been reported. ESLCommThread
        /// then leaves the ping countdown running.
        /// </summary>
        private bool HasMissingSettings { get => !LanId.HasValue || !PanId.HasValue || Name == null || !Channel.HasValue; }
        private Timer PingTimer = null;

        /// <summary>
        /// Runs every second. While the countdown is positive it refreshes the rate estimates. When
        /// the countdown reaches zero it goes back to 30 and queries the first missing of PAN ID,
        /// LAN ID and name, or the channel as a keep-alive; a closed transport schedules a
        /// reconnect. It then advances the connected or disconnected timers.
        /// </summary>
        private void PingCallback(object state)
        {
            if (PingBaseStation > 0)
            {
                UpdatePacketsPerSecond();
                if (--PingBaseStation == 0)
                {
                    PingBaseStation = PING_INTERVAL;
                    try
                    {
                        if (comm?.IsOpen() == true)
                            if (!PanId.HasValue)
                                GetPanId();
                            else if (!LanId.HasValue)
                                GetLandId();
                            else if (Name == null)
                                GetLocalName();
                            else
                                GetRFChannel();
                        else
                        {
                            OnBaseStationResetEvent(5000);
                        }
                    }
                    catch (Exception e)
                    {
                        EslNetworkController.LogException(this, "Reconnect: " + e.Message);
                    }
                }
            }

            if (_connected == true)
            {
                if (EbsReconnectedTime >= 0)
                    EbsReconnectedTime++;
                EbsConnectedTime++;
                EbsDisconnectedTime = 0;
            }
            else
            {
                EbsConnectedTime = 0;
                EbsDisconnectedTime++;
                // Every 60 consecutive disconnected seconds, at 60, 120 and so on, a fatal error
                // event is raised; the count continues after each one.
                if (EbsDisconnectedTime != 0 && (EbsDisconnectedTime % MAX_EBS50_OFFLINE_TIME) == 0)
                {
                    OnBaseStationFatalErrorEvent(null);
                }
            }
        }

        /// <summary>
        /// Disarms itself, restarts the link, then sets a 5 second countdown, replacing the 2 that
        /// Start set. Exceptions are only traced.
        /// </summary>
        private void AutoReconnectTimer_Tick(object state)
        {
            try
            {
                if (AutoReconnectTimer != null)
                    AutoReconnectTimer.Change(-1, -1);
                Reset();
                PingBaseStation = 5;

                var args = new EbsEventArgs()
                {
                    ebs = this,
                    Connected = true
                };
                BaseStationResetEvent?.Invoke(args);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Reconnect exception: " + e.Message);
            }
        }
        /// <summary>
        /// Firmware needs staged firmware and a free slot below MAX_FIRMWAREUPDATECOUNT. Images are
        /// capped at one per connected second. The load check then admits data below 0.25, or poll
        /// rate/100 plus data rate/100 below 1. Example: 50 labels at 20 s give 0.025, and 10 + 2
        /// packets/s give 0.12, so the update is admitted. Past that, firmware needs an empty list,
        /// and images need at most 5 tracked images outside IMAGE_PROCESSING.
        /// </summary>
        internal bool RequestParallelUpdate(RfEslLabel esl, bool isFirmware)
        {
            if (isFirmware)
            {
                if (FirmwareLoaded == null)
                    return false;
                if (FirmwareUpdateList.Count >= MAX_FIRMWAREUPDATECOUNT && !FirmwareUpdateList.ContainsKey(esl.MAC64))
                    return false;
            }
            else
            {
                if (ImageUpdateList.Count >= (long)EbsConnectedTime)
                    return false;
            }
            double pollsPerSecond = PollsPerSecond * 10 / 1000;
            var cmdPacketsPerSecond = PacketsPerSecond(esl, isFirmware);
            var dataPacketsPerSecond = (DataPacketsPerSecond + cmdPacketsPerSecond) * 10 / 1000;

            if (dataPacketsPerSecond < 0.25 || 1 - pollsPerSecond - dataPacketsPerSecond > 0)
                return true;
            if (isFirmware)
                return FirmwareUpdateList.Count() == 0;

            return ImageUpdateList.Where(kvp => kvp.Value.Status != EslStatus.IMAGE_PROCESSING).Count() <= 5;
        }

        /// <summary>
        /// Firmware: FirmwarePacketCount / (poll interval × 10), so 400 packets at 20 s gives 2.
        /// Image: (PacketCount + 2) / (interval × 2), using ActivePollInterval when non-zero, so 38
        /// packets at 20 s gives 1.
        /// </summary>
        internal double PacketsPerSecond(RfEslLabel esl, bool isFirmware)
        {
            double data;
            if (isFirmware)
                data = (double)FirmwarePacketCount / (esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL) * 10f);
            else
                data = (double)(esl.Images.PacketCount + 2) / ((esl.ActivePollInterval != 0 ? esl.ActivePollInterval : esl.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL)) * 2f);
            return data;
        }

        internal double PollsPerSecond
        {
            get
            {
                if (_PollPerSecond == null)
                {
                    UpdatePacketsPerSecond();
                }
                return _PollPerSecond.Value;
            }
        }
        internal double DataPacketsPerSecond
        {
            get
            {
                if (_DataPacketsPerSecond == null)
                {
                    UpdatePacketsPerSecond();
                }
                return _DataPacketsPerSecond.Value;
            }
            set
            {
                _DataPacketsPerSecond = value;
            }
        }

        /// <summary>
        /// Adds one label's rate to the running total instead of recomputing. The image rate here
        /// uses Settings.PollInterval, not ActivePollInterval. While the total is still null the
        /// sum stays null, so the next read recomputes it in full. Errors are swallowed.
        /// </summary>
        internal void UpdateDataPacketsPerSecond(RfEslLabel esl, bool isFirmware)
        {
            try
            {
                if (!isFirmware && ImageUpdateList.ContainsKey(esl.MAC64))
                {
                    double data = (double)(esl.Images.PacketCount + 2) / ((esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL) * 2f));
                    _DataPacketsPerSecond = _DataPacketsPerSecond + data;
                }
                if (isFirmware && FirmwareUpdateList.ContainsKey(esl.MAC64))
                {
                    double data = (double)FirmwarePacketCount / (esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL) * 10f);
                    _DataPacketsPerSecond = _DataPacketsPerSecond + data;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Full recompute under the label lock. The poll rate is the sum of 1/interval, so three
        /// labels at 20 s give 0.15. The data rate adds tracked images not yet processing, and
        /// firmware only once FirmwarePacketCount is non-zero. With no labels the poll rate is
        /// taken as 25 and the data rate is 0.
        /// </summary>
        internal void UpdatePacketsPerSecond()
        {
            try
            {
                Monitor.Enter(_LabelList);

                double packetRate = 0;
                double dataRate = 0;
                foreach (var kvp in _LabelList.Values)
                {
                    packetRate += (1F / kvp.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL));
                    if (ImageUpdateList.ContainsKey(kvp.MAC64) && kvp.Status != EslStatus.IMAGE_PROCESSING)
                        dataRate += PacketsPerSecond(kvp, false);
                    if (FirmwareUpdateList.ContainsKey(kvp.MAC64) && FirmwarePacketCount != 0)
                        dataRate += PacketsPerSecond(kvp, true);
                }
                _DataPacketsPerSecond = dataRate;
                if (packetRate == 0)
                {
                    _PollPerSecond = 25;
                    return;
                }
                _PollPerSecond = packetRate;
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(_LabelList);
            }
        }

        /// <summary>
        /// Started on its own thread, but being async void it returns to that thread at the first
        /// await. Listener exceptions that surface through the await are logged here.
        /// </summary>
        private async void RxEventThread_EBS50(object sender)
        {
            try
            {
                await RunAsyncListener();
            }
            catch (Exception ex)
            {
                EslNetworkController.LogException("TcpListener: " + ex.Message);
            }
        }
        /// <summary>
        /// Waits for a signal and drains rxQueue into HandleBaseStationCommand. While externally
        /// connected it only sleeps, leaving the queue to the listener. An interrupt from Stop is
        /// swallowed, so the loop can see StopThreads and exit.
        /// </summary>
        private void RxEventThread_DoWork(object sender)
        {
            while (StopThreads == false)
            {
                try
                {
                    if (ExternallyConnected == false)
                    {
                        rxQueueEvent.WaitOne();
                        while (rxQueue.Count > 0)
                        {
                            Cmd cmd;
                            lock (rxQueue)
                            {
                                cmd = rxQueue.Dequeue();
                            }
                            HandleBaseStationCommand(cmd);
                        }
                    }
                    Thread.Sleep(1);
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception e)
                {
                    EslNetworkController.LogMessage(this, "RxEventThread: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Relays between one remote client and this station on port 1002. Whole frames received
        /// from the client are checked like in ESLCommThread and queued for sending to the station.
        /// Packets the station sends are passed to the client and also handled locally. A frame
        /// must arrive whole within one callback's count; a bad or incomplete frame clears the
        /// client buffer.
        /// </summary>
        private Task RunAsyncListener()
        {
            int port = 1002;
            CrcTool Crc = new CrcTool(CrcTool.CrcCodeTypes.Crc16);
            var listener = new AsyncTcpListener
            {
                IPAddress = IPAddress.IPv6Any,
                Port = port,
                ClientConnectedCallback = tcpClient => new AsyncTcpClient
                {
                    ServerTcpClient = tcpClient,
                    ConnectedCallback = async (AsyncTcpClient serverClient, bool isReconnected) =>
                    {
                        ExternallyConnected = true;
                        await Task.Delay(500);
                    },
                    ClosedCallback = async (AsyncTcpClient serverClient, bool remote) =>
                    {
                        ExternallyConnected = false;
                        await Task.Delay(1);
                    },
                    ReceivedCallback = async (AsyncTcpClient serverClient, int count) =>
                    {
                        byte[] rx_packet = new byte[255];
                        while (count >= 3)
                        {
                            serverClient.ByteBuffer.Dequeue(rx_packet, 0, 3);
                            count -= 3;
                            bool valid = false;
                            if (rx_packet[0] == 'B' || rx_packet[0] == 'E')
                            {
                                int len = rx_packet[2];
                                len += 2;
                                if (count >= len)
                                {
                                    valid = true;
                                    serverClient.ByteBuffer.Dequeue(rx_packet, 3, (int)len);
                                    count -= len;

                                    if ((rx_packet[len + 2] != 0) && (rx_packet[len + 1] != 0))
                                    {
                                        ulong crc = Crc.ComputeCRC16(rx_packet, len + 3 - 2, 0) & 0xffff;
                                        if (rx_packet[len + 2] != ((crc & 0xff00) >> 8) || rx_packet[len + 1] != (crc & 0xff))
                                        {
                                            _rx_checksum_error++;
                                            valid = false;
                                        }
                                    }
                                }
                            }
                            if (!valid)
                            {
                                serverClient.ByteBuffer.Clear();
                                expectedResponses = 0;
                                txHold = false;
                                EslNetworkController.LogException(this, "RX Packet error");
                            }
                            else
                            {
                                Cmd rx = Cmd.Create(rx_packet);

                                lock (txQueue)
                                {
                                    txQueue.Enqueue(rx);
                                }
                            }
                        }
                        await Task.Delay(1);
                    },
                    TransmitCallback = async (AsyncTcpClient serverClient) =>
                    {
                        // Drains everything ESLCommThread queued from the station, forwards each
                        // packet to the remote client and handles it locally, so the server's
                        // label and settings state stays current while relaying.
                        while (rxQueue.Count > 0)
                        {
                            Cmd cmd;
                            lock (rxQueue)
                            {
                                cmd = rxQueue.Dequeue();
                            }
                            EslNetworkController.WriteLnIf(Config.LogComm, "<< TcpClient " + cmd.ToString());
                            byte[] tx = cmd.ToByteArray();
                            await serverClient.Send(new ArraySegment<byte>(tx, 0, tx.Length));
                            HandleBaseStationCommand(cmd);
                        }
                    }

                }.RunAsync()
            };

            listener.Message += (s, a) => Console.WriteLine($"Server: {a.Message}");
            return listener.RunAsync();
        }

        public void Dispose()
        {
            Stop();
        }

        public int CompareTo(object bs)
        {
            return IpAddress.ToString().CompareTo(((EslBaseStation)bs).IpAddress.ToString());
        }

        /// <summary>
        /// Streams a hex image to the station as SOFTWARE_DATA frames, keeping at most 100
        /// unacknowledged. The constructor subscribes to BaseStationCommandEvent for
        /// acknowledgements, and Start's finally unsubscribes. At the end, station firmware is
        /// executed, while label firmware is only recorded as staged.
        /// </summary>
        private class EbsUpdater
        {
            private IntellHexReader hexReader;
            private EbsBaseStation ebs;
            private FirmwareUpdateParams Params;
            private const int MAX_FRAMES_PENDING = 100;
            /// <summary>
            /// Sequence numbers sent but not yet acknowledged. Start adds them on the update thread
            /// and BsCommandCompleteEvent removes them on the receive thread, both under a lock on
            /// the set.
            /// </summary>
            private volatile SortedSet<int> AcksPending = new SortedSet<int>();
            private bool StopThreads = false;
            /// <summary>
            /// Set by the first matching acknowledgement and never cleared, so from then on every
            /// loop pass updates progress and checks for completion.
            /// </summary>
            private volatile bool AckRxEvent = false;

            /// <summary>
            /// Checks that the file is a valid hex image of a known variant whose first two version
            /// characters are listed in SupportedVariants. Any failure sets Status and Message and
            /// reports an error or abort through the callback; success marks the file valid and
            /// copies its version.
            /// </summary>
            public EbsUpdater(ref FirmwareUpdateParams par)
            {
                ebs = (EbsBaseStation)par.BaseStation;
                ebs.BaseStationCommandEvent += BsCommandCompleteEvent;
                Params = par;
                try
                {
                    hexReader = new IntellHexReader(par.FileName, 0);
                    if (hexReader.Status != FirmwareUpdateState.FirmwareFileValid)
                    {
                        par.Message = hexReader.Message;
                        par.Status = hexReader.Status;
                        par?.UpdateProgress.Invoke(par, FirmwareUpdateState.UploadError, 0);
                        return;
                    }
                    if (hexReader.Variant == EslVariant.UNKNOWN || !EslNetworkController.SupportedVariants.Contains(hexReader.Version.Substring(0, 2)))
                    {
                        par.Message = "Firmware file not compatible";
                        par.Status = FirmwareUpdateState.FilewareFileNotValid;
                        par?.UpdateProgress.Invoke(par, FirmwareUpdateState.UploadError, 0);
                        return;
                    }
                }
                catch (ThreadAbortException ex)
                {
                    par.Message = "Aborted: " + ex.Message;
                    par.Status = FirmwareUpdateState.FilewareFileNotValid;
                    par?.UpdateProgress.Invoke(par, FirmwareUpdateState.UploadAborted, 0);
                    return;
                }
                catch (Exception ex)
                {
                    par.Message = ex.Message;
                    par.Status = FirmwareUpdateState.FilewareFileNotValid;
                    par?.UpdateProgress.Invoke(par, FirmwareUpdateState.UploadError, 0);
                    return;
                }
                par.Status = FirmwareUpdateState.FirmwareFileValid;
                par.Version = hexReader.Version;
            }

            /// <summary>
            /// Each pass sends one frame while the window allows it, then rechecks progress after
            /// acknowledgements and sleeps 10 ms. An image with no data ends as an error on the
            /// first pass. The loop ends once all data is sent and every frame acknowledged, or on
            /// an exception.
            /// </summary>
            public void Start()
            {
                if (hexReader == null)
                {
                    Params.Message = "Firmware file not loaded";
                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadError, 0);
                    return;
                }
                uint lastProgress = 0;
                uint startAddress = hexReader.StartOffset;
                uint address = startAddress;
                uint remaining = 0;
                uint frameSize = (uint)EslCmd.MAX_FIRMWARE_DATA_SIZE;
                byte[] frame = new byte[frameSize];
                int seq = 0;
                Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadProgress, 0);
                bool sendMore = true;
                AcksPending.Clear();
                try
                {
                    Params.Version = hexReader.Version;
                    ebs.FirmwareLoaded = null;
                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadProgress, 0);
                    while (!StopThreads)
                    {
                        if (sendMore)
                        {
                            if (address < hexReader.TopAddress)
                            {
                                remaining = hexReader.TopAddress - address;
                                uint length = Math.Min(remaining, frameSize);
                                hexReader.CopyTo(frame, 0, address, length);
                                address += length;
                                if (!ebs.SendEslFirmwareUpdatePacket(seq, frame, (int)length))
                                {
                                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadError, 0);
                                    return;
                                }
                                lock (AcksPending)
                                {
                                    AcksPending.Add(seq);
                                }
                                // Numbers run 0, 1 … 255 and then wrap to 1, so 0 is only used by
                                // the first frame.
                                if (seq++ == 255)
                                    seq = 1;
                                sendMore = AcksPending.Count < MAX_FRAMES_PENDING && address < hexReader.TopAddress;
                            }
                            else
                            {
                                Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadError, 0);
                                return;
                            }
                        }
                        if (AckRxEvent)
                        {
                            // Acknowledged bytes are approximated as bytes sent minus pending
                            // frames × frame size, capped at 99 until completion. Example: 10000
                            // bytes total, 6000 sent and 20 pending 100-byte frames give (6000 −
                            // 2000) × 100 / 10000 = 40.
                            uint progress = Math.Min((uint)(100L * ((long)(address - startAddress) - AcksPending.Count * (long)frameSize)) / (hexReader.TopAddress - startAddress), 99u);
                            if (lastProgress != progress)
                            {
                                Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadProgress, progress);
                                lastProgress = progress;
                            }
                            if (address < hexReader.TopAddress)
                            {
                                sendMore = AcksPending.Count < MAX_FRAMES_PENDING;
                            }
                            else if (AcksPending.Count == 0)
                            {
                                // Versions starting "IBM" or "IBU" are station firmware and need
                                // SOFTWARE_EXECUTE to be confirmed. Any other version is label
                                // firmware, which stays staged on the station as FirmwareLoaded.
                                if (Params.Version.Length != 0 && (Params.Version.Substring(0, 3).Equals("IBM") || Params.Version.Substring(0, 3).Equals("IBU")))
                                {
                                    if (ebs.BaseStationFirmwareUpdate())
                                    {
                                        EslNetworkController.LogMessage(ebs, "Firmware update completed!");
                                        Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadFirmwareComplete, 100);
                                    }
                                    else
                                    {
                                        Params.Message = "Firmware update failed!";
                                        Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadError, 0);
                                    }
                                }
                                else
                                {
                                    EslNetworkController.LogMessage(ebs, "Firmware update loaded!");
                                    ebs.FirmwareLoaded = Params.Version;
                                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadFirmwareComplete, 100);
                                }
                                return;
                            }
                        }
                        Thread.Sleep(10);
                    }
                }
                catch (ThreadAbortException ex)
                {
                    Params.Message = "Aborted: " + ex.Message;
                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadAborted, 0);
                }
                catch (Exception ex)
                {
                    Params.Message = "Firmware update error: " + ex.Message;
                    Params?.UpdateProgress.Invoke(Params, FirmwareUpdateState.UploadError, 0);
                }
                finally
                {
                    ebs.BaseStationCommandEvent -= BsCommandCompleteEvent;
                    StopThreads = true;
                }
            }

            /// <summary>
            /// An acknowledgement is a completed command event whose id byte is 10 with the
            /// sequence number next. Only numbers still pending count, so duplicates are ignored.
            /// </summary>
            private void BsCommandCompleteEvent(EbsEventArgs e)
            {
                if (e.CommandCompleted)
                {
                    if ((e.data?.Length ?? 0) >= 2 && e.data[0] == 10)
                    {
                        int seq = e.data[1];
                        lock (AcksPending)
                        {
                            if (AcksPending.Contains(seq))
                            {
                                AckRxEvent = true;
                                AcksPending.Remove(seq);
                            }
                        }
                    }
                }
            }
        }
    }
}
