/*
 * Drives one electronic-shelf-label base station over a TCP or serial transport. Two background
 * threads cooperate: the comm thread writes queued commands and parses incoming frames, and the
 * event thread hands each frame to HandleBaseStationCommand. HandleBaseStationCommand updates
 * cached settings, creates or finds label objects, raises events and wakes any caller blocked in
 * SendAndWaitForResponse. A one-second ping timer counts down to a keepalive query and can arm a
 * reconnect timer, which stops and restarts both threads through Reset. Firmware uploads run on a
 * third thread, either as numbered data packets from a hex file or through a bootp_server
 * transfer. Label image and firmware jobs are admitted only while an estimate of radio load built
 * from poll intervals and packet counts stays low.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Inherits from EslBaseStation and adds the transport, the threads and the command and reply
    /// handling. CompareTo orders stations by the text of their IP address.
    /// </summary>
    internal class EbsBaseStation : EslBaseStation, IDisposable, IComparable
    {
        #region private constants
        /// <summary>
        /// Period in milliseconds of PingTimer, so each ping tick is about one second. The same
        /// value sets the transmit pause after a BUFFER_ERROR reply and the sleep before reopening
        /// a closed port, and five times it sets the back-off after a failed reopen.
        /// </summary>
        private const int PING_CHECK = 1000;
        /// <summary>
        /// Per-attempt wait in milliseconds used by every blocking request through
        /// SendAndWaitForResponse, so a request with five retries can block for up to six times
        /// this value.
        /// </summary>
        private const int ResponseTimeout = 2500;
        
        /// <summary>
        /// Poll interval, in the same units as the label settings, assumed for labels that report
        /// none. It is also the 20-byte payload size of the ranged ACTIVATE command: 1 time byte, 1
        /// variant byte, 2 LAN ID bytes and two 8-byte MAC addresses.
        /// </summary>
        private const int DEFAULT_POLL_INTERVAL = 20;
        /// <summary>
        /// Number of ping ticks between keepalive RF channel queries while replies keep arriving.
        /// Any received frame on a connected link restores the countdown to this value.
        /// </summary>
        private static int PING_INTERVAL = 30;
         #endregion

        #region private members

        /// <summary>
        /// Created only by DoEbs30FirmwareUpdate. Stop and BeginFirmwareUpdate call Abort on it so
        /// a running transfer ends before a new one starts or the station shuts down.
        /// </summary>
        private bootp_server BootpServer = null;
        /// <summary>
        /// Reported by the station in image update requests. OnImageUpdateRequestEvent and
        /// ImageUpdateRequest only start image transfers while this value is zero.
        /// </summary>
        private UInt32 MemoryShortage = 0;
        /// <summary>
        /// Remaining image buffer budget. Each image sent directly is charged 2 plus its packet
        /// count; ResetCounters and refused requests set it back to zero.
        /// </summary>
        private UInt32 MemoryLeft = 0;
        /// <summary>
        /// Ping ticks since the last connection change. RequestParallelUpdate admits no more image
        /// jobs than this count, so concurrent jobs ramp up by about one per second after a
        /// connect.
        /// </summary>
        private UInt32 EbsPowerOnTime = 0;
        /// <summary>
        /// Set when a connection is confirmed. The first MAC_ADDRESS or VERSION reply seen while
        /// the MAC is known clears it and issues RequestAllSettings exactly once per connect.
        /// </summary>
        private volatile bool RequestSettings = false;
        /// <summary>
        /// Backing flag for EnergyScanning, cleared automatically by EnergyScanTimer after 10
        /// seconds.
        /// </summary>
        private bool _EnergyScanning = false;
        private System.Timers.ElapsedEventHandler EnergyScanHandler = null;
        /// <summary>
        /// Backing flag for Reactivating, cleared automatically by ReactivateTimer after 10
        /// seconds.
        /// </summary>
        private bool _Reactivating = false;
        System.Timers.ElapsedEventHandler ReactivateHandler = null;
        IPAddress _IpAddress = null;
        IPAddress _LocalIpAddress = null;
        /// <summary>
        /// The active transport: a TcpClientPortComm built by the IpAddress setter, or a
        /// TtyClientPortComm built by the serial constructor. When it is null the comm thread only
        /// sleeps and retries.
        /// </summary>
        IClientPortComm comm = null;
        /// <summary>
        /// Serial device name kept only when the serial constructor receives a non-empty value.
        /// </summary>
        string ttyName = null;

        /// <summary>
        /// Runs ESLCommThread_DoWork. It owns all reads and writes on comm.
        /// </summary>
        private Thread ESLCommThread = null;
        /// <summary>
        /// Runs RxEventThread_DoWork. It calls HandleBaseStationCommand so that event handlers
        /// never block the reader.
        /// </summary>
        private Thread RxEventThread = null;
        /// <summary>
        /// Firmware upload worker created by BeginFirmwareUpdate. Stop(true) and
        /// BeginFirmwareUpdate interrupt it and wait for it to finish.
        /// </summary>
        private Thread UpdateFirmware = null;
        private System.Timers.Timer EnergyScanTimer = new System.Timers.Timer { };
        private System.Timers.Timer ReactivateTimer = new System.Timers.Timer { };
        /// <summary>
        /// Fires PingCallback every PING_CHECK ms. It is created in Start and disposed in Stop.
        /// </summary>
        private Timer PingTimer = null;
        /// <summary>
        /// One-shot timer created for each BUFFER_ERROR reply. Its callback releases txHold and
        /// disposes the timer.
        /// </summary>
        private Timer retryDelayTimer = null;
        /// <summary>
        /// Reply watchdog created by the comm thread. Each base station command written re-arms it
        /// for 5 seconds, and the last expected reply disarms it.
        /// </summary>
        private Timer timeoutTimer = null;
        /// <summary>
        /// Created disarmed in Start and armed by OnBaseStationResetEvent. Each tick performs a
        /// full Reset.
        /// </summary>
        private Timer AutoReconnectTimer = null;
        /// <summary>
        /// Upper bound on concurrent label firmware jobs checked in RequestParallelUpdate: 20 for
        /// EBS50 and 10 for every other variant.
        /// </summary>
        private int MAX_FIRMWAREUPDATECOUNT
        {
            get {
                if (Variant != EslBaseStationVariant.EBS50)
                    return 10;
                else
                    return 20;
            }
        }
        /// <summary>
        /// Starts at -1 and is set to 0 on every disconnect. PingCallback then adds one per tick,
        /// and RequestEslList is suppressed while the value is between 0 and 60.
        /// </summary>
        private int EbsReconnectedTime = -1; // >= 0 seconds
        /// <summary>
        /// Labels with a firmware job in progress, keyed by MAC64. Entries are added in
        /// OnEslFirmwareUpdateQueued and removed on completion, error or purge.
        /// </summary>
        private readonly SortedList<UInt64, EslLabel> FirmwareUpdateList = new SortedList<UInt64, EslLabel>(); // list of firmware update that is in progress
        /// <summary>
        /// Labels with an image transfer in progress, keyed by MAC64. Its Count feeds the admission
        /// checks in RequestParallelUpdate.
        /// </summary>
        private readonly SortedList<UInt64, EslLabel> ImageUpdateList = new SortedList<UInt64, EslLabel>(); // list of image update that is in progress
        /// <summary>
        /// Non-null exactly while a station firmware upload has a caller callback.
        /// CallUpdateProgressCallBack clears it on a terminal state, and FirmwareUploadInProgress
        /// reads it.
        /// </summary>
        private FirmwareUpdateProgress UpdateProgressCallBack = null;
        /// <summary>
        /// Frames handed from the comm thread to the event thread. Enqueue and Dequeue happen under
        /// a lock on the queue itself.
        /// </summary>
        private readonly Queue<Cmd> rxQueue = new Queue<Cmd>(100);
        /// <summary>
        /// Outgoing commands. Every access takes a lock on this object because the comm thread, the
        /// callers and Purge all touch it.
        /// </summary>
        private readonly CommandQueue txQueue = new CommandQueue();
        /// <summary>
        /// Set by the comm thread after queuing a frame so the event thread wakes and drains
        /// rxQueue.
        /// </summary>
        private readonly AutoResetEvent rxQueueEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by HandleBaseStationCommand after a base station reply is stored in rxBsResponse.
        /// Senders reset it before queuing so an earlier signal cannot satisfy a new wait.
        /// </summary>
        private readonly AutoResetEvent rxBsEvent = new AutoResetEvent(false);
        /// <summary>
        /// Last handled base station reply. SendAndWaitForResponse compares its CmdId to decide
        /// whether the wake-up belongs to its own request.
        /// </summary>
        private BaseStationCmd rxBsResponse = null;
        /// <summary>
        /// While true the comm thread sends nothing. A BUFFER_ERROR reply sets it; the retry-delay
        /// timer, the reply watchdog and a checksum error clear it.
        /// </summary>
        private bool txHold = false;
        /// <summary>
        /// Polled by both worker threads. Stop sets it before interrupting them.
        /// </summary>
        private bool StopThreads = false;
        /// <summary>
        /// Lets GetMac resolve the MAC from the network stack instead of asking the station. SetMac
        /// turns it off for good.
        /// </summary>
        private bool FastMac = true;
        private byte[] _ScanResults = null;
        /// <summary>
        /// First data byte of the last ACTIVATE reply, or -1 when that reply was empty.
        /// </summary>
        private int _ActivationResult = 0;
        /// <summary>
        /// First data byte of the last RF_TEST reply, or -1 when that reply was empty.
        /// </summary>
        private int _RfTestResult = 0;
        /// <summary>
        /// 32-bit big-endian value from the last MEMORY_STATS reply, or -1 when the reply was
        /// shorter than 4 bytes.
        /// </summary>
        private int _MemoryLeft = 0;
        /// <summary>
        /// Set by a SOFTWARE_DATA or SOFTWARE_EXECUTE reply. SendEslFirmwareUpdatePacket clears it
        /// before each packet so only a fresh acknowledgement counts.
        /// </summary>
        private bool _SoftwareDataAckRcvd = false;
        private UInt64 _tx_packets = 0;
        private UInt64 _rx_packets = 0;
        private UInt64 _tx_retried_packets = 0;
        private UInt64 _rx_checksum_error = 0;
        private UInt64 _rx_timeout = 0;
        private UInt64 _tx_retry_count = 0;
        #endregion

        /// <summary>
        /// Set by the constructors, and may be rewritten by a VERSION reply whose prefix names
        /// another station family.
        /// </summary>
        public EslBaseStationVariant Variant { get; set; }

        public string VariantAsText { get { return Variant.ToString(); } }

        /// <summary>
        /// Human-readable status written by CallUpdateProgressCallBack, for example "42% Complete"
        /// or "Failed: " followed by the error message.
        /// </summary>
        public string FirmwareUpdateStatus { get; set; } = "Unknown";

        /// <summary>
        /// Last progress percentage reported to CallUpdateProgressCallBack. BeginFirmwareUpdate
        /// resets it to 0.
        /// </summary>
        public int FirmwareUpdateProgress { get; set; } = -1;

        /// <summary>
        /// Number of packets in the label firmware now held by the station, computed by rounding up
        /// when a hex upload finishes. It is zero while an upload runs or after a disconnect.
        /// </summary>
        public UInt32 _FirmwarePacketCount { get; set; }

        /// <summary>
        /// When true, EnqueueCmd drops label-type commands and the event thread stops dispatching,
        /// while base station commands are still written.
        /// </summary>
        public bool ExternallyConnected { get; set; }

        /// <summary>
        /// Cached minimum and maximum label load. 0xffff in either field means unknown, and
        /// GetSetMinMaxLoad treats that as a query rather than a write.
        /// </summary>
        private EslLoadVars _EslLoad = new EslLoadVars { MinLoad = 0xffff, MaxLoad = 0xffff };

        /// <summary>
        /// Setting this true starts a 10-second one-shot timer that clears the flag again. Setting
        /// it true again while scanning restarts the 10 seconds. Setting it false clears the flag
        /// but leaves the timer running.
        /// </summary>
        public bool EnergyScanning
        {
            get
            {
                return _EnergyScanning;
            }

            set
            {
                if (value)
                {
                    // The handler is attached only on the first true assignment, so repeated calls
                    // never stack extra Elapsed handlers.
                    if (EnergyScanHandler == null)
                    {
                        EnergyScanHandler = (source, e) =>
                        {
                            EnergyScanTimer.Enabled = false;
                            _EnergyScanning = false;
                        };


                        EnergyScanTimer.Elapsed += EnergyScanHandler;
                        EnergyScanTimer.Interval = 10000;
                        EnergyScanTimer.AutoReset = false;
                    }
                    // Reassigning Interval restarts the countdown, so each true assignment extends
                    // the window to a full 10 seconds.
                    EnergyScanTimer.Interval = 10000; // reset the timeout interval
                    EnergyScanTimer.Enabled = true;
                }

                _EnergyScanning = value;
            }
        }

        /// <summary>
        /// Works like EnergyScanning: a true assignment starts or extends a 10-second window, after
        /// which ReactivateTimer clears the flag.
        /// </summary>
        public bool Reactivating
        {
            get
            {
                return _Reactivating;
            }

            set
            {
                if (value)
                {
                    // The handler is attached once, so toggling the flag repeatedly does not add
                    // duplicate Elapsed handlers.
                    if (ReactivateHandler == null)
                    {
                        ReactivateHandler = (source, e) =>
                        {
                            ReactivateTimer.Enabled = false;
                            _Reactivating = false;
                        };


                        ReactivateTimer.Elapsed += ReactivateHandler;
                        ReactivateTimer.Interval = 10000;
                        ReactivateTimer.AutoReset = false;
                    }
                    ReactivateTimer.Interval = 10000; // reset the timeout interval
                    ReactivateTimer.Enabled = true;
                }

                _Reactivating = value;
            }
        }

        /// <summary>
        /// The getter returns an address built from four zero bytes instead of null, so callers
        /// such as ToString and the firmware code can use it without a null check.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                return _IpAddress ?? new IPAddress(new byte[4]);
            }
            // The setter rebuilds the TCP transport only when no port is open and the station is
            // not a local EBS50. An open connection is never replaced, and any exception from
            // building the new transport is swallowed.
            set
            {
                _IpAddress = value;
                try
                {
                    // Skipping this while comm is open keeps the current connection; the new
                    // address takes effect after the next close and a later assignment.
                    if (comm == null || (comm != null && !comm.IsOpen()))
                    {
                        if (!EslNetworkController.IsLocalEbs50(this))
                        {
                            // The old TCP transport is disposed before it is replaced so its
                            // socket is not left open.
                            if (comm != null && comm is TcpClientPortComm)
                                ((TcpClientPortComm)(comm)).Dispose();
                            // A new TcpClientPortComm is built from the current Port, so Port must
                            // be set before this property is assigned.
                            if (value != null)
                                comm = new TcpClientPortComm(value, Port, this);
                        }
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// While a TCP connection is open, each read refreshes the cached local endpoint address.
        /// When the port is closed or not TCP, the last cached value is returned, which is null if
        /// none was ever recorded.
        /// </summary>
        public IPAddress LocalIpAddress
        {
            get
            {
                if (comm != null && comm.IsOpen() && comm is TcpClientPortComm)
                    _LocalIpAddress = ((TcpClientPortComm)(comm)).LocalIp;
                return _LocalIpAddress;
            }
        }

        public UInt16 Port { get; set; }

        /// <summary>
        /// Port 0 means use the default 1002. Port is assigned before IpAddress because the
        /// IpAddress setter builds the TCP transport from Port.
        /// </summary>
        public EbsBaseStation(IPAddress ip, MAC_Address mac, UInt16 port, EslBaseStationVariant variant)
        {
            Variant = variant;
            Port = (port == 0) ? (UInt16)1002 : port;
            if (mac != null)
                _mac = mac;
            IpAddress = ip;
        }

        /// <summary>
        /// Builds a serial transport for the given device. An empty name throws inside the try, and
        /// that exception is only traced, so the object is left with no transport and the comm
        /// thread keeps retrying.
        /// </summary>
        public EbsBaseStation(string ttyName, IPAddress ip, MAC_Address mac, UInt16 port, EslBaseStationVariant variant)
        {
            try
            {
                if (string.IsNullOrEmpty(ttyName))
                {
                    throw new System.InvalidOperationException("ttyName  not set!! ");
                }

                // Assigning IpAddress here may build a TCP transport from Port, which is still 0
                // at this point; the serial transport assigned below then replaces it.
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
                // Replaces any transport created by the IpAddress setter above, so serial stations
                // always talk over the named device.
                comm = new TtyClientPortComm(ttyName);
            }
        }

        /// <summary>
        /// Packs the upload parameters and the caller's progress callback into one object for
        /// Thread.Start.
        /// </summary>
        internal class FirmwareUpdateThreadParams
        {
            public FirmwareUpdateParams Params;
            public FirmwareUpdateProgress UpdateProgress;
        }

        /// <summary>
        /// Written by OnBaseStationConnectionEvent. The Connected getter also clears it when the
        /// port is found closed, so the next reply raises a fresh connection event.
        /// </summary>
        internal bool _connected = false;
        /// <summary>
        /// True only while the transport reports open and a base station reply has confirmed the
        /// link. Any exception from the transport counts as disconnected.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    if (comm != null && comm.IsOpen() && _connected)
                        return true;
                }
                catch {}

                _connected = false;
                return false;
            }
        }

        /// <summary>
        /// Turns an upload state into FirmwareUpdateStatus text. Without a caller callback, only
        /// error, abort and completion states are logged. With a callback, every state is
        /// forwarded, and the callback is dropped after a terminal state. For example,
        /// UploadProgress with 42 gives "42% Complete".
        /// </summary>
        private void CallUpdateProgressCallBack(FirmwareUpdateParams p, FirmwareUpdateState state, UInt32 progress)
        {
            FirmwareUpdateProgress = (int)progress;
            Trace.WriteLine(p.BaseStation.IpAddress.ToString() + ": " + progress.ToString() + "% Complete");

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

            // With no callback, nothing reports intermediate progress; only the log records the
            // outcome.
            if (UpdateProgressCallBack == null)
            {
                if (state == FirmwareUpdateState.UploadError || state == FirmwareUpdateState.UploadAborted)
                {
                    EslNetworkController.LogException(this, "Firmware update: " + p.Message);
                }
                else if (state == FirmwareUpdateState.UploadFirmwareComplete)
                {
                    EslNetworkController.LogMessage(this, "Firmware update completed");
                }
            }
            else
            {
                UpdateProgressCallBack(p, state, progress);

                if (state == FirmwareUpdateState.UploadError ||
                    state == FirmwareUpdateState.UploadAborted ||
                    state == FirmwareUpdateState.UploadFirmwareComplete)
                {
                    // Clearing the callback ends FirmwareUploadInProgress and re-enables the ping
                    // shortening in the comm thread.
                    UpdateProgressCallBack = null;
                }
            }
        }

        public bool FirmwareUploadInProgress
        {
            get
            {
                return UpdateProgressCallBack != null;
            }
        }

        /// <summary>
        /// Returns five display lines: received frames, transmitted frames, BUFFER_ERROR replies,
        /// reply watchdog timeouts and dropped checksum errors.
        /// </summary>
        public string[] GetStats()
        {
            string[] stat = new string[5];
            stat[0] = string.Format("Rx    : {0}", _rx_packets);
            stat[1] = string.Format("Tx    : {0}", _tx_packets);
            stat[2] = string.Format("Nak   : {0}", _tx_retried_packets);
            stat[3] = string.Format("Timeout: {0}", _rx_timeout);
            stat[4] = string.Format("CS Error: {0}", _rx_checksum_error);
            return stat;
        }

        /// <summary>
        /// Opens the port, then creates the two worker threads and the two timers. It waits until
        /// both threads run, then shortens the ping countdown so a keepalive query goes out after
        /// about two ticks. Counters are reset even if startup threw.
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

                // Created disarmed with infinite due time and period; OnBaseStationResetEvent arms
                // it when a reconnect is needed.
                AutoReconnectTimer = new Timer(AutoReconnectTimer_Tick, this, Timeout.Infinite, Timeout.Infinite);
                PingTimer = new Timer(PingCallback, this, PING_CHECK, PING_CHECK);

                // The event thread starts before the comm thread so that frames read early already
                // have a consumer.
                RxEventThread.Start(this);
                ESLCommThread.Start(this);

                // Spins in 100 ms steps until both threads report IsAlive.
                while (!RxEventThread.IsAlive || (ESLCommThread.IsAlive == false))
                    Thread.Sleep(100);

                // Two ticks from now PingCallback reaches zero and sends GetRFChannel, whose reply
                // confirms the connection.
                PingBaseStation = 2;
            }
            catch (Exception e)
            {
                EslNetworkController.LogException(this, "Start: " + e.Message);
            }

            // Runs outside the try, so a failed start still clears the memory counters and the
            // update lists.
            ResetCounters();
        }

        /// <summary>
        /// Clears the image memory budget and both in-progress lists. It is called on start, stop,
        /// timeout and every connection change, so no job survives a link change.
        /// </summary>
        private void ResetCounters()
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
        /// Shuts the station down in this order: reconnect timer, ping timer, worker threads, port.
        /// With dispose true it also ends a running upload thread and its bootp_server. It finally
        /// reports the disconnect and clears the counters.
        /// </summary>
        private void Stop(bool dispose)
        {
            if (AutoReconnectTimer != null)
            {
                AutoReconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                AutoReconnectTimer.Dispose();
                AutoReconnectTimer = null;
            }

            PingTimer?.Dispose();

            // Set before the interrupts so each thread sees the flag as soon as it wakes.
            StopThreads = true;
            
            RxEventThread?.Interrupt();
            ESLCommThread?.Interrupt();
            // Busy-waits until both threads have exited. A thread stuck in a blocking read exits
            // only once the port is closed, so the port is closed before this wait and again after.
            comm?.Close();
            while ((RxEventThread?.IsAlive ?? false) || (ESLCommThread?.IsAlive ?? false))
                Thread.Sleep(1);


            comm?.Close();

            // Reset passes false, so a reconnect does not kill an upload thread that is still
            // running.
            if (dispose && UpdateFirmware != null)
            {
                BootpServer?.Abort();
                UpdateFirmware?.Interrupt();
                while (UpdateFirmware?.IsAlive ?? false)
                    Thread.Sleep(1);

                // Join after the IsAlive wait returns at once; the thread reference is then
                // dropped so BeginFirmwareUpdate starts a fresh one.
                UpdateFirmware?.Join();
                UpdateFirmware = null;
            }

            // A change from connected to disconnected disassociates every label and clears the
            // loaded label firmware.
            OnBaseStationConnectionEvent(false);
            ResetCounters();
        }

        /// <summary>
        /// Restarts the link from scratch. Both queues are emptied and the reply signal is reset
        /// between Stop and Start, so commands and replies from the old session are not replayed.
        /// </summary>
        private void Reset()
        {
            EslNetworkController.LogMessage(this, "Reset()");

            Stop(false);

            lock (txQueue) txQueue.Clear();
            lock (rxQueue) rxQueue.Clear();
            rxBsEvent.Reset();
            rxBsResponse = null;

            Start();
        }

        /// <summary>
        /// Only queues the RESET command. Its reply, like a BOOT_EVENT, arms the reconnect timer
        /// through OnBaseStationResetEvent.
        /// </summary>
        public void SendReset()
        {
            EslNetworkController.LogMessage(this, "Send Reset command");

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.RESET);

            SendAndWaitAsync(txBsCmd);
        }
        /// <summary>
        /// Raw version text from the last VERSION reply whose first byte exceeds 3. EbsVersionCheck
        /// reads it to gate features, and it stays null until such a reply arrives.
        /// </summary>
        internal string _version = null;
        public string Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// Queues a VERSION query without waiting. HandleBaseStationCommand stores the reply in
        /// _version and may correct Variant from it.
        /// </summary>
        public void GetVersion()
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.VERSION);

            SendAndWaitAsync(txBsCmd);
        }

        /// <summary>
        /// Version string of the label firmware held by the station, or null if there is none. A
        /// completed hex upload or a VERSION reply whose first byte is 0x02 sets it; a disconnect
        /// or a new upload clears it.
        /// </summary>
        private string _FirmwareLoaded = null;
        public bool HasFirmwareLoaded
        {
            get
            {
                return _FirmwareLoaded != null;
            }
        }
        public string FirmwareLoaded
        {
            get
            {
                return _FirmwareLoaded;
            }
        }

        /// <summary>
        /// Derives label hardware flags from the loaded firmware version string. A string starting
        /// with 'M' takes its variant from the low five bits of its fifth character. Any other
        /// string takes its base variant from the low five bits of the third character and adds
        /// flags from the second and fourth characters. Strings shorter than five or four
        /// characters throw IndexOutOfRangeException.
        /// </summary>
        public EslVariant FirmwareVariantLoaded
        {
            get
            {
                if (String.IsNullOrEmpty(_FirmwareLoaded))
                    return EslVariant.UNKNOWN;

                // Masking with 0x1f keeps the low five bits, so a third character 'C' (0x43) gives
                // base variant 3.
                EslVariant Variant = ((EslVariant)(_FirmwareLoaded[2] & 0x1f));

                if (_FirmwareLoaded[0] == 'M')
                {
                    Variant = ((EslVariant)(_FirmwareLoaded[4] & 0x1f));
                    return Variant;
                }

                // The second character selects colour and feature flags. For example 'T' adds
                // HAS_RED and HAS_POWER, while 'M', 'O', 'Q' and any unlisted character add
                // nothing.
                switch (_FirmwareLoaded[1])
                {
                    case 'R':
                        Variant |= EslVariant.HAS_RED;
                        break;

                    case 'Y':
                        Variant |= EslVariant.COLOR_MASK;
                        break;

                    case 'P':
                        Variant |= EslVariant.HAS_POWER;
                        break;

                    case 'L':
                        Variant |= EslVariant.HAS_NFC | EslVariant.HAS_POWER;
                        break;

                    case 'T':
                        Variant |= EslVariant.HAS_RED | EslVariant.HAS_POWER;
                        break;

                    case 'S':
                        Variant |= EslVariant.HAS_RED | EslVariant.HAS_NFC | EslVariant.HAS_POWER;
                        break;

                    case 'N':
                        Variant |= EslVariant.HAS_RED | EslVariant.HAS_NFC;
                        break;

                    case 'M':
                    case 'O':
                    case 'Q':
                        break;
                }

                // The fourth character selects housing or line flags. The pair "AF" in third and
                // fourth place is tested first, so it yields SLINE with LOW_TEMPERATURE rather
                // than the plain 'F' result.
                if (_FirmwareLoaded[2] == 'A' && _FirmwareLoaded[3] == 'F')
                {
                    Variant |= EslVariant.SLINE | EslVariant.LOW_TEMPERATURE;
                }
                else if (_FirmwareLoaded[3] == 'F')
                {
                    Variant |= EslVariant.NEW_HOUSING | EslVariant.LOW_TEMPERATURE;
                }
                else if (_FirmwareLoaded[3] == 'S')
                {
                    Variant |= EslVariant.SLINE;
                }
                else if (_FirmwareLoaded[3] == 'M')
                {
                    Variant |= EslVariant.MLINE;
                }
                else if (_FirmwareLoaded[3] == 'A')
                {
                    Variant |= EslVariant.SLINE_B;
                }
                else if (_FirmwareLoaded[3] == 'B' ||
                _FirmwareLoaded[3] == 'T')
                {
                    Variant |= EslVariant.NEW_HOUSING | EslVariant.RECHARGEBLE_BATT;
                }
                else if (_FirmwareLoaded[3] == 'X')
                {
                    Variant |= EslVariant.EXTERNAL_FLASH;
                }
                return Variant;
            }
        }

        public string FirmwareVersionLoaded
        {
            get
            {
                return _FirmwareLoaded;
            }
        }

        /// <summary>
        /// Queues a VERSION request with sub-type 0x02 and returns at once. The value returned is
        /// whatever the last sub-type 0x02 reply stored, so a fresh result shows up on a later
        /// read. An empty string is reported as null.
        /// </summary>
        public string LoadedFirmwareVersion
        {
            get
            {
                if (!EbsVersionCheck("0013p", null))
                    return null;
                
                BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.VERSION) { Data = new byte[] { 0x02 } };
                SendAndWaitAsync(txBsCmd);
                if (_FirmwareLoaded?.Length == 0)
                    return null;
                return _FirmwareLoaded;
            }
        }

        /// <summary>
        /// Reading queues a query and returns the cached value, which changes only when a
        /// MIN_MAX_ESL_COUNT reply arrives. Stations whose version fails the "0013k" check get the
        /// cached value without a query. Writing queues the new limits unconditionally.
        /// </summary>
        public EslLoadVars EslLoadConfig
        {
            get
            {
                if (!EbsVersionCheck("0013k", null))
                    return _EslLoad;
                

                return GetSetMinMaxLoad(_EslLoad);
            }

            set
            {
                GetSetMinMaxLoad(value);

            }

        }


        /// <summary>
        /// EBS50 always passes. Other variants need a version of at least 8 characters and pick the
        /// minimum that matches their prefix. A null minimum accepts any version with that prefix.
        /// Text after the fourth character is compared as a string, so "0072" passes a "0013p"
        /// minimum, while "0013" fails it because the shorter string sorts first.
        /// </summary>
        internal bool EbsVersionCheck(string MinEbs30Version, string MinEbs40Version)
        {
            // For EBS-50
            if (Variant == EslBaseStationVariant.EBS50)
                return true;

            if (_version == null || _version.Length < 8)
                return false;

            // This prefix belongs to the EBS30/EBS31 family, and the next prefix to EBS40/EBS41;
            // any other prefix fails the check.
            if (_version.Substring(0, 3).Equals("IBM")) // EBS-30, EBS-31
            {
                if (MinEbs30Version == null)
                {
                    return true;
                }
                return (_version.Substring(4).CompareTo(MinEbs30Version) >= 0);
            }
            else if (_version.Substring(0, 3).Equals("IBU")) // EBS-40, EBS-41
            {
                if (MinEbs40Version == null)
                {
                    return true;
                }
                return (_version.Substring(4).CompareTo(MinEbs40Version) >= 0);
            }
            return false;
        }

        /// <summary>
        /// With both limits set, writes them as four big-endian bytes; for example minimum 100 and
        /// maximum 300 become 00 64 01 2C. If either limit is 0xffff, an empty payload asks for the
        /// current values instead. The method returns the cached _EslLoad, not the reply.
        /// </summary>
        private EslLoadVars GetSetMinMaxLoad(EslLoadVars NewEslLoad)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.MIN_MAX_ESL_COUNT);

            if (NewEslLoad.MinLoad != 0xffff && NewEslLoad.MaxLoad != 0xffff)
            {
                txBsCmd.Data = new byte[4];
                txBsCmd.Data[0] = (byte)(NewEslLoad.MinLoad >> 8);
                txBsCmd.Data[1] = (byte)(NewEslLoad.MinLoad);
                txBsCmd.Data[2] = (byte)(NewEslLoad.MaxLoad >> 8);
                txBsCmd.Data[3] = (byte)(NewEslLoad.MaxLoad);
            }
            else
            {
                txBsCmd.Data = new byte[0];
            }
            SendAndWaitAsync(txBsCmd);

            return _EslLoad;
        }

        /// <summary>
        /// Uses the address text; the IpAddress getter substitutes a zero address for null.
        /// </summary>
        public override string ToString()
        {
            if (IpAddress != null)
                return IpAddress.ToString();

            return "-";
        }

        /// <summary>
        /// Null until the first RF_CHANNEL reply, which HandleBaseStationCommand stores here.
        /// </summary>
        private UInt16? _channel = null;
        public UInt16? Channel
        {
            get
            {
                return _channel;
            }
            // Values below 11 or above 28 throw BaseStationException. A null value passes, because
            // lifted comparisons with null are false, and reaches SetRFChannel as a plain query.
            set
            {
                if (value < 11 ||
                    value > 28)
                    throw new BaseStationException("Invalid channel specified. Allowed range 11...26", this);
                SetRFChannel(value);
            }
        }

        /// <summary>
        /// Channel 0 falls below the 11 threshold in SetRFChannel, so an empty query goes out.
        /// PingCallback also uses this call as its keepalive.
        /// </summary>
        private void GetRFChannel()
        {
            SetRFChannel(0);
        }

        /// <summary>
        /// A channel of 11 or more is sent as a single byte; anything lower, or null, sends an
        /// empty query. The reply updates _channel, and a change from a known channel can trigger a
        /// reconnect.
        /// </summary>
        private void SetRFChannel(UInt16? new_channel)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.RF_CHANNEL);

            if (new_channel >= 11)
            {
                txBsCmd.Data = new byte[1];
                txBsCmd.Data[0] = (byte)new_channel;
            }

            SendAndWaitAsync(txBsCmd);
        }

        private void UpdateRadioConfigFile(string variable, string value)
        {
        }

        private UInt16? _panId = null;
        public UInt16? PanId
        {
            get
            {
                return _panId;
            }
            set
            {
                // 0xffff is the query sentinel in SetPanId, so it cannot be stored as a real PAN
                // ID.
                if (value == null || value == 0xffff)
                    throw new BaseStationException("Invalid PAN ID specified", this);

                SetPanId((UInt16)value);
            }
        }


        private void GetPanId()
        {
            SetPanId(0xffff);
        }

        /// <summary>
        /// Values other than 0xffff are sent as two big-endian bytes, and 0xffff sends an empty
        /// query.
        /// </summary>
        private void SetPanId(UInt16 new_panid)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.PAN_ID);

            if (new_panid != 0xffff)
            {
                txBsCmd.Data = new byte[2];
                txBsCmd.Data[0] = (byte)(new_panid >> 8);
                txBsCmd.Data[1] = (byte)(new_panid);
            }

            SendAndWaitAsync(txBsCmd);
        }

        private UInt16? _lanId = null;
        public UInt16? LanId
        {
            get
            {
                return _lanId;
            }
            // Rejects null and 0xffff, the query sentinel of SetLanId.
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
        /// Like SetPanId, except that a real write needs version "0014c" or later. On older
        /// firmware the write is silently dropped, while a query is always sent.
        /// </summary>
        private void SetLanId(UInt16 lanid)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.LAN_ID);

            if (lanid != 0xffff)
            {
                if (!EbsVersionCheck("0014c", null))
                    return;

                txBsCmd.Data = new byte[2];
                txBsCmd.Data[0] = (byte)(lanid >> 8);
                txBsCmd.Data[1] = (byte)(lanid);
            }

            SendAndWaitAsync(txBsCmd);
        }

        private string _name = null;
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

        /// <summary>
        /// Queues an empty LOCAL_NAME query; the reply updates _name.
        /// </summary>
        private void GetLocalName()
        {
            StringBuilder localname = new StringBuilder("");
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.LOCAL_NAME);
            SendAndWaitAsync(txBsCmd);

        }

        /// <summary>
        /// A null name is ignored. Each character is cast to a byte, so only the low 8 bits of each
        /// UTF-16 code unit are sent.
        /// </summary>
        private void SetLocalName(string new_name)
        {
            if (new_name == null)
                return;

            int i = 0;
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.LOCAL_NAME) { Data = new byte[new_name.Length] };
            foreach (char c in new_name)
                txBsCmd.Data[i++] = (byte)c;
            SendAndWaitAsync(txBsCmd);
        }
        /// <summary>
        /// Station MAC, set by the constructors, by GetMac's network lookup, by a MAC_ADDRESS reply
        /// or by the MAC setter.
        /// </summary>
        private MAC_Address _mac = null;

        /// <summary>
        /// On port 68 it returns the cached MAC without any traffic. While FastMac is on, it tries
        /// the host's IP-to-MAC lookup first and raises a synthetic MAC_ADDRESS command event.
        /// Otherwise it queues a query and returns null, and the reply fills _mac later.
        /// </summary>
        private MAC_Address GetMac()
        {
            if (Port == 68)
                return _mac;

            if (FastMac)
            {
                try
                {
                    IPInfo ipinfo = IPInfo.GetIPInfo(IpAddress, null);
                    if (ipinfo != null)
                    {
                        bool infoChanged = false;
                        MAC_Address MAC = new MAC_Address(ipinfo.MacAddress);
                        // The event reports InfoChanged only when the looked-up MAC differs from
                        // the cached one.
                        if (MAC.Int64 != _mac?.Int64)
                        {
                            infoChanged = true;
                            _mac = MAC;
                        }
                        // Builds a fake 8-byte MAC_ADDRESS reply so subscribers see the same event
                        // as for a real station answer; it is not sent to the station.
                        BaseStationCmd Cmd = new BaseStationCmd(BsCmdId.MAC_ADDRESS, new byte[8]);
                        _mac.CopyTo(Cmd.Data, 0);
                        OnBaseStationCommandCompleteEvent(Cmd, infoChanged);

                        return _mac;
                    }
                }
                catch (Exception e)
                {
                    EslNetworkController.LogMessage(this, e.Message);
                }
            }


            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.MAC_ADDRESS);

            SendAndWaitAsync(txBsCmd);

            return null;
        }

        /// <summary>
        /// Ignored on port 68 and for a null MAC. Otherwise it queues an 8-byte write and disables
        /// FastMac, so later GetMac calls ask the station directly.
        /// </summary>
        public void SetMac(MAC_Address mac)
        {
            if (Port == 68)
                return;

            if (mac == null)
                return;

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.MAC_ADDRESS);

            if (mac != null)
            {
                txBsCmd.Data = new byte[8];
                mac.CopyTo(txBsCmd.Data, 0);

                FastMac = false;
            }

            SendAndWaitAsync(txBsCmd);
        }

        public MAC_Address MAC
        {
            get
            {
                return _mac;
            }

            set
            {
                _mac = value;
            }
        }

        /// <summary>
        /// Associated labels keyed by MAC Int64. Every access goes through Monitor on this
        /// dictionary because the event thread adds entries while other threads read and remove
        /// them.
        /// </summary>
        private readonly Dictionary<UInt64, RfEslLabel> _LabelList = new Dictionary<UInt64, RfEslLabel>(100);
        /// <summary>
        /// Reads the count under the list lock. DisassociateAllLabels polls this value to decide
        /// when to stop.
        /// </summary>
        public int Count
        {
            get
            {
                try
                {
                    Monitor.Enter(_LabelList);

                    return _LabelList.Count;
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }
            }
        }
        /// <summary>
        /// Returns 0 when the version fails the "0013p" check, -1 when the query times out, and
        /// otherwise the station's reported heap, blocking for up to ResponseTimeout.
        /// </summary>
        public int HeapMemoryLeft
        {
            get
            {
                if (!EbsVersionCheck("0013p", null))
                    return 0;
                return RequestMemoryStats();
            }
        }
        public void Purge()
        {
            EslNetworkController.LogMessage(this, "Purge()");
            Purge(null);
        }
        /// <summary>
        /// With a label, it drops that label's queued commands, then sends a base station PURGE
        /// carrying the MAC on older firmware or a label PURGE_CMD on firmware passing ("0025",
        /// "0057"). It also clears the label's wait flags. With null, it empties the whole transmit
        /// queue and sends a bare PURGE.
        /// </summary>
        internal void Purge(RfEslLabel esl)
        {
            int i = 0;
            Cmd txCmd = new BaseStationCmd(BsCmdId.PURGE);
            EslNetworkController.LogMessage(this, esl, "Purge()");
            if (esl != null)
            {
                // Queued commands for this MAC are removed before the purge is queued, so none of
                // them follow it onto the link.
                lock (txQueue)
                    txQueue.Purge(esl.MAC);
                
                if (!EbsVersionCheck("0025", "0057"))
                {
                    txCmd.Data = new byte[8];
                    BinArray.WriteMAC(txCmd.Data, esl.MAC, ref i);
                    rxBsEvent.Reset();
                }
                else
                {
                    txCmd = new EslCmd(esl.MAC, EslCmdId.PURGE_CMD);
                }

                // Removing the label here stops RequestParallelUpdate from counting it as an
                // active firmware job.
                if (FirmwareUpdateList.ContainsKey(esl.MAC64))
                    FirmwareUpdateList.Remove(esl.MAC64);

                // cancel any outstanding requests
                esl.WaitResponse = EslCmdFlag.None;
                esl.IsFirmwareDirty = false;
            }
            else
            {
                // cancel all outstanding requests
                lock (txQueue)
                    txQueue.Clear();

                // don't wait for response
                rxBsEvent.Reset();
            }
            // HandleBaseStationCommand returns early for PURGE replies, so nothing waits for or
            // signals on this command.
            EnqueueCmd(txCmd);
        }

        /// <summary>
        /// Default scan from channel 11 to 26.
        /// </summary>
        public bool Scan(out byte[] data)
        {
            return Scan(11, 26, out data);
        }
        /// <summary>
        /// Sends a channel-mask byte of 0 followed by the start and end channels. When start is not
        /// below end, only the mask byte is sent. It blocks for one ENERGY_SCAN reply and returns
        /// the bytes HandleBaseStationCommand copied into _ScanResults, or false with an empty
        /// array.
        /// </summary>
        public bool Scan(int start, int end, out byte[] data)
        {
            EslNetworkController.LogMessage(this, "Scan(" + start.ToString() + "," + end.ToString() + ")");
            int i = 0;
            data = new byte[0];
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.ENERGY_SCAN);

            if (start < end)
            {
                txBsCmd.Data = new byte[3];
                BinArray.WriteByte(txBsCmd.Data, 0, ref i); //channel mask
                BinArray.WriteByte(txBsCmd.Data, (byte)start, ref i);
                BinArray.WriteByte(txBsCmd.Data, (byte)end, ref i);
            }
            else
            {
                txBsCmd.Data = new byte[1];
                BinArray.WriteByte(txBsCmd.Data, 0, ref i); //channel mask
            }

            // Null means the reply did not arrive within ResponseTimeout, or a different reply
            // woke the wait.
            if (SendAndWaitForResponse(txBsCmd, ResponseTimeout) == null)
                return false;

            if ((_ScanResults?.Length ?? 0) <= 0)
                return false;

            data = _ScanResults;

            return true;
        }

        /// <summary>
        /// Returns -2 when firmware is older than "0014", -1 on timeout, and otherwise the
        /// station's result byte. The time is truncated to one byte, and disabling sends 0. A
        /// result of 0 makes HandleBaseStationCommand reconnect or disassociate all labels.
        /// </summary>
        public int ReactivateESLs(bool enable, int time)
        {
            int result = -1;
            
            if (!EbsVersionCheck("0014", null))
                return -2;

            EslNetworkController.LogMessage(this, "ReactivateESLs(" + enable.ToString() + "," + time.ToString() + ")");
            int i = 0;

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.ACTIVATE, 1);
            BinArray.WriteByte(txBsCmd.Data, (enable) ? (Byte)time : (Byte)0, ref i);

            if (SendAndWaitForResponse(txBsCmd, ResponseTimeout) != null)
            {
                result = _ActivationResult;
            }

            return result;
        }
        /// <summary>
        /// Ranged reactivation: the firmware checks return -2 and -3, a missing LAN ID returns -4,
        /// and enabling with a zero variant returns -5. Disabling sends a single 0 byte. Enabling
        /// sends the time, the first character of the variant's short string, the LAN ID and the
        /// start and end MACs.
        /// </summary>
        public int ReactivateESLs(bool enable, int time, MAC_Address RangeStart, MAC_Address RangeEnd, EslVariant Variant)
        {
            int result = -1;
            
            if (!EbsVersionCheck("0014", null))
                return -2;
            if (!EbsVersionCheck("0021", "0054"))
                return -3;
            if (_lanId == null)
                return -4;
            if (enable && Variant == 0)
                return -5;

            EslNetworkController.LogMessage(this, "ReactivateESLs(" + enable.ToString() + "," + time.ToString() + "," + RangeStart?.ToString() + "," + RangeEnd?.ToString() + "," + Variant.ToString() + ")");
            int i = 0;


            BaseStationCmd Cmd;
            if (!enable)
            {
                Cmd = new BaseStationCmd(BsCmdId.ACTIVATE, 1);
                BinArray.WriteByte(Cmd.Data, 0, ref i);
            }
            else
            {
                // The 20-byte payload holds 1 time byte, 1 variant byte, 2 LAN ID bytes and two
                // 8-byte MAC ranges.
                Cmd = new BaseStationCmd(BsCmdId.ACTIVATE, DEFAULT_POLL_INTERVAL);
                BinArray.WriteByte(Cmd.Data, (byte)time, ref i);
                BinArray.WriteByte(Cmd.Data, (byte)Variant.ToShortString()[0], ref i);
                BinArray.WriteUInt16(Cmd.Data, (ushort)_lanId, ref i);
                RangeStart.CopyToRev(Cmd.Data, ref i);
                RangeEnd.CopyToRev(Cmd.Data, ref i);
            }

            if (SendAndWaitForResponse(Cmd, ResponseTimeout) != null)
            {
                result = _ActivationResult;
            }

            return result;
        }
        public int RfTestmode(UInt16 time, byte channel, RfTestMode mode)
        {
            return RfTestmode(time, channel, mode, 0, 0);
        }
        /// <summary>
        /// The longer 6-byte form, which adds on and off times, is used only for
        /// RF_TEST_MODE_UNDOCUMENTED with both times above zero; every other call sends 4 bytes. It
        /// returns -1 on timeout, or the reply's first byte, and a non-empty RF_TEST reply also
        /// disassociates every label.
        /// </summary>
        public int RfTestmode(UInt16 time, byte channel, RfTestMode mode, byte on_time, byte off_time)
        {
            EslNetworkController.LogMessage(this, "RfTestmode(" + time.ToString() + "," + channel.ToString() + "," + mode.ToString() + ")");
            int i = 0;
            BaseStationCmd txBsCmd;

            if (mode.Equals(RfTestMode.RF_TEST_MODE_UNDOCUMENTED) && on_time > 0 && off_time > 0)
            {
                txBsCmd = new BaseStationCmd(BsCmdId.RF_TEST, 6);
                BinArray.WriteByte(txBsCmd.Data, channel, ref i);
                BinArray.WriteUInt16(txBsCmd.Data, time, ref i);
                BinArray.WriteByte(txBsCmd.Data, (byte)mode, ref i);
                BinArray.WriteByte(txBsCmd.Data, on_time, ref i);
                BinArray.WriteByte(txBsCmd.Data, off_time, ref i);
            }
            else
            {
                txBsCmd = new BaseStationCmd(BsCmdId.RF_TEST, 4);
                BinArray.WriteByte(txBsCmd.Data, channel, ref i);
                BinArray.WriteUInt16(txBsCmd.Data, time, ref i);
                BinArray.WriteByte(txBsCmd.Data, (byte)mode, ref i);
            }
            if (SendAndWaitForResponse(txBsCmd, ResponseTimeout) == null)
                return -1;

            return _RfTestResult;
        }


        /// <summary>
        /// Blocks for a MEMORY_STATS reply. It returns -1 on timeout or short reply, otherwise the
        /// 32-bit value assembled big-endian in HandleBaseStationCommand.
        /// </summary>
        public int RequestMemoryStats()
        {
            EslNetworkController.LogMessage(this, "RequestMemoryStats()");

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.MEMORY_STATS, 0);
            if (SendAndWaitForResponse(txBsCmd, ResponseTimeout) == null)
                return -1;

            return _MemoryLeft;
        }

        /// <summary>
        /// Sends one upload packet: a sequence byte followed by the whole data buffer, with bytes
        /// past length padded with 0xFF. It makes up to six attempts, the first plus five retries.
        /// It returns true only when a reply arrived and was an acknowledgement, and otherwise
        /// throws BaseStationException, so it never returns false.
        /// </summary>
        private bool SendEslFirmwareUpdatePacket(int seq, byte[] data, int length)
        {
            int j = 0;
            int retries = 5; // repeat 5 times
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.SOFTWARE_DATA, (data.Length + 1));
            int i = 0;
            BinArray.WriteByte(txBsCmd.Data, (byte)seq, ref i);
            // Copies the valid part; the payload is always data.Length + 1 bytes, whatever the
            // length.
            for (j = 0; j < length; j++)
            {
                txBsCmd.Data[i + j] = data[j];
            }

            if (length < data.Length)
            {
                for (; j < data.Length; j++)
                {
                    txBsCmd.Data[i + j] = 0xff;
                }
            }

            _SoftwareDataAckRcvd = false;

            if (SendAndWaitForResponse(txBsCmd, ResponseTimeout, retries) == null || (_SoftwareDataAckRcvd == false))
            {
                throw new BaseStationException("Firmware update: No response from base station!", this);
            }

            return _SoftwareDataAckRcvd;

        }

        /// <summary>
        /// Tells the station to run the uploaded station firmware. Port 68 counts as success
        /// without sending, and a disconnected station fails at once. There is a single attempt,
        /// and any reply within ResponseTimeout counts as success.
        /// </summary>
        internal bool BaseStationFirmwareUpdate()
        {
            if (Port == 68)
                return true;

            if (!Connected)
                return false;

            EslNetworkController.LogMessage(this, "BaseStationFirmwareUpdate()");

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.SOFTWARE_EXECUTE);
            return SendAndWaitForResponse(txBsCmd, ResponseTimeout, 0) != null;
        }


        /// <summary>
        /// Fire-and-forget send. The reply is still handled and signals rxBsEvent, but nobody waits
        /// for it, and the reset keeps an older signal from waking a later waiter.
        /// </summary>
        private void SendAndWaitAsync(BaseStationCmd cmd)
        {
            rxBsEvent.Reset();
            EnqueueCmd(cmd);
        }


        /// <summary>
        /// Queues the command and waits up to timeout for any base station reply. A reply with the
        /// same CmdId returns a copy of its data. A different reply returns null at once when no
        /// retries remain, or otherwise triggers a resend. When every attempt times out, the
        /// timeout event marks the station disconnected. With retries 5 there are up to six sends.
        /// </summary>
        private byte[] SendAndWaitForResponse(BaseStationCmd cmd, int timeout, int retries = 0)
        {
            do
            {

                rxBsEvent.Reset();
                EnqueueCmd(cmd);

                if (rxBsEvent.WaitOne(timeout))
                {
                    // The wake-up may come from an earlier fire-and-forget command, so the id is
                    // compared before the data is trusted.
                    if (rxBsResponse.CmdId == cmd.CmdId)
                    {
                        // The data is copied because rxBsResponse is replaced by the next reply on
                        // the event thread.
                        byte[] returnData = new byte[rxBsResponse.Data.Length];
                        System.Array.Copy(rxBsResponse.Data, returnData, returnData.Length);

                        return returnData;
                    }
                    else if (retries == 0)
                    {
                        return null;
                    }
                }
            }
            while (retries-- > 0);

            // Raises BaseStationTimeoutEvent after forcing a disconnect, which disassociates all
            // labels.
            OnBaseStationTimeoutEvent(cmd.CmdId);

            rxBsEvent.Reset();

            return null;
        }

        /// <summary>
        /// Upload worker for hex files. It validates the file, streams it in numbered packets and
        /// reports progress. It then either executes the image as station firmware or records it as
        /// label firmware held by the station. Every failure path ends with an UploadError or
        /// UploadAborted report.
        /// </summary>
        private void DoSendFirmwareUpdate(object param)
        {
            EslNetworkController.LogMessage(this, "DoSendFirmwareUpdate()");

            FirmwareUpdateParams update;
            try
            {
                // A wrong parameter type is logged and the thread ends without any progress
                // callback.
                FirmwareUpdateThreadParams p = (FirmwareUpdateThreadParams)param;

                UpdateProgressCallBack = p.UpdateProgress;
                update = p.Params;
            }
            catch (Exception e)
            {
                EslNetworkController.LogException(this,"Firmware Update: " + e.Message);
                return;
            }

            try
            {
                IntellHexReader HexReader = new IntellHexReader(update.FileName, 0x00);
                if (HexReader.Status != FirmwareUpdateState.FirmwareFileValid)
                {
                    update.Message = HexReader.Message;
                    update.Status = HexReader.Status;
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    return;
                }
                // The first two characters of the file's version must appear in the controller's
                // supported list, and the variant must be known.
                if (HexReader.vInfo.Variant == EslVariant.UNKNOWN || !EslNetworkController.SupportedVariants.Contains(HexReader.Version.Substring(0, 2)))
                {
                    update.Message = "Firmware file not compatible";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    return;
                }

                update.Version = HexReader.Version;
                // Clearing the loaded firmware during the upload makes RequestParallelUpdate
                // refuse label firmware jobs until the new image is complete.
                _FirmwareLoaded = null;
                _FirmwarePacketCount = 0;

                UInt32 i = HexReader.StartOffset; // current file index
                UInt32 j = i; // base address
                UInt32 k = 0; // length remaining
                // Packet size rounded down to a multiple of 4 below 4096; for example a maximum of
                // 250 gives 248.
                UInt32 m = (UInt32)(new EslCmd(false).MaxPacketSize & 0xffc); // maximum packet size

                Byte[] data = new Byte[m];
                int seq = 0;


                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadProgress, 0x00); // 0%
                UInt32 progress = 0;
                // i walks from StartOffset to TopAddress in steps of at most m bytes; the last
                // step carries the remainder.
                while (i < HexReader.TopAddress)
                {
                    k = HexReader.TopAddress - i;

                    UInt32 l = (k < m) ? k : m;
                    HexReader.CopyTo(data, 0, i, l);

                    i += l;

                    if (!SendEslFirmwareUpdatePacket(seq, data, (int)l))
                    {
                        CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                        return;
                    }
                    else
                    {
                        // The sequence runs 0, 1 ... 255, then wraps to 1, so 0 appears only on
                        // the first packet.
                        if (seq++ == 255)
                            seq = 1;

                        // Progress relative to the start offset, held at 99 until the final step.
                        // For example, with j = 0x1000, TopAddress = 0x5000 and i = 0x3000, 100 *
                        // 0x2000 / 0x4000 gives 50.
                        UInt32 percent = Math.Min(100 * (i - j) / (HexReader.TopAddress - j), 99); // NEVER 100% before complete
                        if (progress != percent)
                        {
                            CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadProgress, percent);
                            progress = percent;
                        }

                    }

                }
                // Version prefixes of station firmware are executed on the station. Any other
                // image stays in the station as label firmware, which label firmware jobs need
                // through HasFirmwareLoaded.
                if (update.Version.Length > 0 &&
                    (update.Version.Substring(0, 3).Equals("IBC") || update.Version.Substring(0, 3).Equals("IBM") || update.Version.Substring(0, 3).Equals("IBU")))
                {
                    if (BaseStationFirmwareUpdate())
                    {
                        EslNetworkController.LogMessage(this,"Firmware update completed!");
                        CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadFirmwareComplete, 100); // 100%
                    }
                    else
                    {
                        update.Message = "Firmware update failed!";
                        CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    }
                }
                else
                {
                    EslNetworkController.LogMessage(this, "Firmware update loaded!");
                    // Packet count rounded up; for example 0x4000 bytes in 248-byte packets gives
                    // (16384 + 247) / 248 = 67.
                    _FirmwarePacketCount = (HexReader.TopAddress - j + m - 1) / m;
                    _FirmwareLoaded = update.Version;
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadFirmwareComplete, 100); // 100%
                }
            }
            catch (ThreadAbortException abort)
            {
                update.Message = "Aborted: " + abort.Message;
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadAborted, 0);
            }
            catch (Exception e)
            {
                update.Message = e.Message;
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
            }
        }
        /// <summary>
        /// Returns the hardware address of a running adapter with a non-loopback IPv4 address. An
        /// adapter whose subnet contains the station is preferred; otherwise the first such adapter
        /// found is used. It returns null when none exists or enumeration throws.
        /// </summary>
        internal byte[] GetLocalMacAddress()
        {
            PhysicalAddress address = null;
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                        foreach (UnicastIPAddressInformation ipi in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (ipi.Address.AddressFamily == AddressFamily.InterNetwork && !ipi.Address.ToString().Equals("127.0.0.1"))
                            {
                                byte[] ba1 = ipi.Address.GetAddressBytes();
                                byte[] ba2 = ipi.IPv4Mask.GetAddressBytes();
                                byte[] ba3 = IpAddress.GetAddressBytes();

                                int i = 0;
                                for (; i < ba1.Length; i++)
                                {
                                    if ((ba1[i] & ba2[i]) != (ba3[i] & ba2[i]))
                                        break;
                                }
                                if (i == ba1.Length)
                                {
                                    address = ni.GetPhysicalAddress();
                                    break;
                                }
                                else if (address == null)
                                {
                                    address = ni.GetPhysicalAddress();
                                }
                            }
                        }
                }
            }
            catch (Exception e)
            {
                EslNetworkController.LogException("GetLocalMacAddress: " + e.Message);
            }
            if (address != null)
                return address.GetAddressBytes();

            return null;
        }
        /// <summary>
        /// Connecting a UDP socket sends no packet; it only makes the OS pick a route, so the local
        /// endpoint shows which interface would reach the station. It returns null when no route
        /// exists.
        /// </summary>
        private static IPAddress GetLocalIPAddressForRemote(IPAddress remoteIp)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
            {
                try
                {
                    socket.Connect(remoteIp, 65530);
                    
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint?.Address;
                }
                catch
                {
                    return null; //  No route to host - cannot connect to remote.
                }
            }
        }

        /// <summary>
        /// Upload worker for binary station images sent through BOOTP. It reads a 9-byte version at
        /// a variant-specific file offset and checks its prefix against Variant. It then chooses a
        /// local interface and decides whether it shares the station's subnet. After the version
        /// and subnet checks, it starts a bootp_server and reports the outcome.
        /// </summary>
        private void DoEbs30FirmwareUpdate(object param)
        {
            FirmwareUpdateParams update;
            try
            {
                FirmwareUpdateThreadParams p = (FirmwareUpdateThreadParams)param;

                UpdateProgressCallBack = p.UpdateProgress;
                update = p.Params;
            }
            catch (Exception e)
            {
                EslNetworkController.LogException(this, "Firmware update: " + e.Message);
                return;
            }

            EslNetworkController.LogMessage(this, "DoSendFirmwareUpdate()");

            if (!System.IO.File.Exists(update.FileName))
            {
                update.Message = update.FileName + " doesn't exist";
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                return;
            }

            Byte[] data;
            try
            {
                // Only EBS30/31 and EBS40/41 have a known version offset; any other variant closes
                // the file and fails.
                FileStream binReader = System.IO.File.Open(update.FileName, System.IO.FileMode.Open);
                data = new byte[9];
                if (Variant == EslBaseStationVariant.EBS30 ||
                    Variant == EslBaseStationVariant.EBS31)
                {
                    //offset into flash rom
                    binReader.Position = 0x120;
                }
                else if (Variant == EslBaseStationVariant.EBS40 ||
                    Variant == EslBaseStationVariant.EBS41)
                {
                    //offset into flash rom
                    binReader.Position = 0x200;
                }
                else
                {
                    update.Message = "Base station variant unknown";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    binReader.Close();
                    return;
                }

                binReader.Read(data, 0, 9);
                binReader.Close();

                // The 9 bytes are read as ASCII; later checks look only at the first three
                // characters.
                update.Version = System.Text.Encoding.ASCII.GetString(data);
            }
            catch (Exception e)
            {
                update.Message = "Could not open file (" + e.Message + ")";
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                return;
            }

            if (Variant == EslBaseStationVariant.EBS30 ||
                Variant == EslBaseStationVariant.EBS31)
            {
                if(!update.Version.Substring(0, 3).Equals("IBM"))
                {
                    update.Message = "File not for EBS30: " + update.FileName;
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    return;
                }
            }

            if (Variant == EslBaseStationVariant.EBS40 ||
                Variant == EslBaseStationVariant.EBS41)
            {
                if (!(update.Version.Substring(0, 3).Equals("IBU") || update.Version.Substring(0, 3).Equals("IAU")))
                {
                    update.Message = "File not for EBS-40 / EBS-41: " + update.FileName;
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    return;
                }
            }

            _FirmwareLoaded = null;
            _FirmwarePacketCount = 0;

            UnicastIPAddressInformation niUnicastIP = null;

            // Comes from the open TCP connection; it is null when the link is closed or serial.
            IPAddress localIP = LocalIpAddress;
            if (localIP == null) // if tcp connection is closed, then LocalIP is not existing
            {
                try
                {
                    localIP = GetLocalIPAddressForRemote(IpAddress); // Get the approriate local IP address
                }
                catch { }
            }

            Boolean sameSubnet = false;

            try
            {
                // Locate the relevant NIC
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                        foreach (UnicastIPAddressInformation ipi in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (ipi.Address.AddressFamily == AddressFamily.InterNetwork && !ipi.Address.ToString().Equals("127.0.0.1"))
                            {
                                byte[] ba1 = ipi.Address.GetAddressBytes();
                                byte[] ba2 = ipi.IPv4Mask.GetAddressBytes();
                                byte[] ba3 = IpAddress.GetAddressBytes();

                                int i = 0;
                                for (; i < ba1.Length; i++)
                                {
                                    if ((ba1[i] & ba2[i]) != (ba3[i] & ba2[i]))
                                        break;
                                }

                                // When the route-chosen local address belongs to this adapter,
                                // sameSubnet records whether that address is inside the station's
                                // subnet, and the scan of this adapter stops.
                                if (localIP != null && ipi.Address.ToString().Equals(localIP.ToString()) )
                                {
                                    sameSubnet = i == ba1.Length;
                                    break;
                                }
                                else if (i == ba1.Length)
                                {
                                    // The adapter is on the same network as the controller
                                    localIP = ipi.Address;
                                    sameSubnet = true;
                                }				        
                                // The first usable IPv4 address is kept as a last-resort source
                                // when no other local address is found.
                                if (niUnicastIP == null)
                                {
                                    niUnicastIP = ipi;
                                }

                            }
                        }
                }
            }
            catch(Exception e)
            {
                EslNetworkController.LogMessage("Error finding local network adapter: " + e.Message);
            }
            if (localIP == null)
            {
                if (niUnicastIP == null)
                {
                    update.Message = "Failed to find local network adapter";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0); 
                    return;
                }
                else
                {
                    localIP = niUnicastIP.Address;
                    sameSubnet = false;
                }

            }

            // A link-local station address is accepted only when the chosen local address shares
            // its subnet.
            if (IpAddress.ToString().StartsWith("169.254") && !sameSubnet)
            {
                update.Message = "Please make sure your IPv4 settings are set to 169.254.19.61 / 255.255.0.0 when directly connecting to an EBS-4x";
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                return;
            }

            try
            {
                // Transfers across subnets need station firmware at or above "0072" under the
                // EbsVersionCheck rules.
                if (!sameSubnet && !EbsVersionCheck("0072", null) )
                {
                    update.Message = "Firmware versions IBMV0070 and lower do not support updating on different subnets";
                    update.Message += "\n\nTo upgrade the firmware, please make sure that the base station (" + IpAddress.ToString() + ") and ESL server (" + localIP.ToString() + ") are on the same subnet.";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    return;
                }
                // Create a new bootp server instance
                CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadProgress, 0); // 0%
                MAC_Address mac = this.MAC;
                if (mac != null)
                {
                    // The part of the transport name before the first colon is parsed as the
                    // station IP; if parsing fails, ip is null.
                    string[] name = comm.GetName().Split(new char[] { ':' });
                    Byte[] bb = new Byte[6];
                    IPAddress ip;

                    IPAddress.TryParse(name[0], out ip);
                    // A MAC of zero or of 0xFFFFFF0000FFFFFF is replaced by a fixed six-byte
                    // address; otherwise the first six bytes of the known MAC are used.
                    if (mac.Int64 == 0xFFFFFF0000FFFFFF ||
                        mac.Int64 == 0)
                    {
                        bb[0] = 0; bb[1] = 0x1A; bb[2] = 0xB6;
                        bb[3] = 0; bb[4] = 0x64; bb[5] = 0;
                    }
                    else
                    {
                        mac.CopyTo(bb, 0);
                    }

                    BootpServer = new bootp_server(this, bb, localIP, ip);

                    // Doubles the keepalive countdown so that no RF channel query goes out in the
                    // first part of the BOOTP transfer.
                    PingBaseStation = PING_INTERVAL * 2;
                    // A nonzero result is a failure; the subnet hint is appended to whatever
                    // message the transfer left.
                    if (BootpServer.StartBOOTPUpdate(update, new FirmwareUpdateProgress(CallUpdateProgressCallBack), sameSubnet) != 0)
                    {
                        if(!sameSubnet) 
                            update.Message += "\n\nPlease make sure that the base station (" + IpAddress.ToString() + ") and ESL server (" + localIP.ToString() + ") are on the same subnet.";
                        CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                    }
                    else
                    {
                        CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadFirmwareComplete, 100); // 100%
                        // After success the station reboots, so the reconnect timer is armed to
                        // rebuild the link after 5 seconds.
                        OnBaseStationResetEvent();
                    }
                }
                else
                {
                    update.Message = "MAC address required for update";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                }

            }
            catch (Exception e)
            {
                // Building the message is guarded in turn; if it throws, the error goes only to
                // Trace and no callback runs.
                try
                {
                    update.Message = e.Message;
                    if (!sameSubnet)
                        update.Message += "\n\nPlease make sure that the base station (" + IpAddress.ToString() + ") and ESL server (" + localIP.ToString() + ") are on the same subnet.";
                    CallUpdateProgressCallBack(update, FirmwareUpdateState.UploadError, 0);
                }
                catch
                {
                    Trace.WriteLine("Firmware update error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Resets progress, aborts any bootp_server and waits for an earlier upload thread to end.
        /// It then starts a new thread: ".hex" files in any letter case use the packet upload, and
        /// all other files use the BOOTP upload.
        /// </summary>
        public void BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress)
        {
            EslNetworkController.LogMessage(this, "BeginFirmwareUpdate(" + name + ")");

            FirmwareUpdateProgress = 0;  // reset firmware update prorgess
            FirmwareUpdateThreadParams p = new FirmwareUpdateThreadParams
            {
                Params = new FirmwareUpdateParams
                {
                    FileName = name,
                    BaseStation = this
                },
                UpdateProgress = UpdateProgress
            };

            BootpServer?.Abort();
            BootpServer = null;
            if (UpdateFirmware != null)
            {
                UpdateFirmware?.Interrupt();
                while (UpdateFirmware?.IsAlive ?? false)
                    Thread.Sleep(1);

                UpdateFirmware?.Join();
                UpdateFirmware = null;
            }

            if (Path.GetExtension(name).ToLower().Equals(".hex"))
            {
                UpdateFirmware = new Thread(DoSendFirmwareUpdate);
                UpdateFirmware.Start(p);
            }
            else
            {
                UpdateFirmware = new Thread(DoEbs30FirmwareUpdate);
                UpdateFirmware.Start(p);
            }
        }

        /// <summary>
        /// Copies the labels under the lock and raises their disassociate events outside it, so
        /// handlers can take the lock again. It repeats until Count is zero; entries leave the list
        /// through RemoveFromLabelList, which this class's OnDisassociateEvent calls.
        /// </summary>
        public void DisassociateAllLabels()
        {
            while (Count > 0)
            {
                List<RfEslLabel> list = new List<RfEslLabel>();
                try
                {
                    Monitor.Enter(_LabelList);

                    foreach (KeyValuePair<UInt64, RfEslLabel> label in _LabelList)
                    {
                        list.Add(label.Value);
                    }
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }

                foreach (RfEslLabel esl in list)
                {
                    esl.OnDisassociateEvent();
                }
                list.Clear();
            }
        }

        /// <summary>
        /// Skipped when the version fails "0013k", or within 60 ping ticks after a disconnect. A
        /// station that has never disconnected has EbsReconnectedTime -1 and is not delayed. The
        /// reply count lands in _ReportedEslCount.
        /// </summary>
        public void RequestEslList()
        {
            if (!EbsVersionCheck("0013k", null))
                return;
            if (EbsReconnectedTime >= 0 && EbsReconnectedTime <= 60)
                return;

            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.REPORT_ALL_ESLS);
            SendAndWaitAsync(txBsCmd);
        }

        /// <summary>
        /// Two-byte big-endian label count from the last REPORT_ALL_ESLS reply, or 0 when the reply
        /// was short.
        /// </summary>
        private int _ReportedEslCount = 0;
        /// <summary>
        /// Null until a DYNAMIC_POLL_INT_CMD reply arrives; any reply without a first byte of 1
        /// reads as false.
        /// </summary>
        bool? _DynamicPollIntervalRcvd = null;

        /// <summary>
        /// Enables or disables dynamic poll intervals.
        /// This function should not be followed blindly. It is not a mandatory function. 
        /// Please open a support case before implementing. 
        /// Incorrect use of this function may lead to degradation or complete loss of connectivity of ESLs (present and future) with this base station.
        /// </summary>
        public bool? DynamicPollIntervals
        {
            set {
                SetDynamicPollIntervals(value);
            }
            
            get
            {
                return _DynamicPollIntervalRcvd;
            }
        }

        public void GetDynamicPollIntervals()
        {
            SetDynamicPollIntervals(null);
        }

        /// <summary>
        /// Null queues an empty query, and true or false sends 1 or 0. It does nothing when the
        /// version fails ("0028", "0064").
        /// </summary>
        public void SetDynamicPollIntervals(bool? enable)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.DYNAMIC_POLL_INT_CMD);

            if (!EbsVersionCheck("0028", "0064"))
                return;


            if (enable != null)
            {
                txBsCmd.Data = new byte[1];
                txBsCmd.Data[0] = (enable == true) ? (byte)1 : (byte)0;
            }
            SendAndWaitAsync(txBsCmd);
        }

        /// <summary>
        /// Null until a SELECT_RADIO_CMD reply; a first byte of 1 reads as true.
        /// </summary>
        bool? _RadioTuning_SERangRcvd = null;

        /// <summary>
        /// Selects the the modulation used in the radio communication.
        /// This function should not be followed blindly. It is not a mandatory function. 
        /// Please open a support case before implementing. 
        /// Incorrect use of this function may lead to degradation or complete loss of connectivity of ESLs (present and future) with this base station.
        /// </summary>
        public bool? RadioTuning_SERange
        {
            set
            {
                SetRadioTuning_SERange(value);
            }

            get
            {
                return _RadioTuning_SERangRcvd;
            }
        }

        public void GetRadioTuning_SERange()
        {
            SetRadioTuning_SERange(null);
        }

        /// <summary>
        /// Selects the the modulation used in the radio communication.
        /// </summary>
        public void SetRadioTuning_SERange(bool? enable)
        {
            BaseStationCmd txBsCmd = new BaseStationCmd(BsCmdId.SELECT_RADIO_CMD);

            // Only EBS41 accepts this command; every other variant returns without sending.
            if (Variant != EslBaseStationVariant.EBS41)
                return;

            if (enable != null)
            {
                txBsCmd.Data = new byte[1];
                txBsCmd.Data[0] = (enable == true) ? (byte)1 : (byte)0;
            }

            SendAndWaitAsync(txBsCmd);
        }

        /// <summary>
        /// Removes the label under the list lock; a MAC that is not in the list is ignored by
        /// Dictionary.Remove.
        /// </summary>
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

        #region event redirectors
        public event System.EventHandler<EslControl.EslEventArgs> BaseStationResetEvent;
        public event System.EventHandler<EslControl.EslEventArgs> BaseStationTimeoutEvent;
        public event System.EventHandler<EslControl.EslEventArgs> BaseStationConnectionEvent;
        public event System.EventHandler<EslEventArgs> BaseStationCommandEvent;           /*!< callback on base station command event */
        public event System.EventHandler<EslEventArgs> EslAssociateEvent;                 /*!< callback on ESL associate/disassociate event */
        public event System.EventHandler<EslEventArgs> EslPollEvent;                      /*!< callback on ESL poll event */
        public event System.EventHandler<EslEventArgs> EslReactivateEvent;                /*!< callback on ESL Reactivate event */
        public event System.EventHandler<EslEventArgs> EslInputEvent;                     /*!< callback on ESL input event */
        public event System.EventHandler<EslEventArgs> EslCommandEvent;                   /*!< callback on ESL command event */
        public event System.EventHandler<EslEventArgs> EslRfTestEvent;                   /*!< callback on ESL RF Test event */
        public event System.EventHandler<EslEventArgs> EslImageVerifyErrorEvent;          /*!< callback on ESL image update event */
        public event System.EventHandler<EslEventArgs> EslFirmwareUpdateEvent;            /*!< callback on ESL firmware update event */
        public event System.EventHandler<EslEventArgs> EslErrorEvent;                     /*!< callback on ESL error event */
        public event System.EventHandler<EslEventArgs> EslImageUpdateEvent;               /*!< callback on ESL image update event */
        public event System.EventHandler<EslEventArgs> EslImageUpdateRequestEvent;        /*!< callback on ESL image update event */
        #endregion
        #region event calling routines

        /// <summary>
        /// Event data is the command id byte followed by the payload. For example, an RF_CHANNEL
        /// reply carrying 15 gives {id, 15}, and a command without data gives just {id}.
        /// </summary>
        internal void OnBaseStationCommandCompleteEvent(BaseStationCmd Cmd, bool infoChanged)
        {
            byte[] data = new byte[1 + ((Cmd.Data != null) ? Cmd.Data.Length : 0)];

            data[0] = (byte)Cmd.CmdId;
            if (Cmd.Data != null)
            {
                System.Array.Copy(Cmd.Data, 0, data, 1, Cmd.Data.Length);
            }

            EslEventArgs bsEvent = new EslEventArgs()
            {
                esl = null,
                CommandCompleted = true,
                InfoChanged = infoChanged,
                data = data
            };

            this.BaseStationCommandEvent?.Invoke(this, bsEvent);
        }

        /// <summary>
        /// Packs the label command id ahead of its data, as the base station event does, and always
        /// reports InfoChanged.
        /// </summary>
        internal void OnEslCommandCompleteEvent(RfEslLabel e, EslCmdId CmdId, byte[] data)
        {
            byte[] _data = new Byte[1 + ((data != null) ? data.Length : 0)];

            _data[0] = (byte)CmdId;
            if (data != null)
            {
                System.Array.Copy(data, 0, _data, 1, data.Length);
            }

            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = false,
                InfoChanged = true,
                data = _data
            };

            EslCommandEvent?.Invoke(this, eslEvent);
        }

        #endregion
        #region events

        /// <summary>
        /// Removes the label before notifying, so handlers already see the reduced list. Exceptions
        /// from handlers are traced and do not reach the caller.
        /// </summary>
        internal void OnDisassociateEvent(RfEslLabel e)
        {
            try
            {
                RemoveFromLabelList(e);

                EslEventArgs eslEvent = new EslEventArgs()
                {
                    esl = e,
                    Disassociated = true
                };

                EslAssociateEvent?.Invoke(this, eslEvent);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnDisassociateEvent: " + ex.Message);
            }
        }

        internal void OnAssociateEvent(RfEslLabel e)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                Associated = true
            };

            EslAssociateEvent?.Invoke(this, eslEvent);
        }

        internal void OnPollEvent(RfEslLabel e)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                PollReceived = true
            };

            EslPollEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// Marks the label REACTIVATED before raising the event.
        /// </summary>
        internal void OnReactivateEvent(RfEslLabel e)
        {
            e.Status = EslStatus.REACTIVATED;
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                Reactivated = true
            };

            EslReactivateEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// The label's status changes to INPUT_RECEIVED only when a handler is attached.
        /// </summary>
        internal void OnInputEvent(RfEslLabel e, byte[] data)
        {
            Trace.WriteLine(e.MAC?.ToString() + ": InputEvent " + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond);

            EventHandler<EslEventArgs> eslCmdEvent = EslInputEvent;
            if (eslCmdEvent != null)
            {
                e.Status = EslStatus.INPUT_RECEIVED;
                EslEventArgs eslEvent = new EslEventArgs()
                {
                    esl = e,
                    data = data,
                    InputReceived = true
                };

                eslCmdEvent(this, eslEvent);
            }
        }

        /// <summary>
        /// Same as OnInputEvent but flags the data as ENCRYPTED_CONTENT, so handlers know the
        /// payload is not plain input.
        /// </summary>
        internal void OnEncryptedInputEvent(RfEslLabel e, byte[] data)
        {
            Trace.WriteLine(MAC?.ToString() + ": InputEvent(Encrypted) " + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond);

            EventHandler<EslEventArgs> eslCmdEvent = EslInputEvent;
            if (eslCmdEvent != null)
            {
                e.Status = EslStatus.INPUT_RECEIVED;
                EslEventArgs eslEvent = new EslEventArgs()
                {
                    error = EslCmdError.ENCRYPTED_CONTENT,
                    esl = e,
                    data = data,
                    InputReceived = true
                };

                eslCmdEvent(this, eslEvent);
            }
        }

        /// <summary>
        /// Reported as a disassociation with PollTimeout set; the label is not removed from
        /// _LabelList here.
        /// </summary>
        internal void OnPollTimeOut(RfEslLabel e)
        {
            if (EslAssociateEvent != null)
            {
                EslEventArgs eslEvent = new EslEventArgs()
                {
                    esl = e,
                    PollTimeout = true,
                    Disassociated = true
                };

                EslAssociateEvent?.Invoke(this, eslEvent);
            }
            else
            {
                EslNetworkController.LogMessage(e, "OnPollTimeOut()");
            }
        }

        /// <summary>
        /// The label's status is set to COMMAND_TIMEOUT before the event is raised.
        /// </summary>
        internal void OnCommandTimeout(RfEslLabel e)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = true,
            };
            e.Status = EslStatus.COMMAND_TIMEOUT;

            EslCommandEvent?.Invoke(this, eslEvent);
        }

        internal void OnCommandPending(RfEslLabel e)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                CommandTimeout = false,
                CommandCompleted = false,
            };

            EslCommandEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// Empty or null data is ignored. When message logging is on, each byte is logged as two
        /// hex digits.
        /// </summary>
        internal void OnRfTestCommand(RfEslLabel esl, byte[] rf_test_data)
        {
            if (rf_test_data == null || rf_test_data.Length == 0)
                return;

            if (Config.LogMessages)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("OnRfTestCommand(");
                foreach (char c in rf_test_data)
                    sb.AppendFormat("{0:x2}", (int)c);
                sb.Append(")");
                EslNetworkController.LogMessage(esl, sb.ToString());
            }
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = esl,
                data = rf_test_data
            };

            EslRfTestEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// When the label can resend the failed frames, a verify-error event is raised. Otherwise
        /// the failure becomes IMAGE_ID_ERROR, with the original error code and the image id as
        /// data.
        /// </summary>
        internal void OnImageVerifyError(RfEslLabel esl, byte ImageId, EslCmdError error, List<UInt16> error_frames)
        {
            EslNetworkController.LogMessage(esl, "OnImageVerifyError(" + ImageId.ToString() + ")");

            if (esl.ResendImageData(ImageId, error_frames))
            {
                EslEventArgs eslEvent = new EslEventArgs()
                {
                    esl = esl
                };

                EslImageVerifyErrorEvent?.Invoke(this, eslEvent);
            }
            else
            {
                OnImageUpdateError(esl, EslCmdError.IMAGE_ID_ERROR, new byte[2] { (byte)error, ImageId });
            }
        }

        /// <summary>
        /// Array form of the frame list; unlike the list form, it logs only after a successful
        /// resend.
        /// </summary>
        internal void OnImageVerifyError(RfEslLabel esl, byte ImageId, EslCmdError error, byte[] error_frames)
        {
            if (esl.ResendImageData(ImageId, error_frames))
            {
                EslNetworkController.LogMessage(esl, "OnImageVerifyError(" + ImageId.ToString() + ")");

                EslEventArgs eslEvent = new EslEventArgs()
                {
                    esl = esl
                };

                EslImageVerifyErrorEvent?.Invoke(this, eslEvent);
            }
            else
            {
                OnImageUpdateError(esl, EslCmdError.IMAGE_ID_ERROR, new byte[2] { (byte)error, ImageId });
            }
        }

        /// <summary>
        /// Marks the image job failed, drops it from the in-progress list and removes the queued
        /// image named by data[1]. It then notifies handlers. A real error then purges all image
        /// commands for the label, while NO_ERROR only clears its wait flags.
        /// </summary>
        internal void OnImageUpdateError(RfEslLabel e, EslCmdError error, byte[] data)
        {
            e.Status = EslStatus.IMAGE_UPDATE_FAILED;
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                error = error,
                data = data,
                ImageUpdateFailed = true
            };


            if (ImageUpdateList.ContainsKey(e.MAC64))
                ImageUpdateList.Remove(e.MAC64);

            // data[1] carries the image id, as OnImageVerifyError builds {error, ImageId}; shorter
            // data skips the dequeue.
            if (data != null && data.Length >= 2)
            {
                e.Dequeue(data[1]);
            }

            // Keep the error callback
            EslImageUpdateEvent?.Invoke(this, eslEvent);

            // Handlers run before the purge, so they still see the label's queued image commands.
            if (error != EslCmdError.NO_ERROR)
            {
                e.Purge(EslCmdType.IMAGE);
                e.DequeueAll();
            }
            else
            {
                e.WaitResponse = EslCmdFlag.None;
            }
        }

        /// <summary>
        /// Marks the label failed, removes its firmware job, clears its dirty flag and DATA_SENT
        /// wait bit. It then notifies handlers, or logs an exception when none are attached.
        /// </summary>
        internal void OnEslFirmwareUpdateError(RfEslLabel esl, EslCmdError error)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                FirmwareUpdateFailed = true,
                esl = esl,
                error = error
            };

            esl.Status = EslStatus.FIRMWARE_UPDATE_FAILED;

            if (FirmwareUpdateList.ContainsKey(esl.MAC64))
                FirmwareUpdateList.Remove(esl.MAC64);

            esl.IsFirmwareDirty = false;
            esl.WaitResponse &= ~EslCmdFlag.DATA_SENT;

            if (EslFirmwareUpdateEvent != null)
            {
                EslNetworkController.LogMessage(esl, "OnEslFirmwareUpdateError(" + error.ToString() + ")(" + FirmwareUpdateList.Count.ToString() + ")");
                EslFirmwareUpdateEvent(this, eslEvent);
            }
            else
            {
                EslNetworkController.LogException(esl, "OnEslFirmwareUpdateError(" + error.ToString() + ")(" + FirmwareUpdateList.Count.ToString() + ")");
            }
        }

        /// <summary>
        /// Adds the label to FirmwareUpdateList once and adds its expected packet rate to the
        /// running load estimate; repeated calls only re-raise the event.
        /// </summary>
        internal void OnEslFirmwareUpdateQueued(RfEslLabel e)
        {
            EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateQueued(" + FirmwareUpdateList.Count.ToString() + ")");
            EslEventArgs eslEvent = new EslEventArgs()
            {
                FirmwareUpdateQueued = true,
                esl = e
            };

            e.Status = EslStatus.FIRMWARE_UPDATE_STARTED;

            if (!FirmwareUpdateList.ContainsKey(e.MAC64))
            {
                FirmwareUpdateList.Add(e.MAC64, e);
                UpdateDataPacketsPerSecond(e, true);
            }

            EslFirmwareUpdateEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// Data must not be null, because its length is read for the log text. Empty data is shown
        /// as "-", and other data as hex pairs.
        /// </summary>
        internal void OnEslErrorReport(RfEslLabel esl, EslCmdError error, byte[] data)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = esl,
                data = data,
                error = error
            };
            StringBuilder sb = new StringBuilder("OnEslErrorReport(" + error.ToString() + ", ");
            if (data.Length == 0)
                sb.Append("-");
            else
                foreach (byte b in data)
                    sb.AppendFormat(string.Format("{0:X2}", b));
            sb.Append(")");


            if (EslErrorEvent != null)
            {
                EslNetworkController.LogMessage(esl, sb.ToString());
                EslErrorEvent(this, eslEvent);
            }
            else
            {
                EslNetworkController.LogException(esl, sb.ToString());
            }
        }

        /// <summary>
        /// done decides whether the label leaves ImageUpdateList. The event always reports
        /// completion, with the label's image id as data, and clears IMAGE_SENT.
        /// </summary>
        internal void OnImageUpdateEvent(RfEslLabel e, bool done)
        {

            EslEventArgs eslEvent = new EslEventArgs
            {
                esl = e,
                ImageUpdateCompleted = true,
                data = new byte[1] { (byte)e.ImageId }
            };

            if (done)
            {
                if (ImageUpdateList.ContainsKey(e.MAC64))
                    ImageUpdateList.Remove(e.MAC64);
            }

            e.Status = EslStatus.IMAGE_UPDATE_COMPLETED;
            e.WaitResponse &= ~EslCmdFlag.IMAGE_SENT;
            EslImageUpdateEvent?.Invoke(this, eslEvent);
        }

        internal void OnImageVerifyingEvent(RfEslLabel e, byte[] data)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                ImageUpdateVerifying = true,
                data = data
            };

            e.Status = EslStatus.IMAGE_PROCESSING;

            EslImageUpdateEvent?.Invoke(this, eslEvent);
        }

        /// <summary>
        /// Hold-off deadline for image requests. ImageUpdateRequest pushes it 5 seconds ahead, and
        /// each station request resets it to now.
        /// </summary>
        private System.DateTime CurrentImageUpdateRequest = DateTime.UtcNow;
        /// <summary>
        /// Handles the station asking for image data. Optional 4- and 8-byte fields give the memory
        /// shortage and free memory. With no shortage and free memory below 0x8000, an idle label
        /// is admitted if RequestParallelUpdate allows it and all its images are sent. The budget
        /// is charged 2 plus the packet count, so 100 free with 30 packets leaves 68.
        /// </summary>
        internal void OnImageUpdateRequestEvent(RfEslLabel e, byte[] data)
        {
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e
            };

            int i = 0;

            CurrentImageUpdateRequest = DateTime.UtcNow;
            // A station request proves the link is alive, so the keepalive countdown restarts.
            PingBaseStation = PING_INTERVAL;

            if ((data != null) && (data.Length >= (4)))
            {
                MemoryShortage = BinArray.ReadUInt32(data, ref i);

                if (data.Length >= (8))
                {
                    MemoryLeft = BinArray.ReadUInt32(data, ref i);
                }
            }

            if ((MemoryShortage == 0x00000000) && (MemoryLeft < 0x00008000))
            {
                if (!e.IsBusy)
                {
                    if (!ImageUpdateList.ContainsKey(e.MAC64))
                    {
                        // A refused admission returns before the request event is raised.
                        if (!RequestParallelUpdate(e, false))
                            return;
                    }
                    else
                    {
                        EslNetworkController.LogMessage(e, "Unexpected image status!");
                    }

                    if (MemoryLeft != 0)
                    {
                        UInt32 len = 2 + (UInt32)e.Images.PacketCount;
                        MemoryLeft = (MemoryLeft > len) ? MemoryLeft - len : 0;
                    }
                    if (!ImageUpdateList.ContainsKey(e.MAC64))
                    {
                        ImageUpdateList.Add(e.MAC64, e);
                        UpdateDataPacketsPerSecond(e, false);
                    }

                    e.SendAllImageData(e.DoRefresh);
                }
            }
            else
            {
                // Any shortage, or free memory of 0x8000 or more, zeroes the budget so
                // ImageUpdateRequest does not send directly.
                MemoryLeft = 0;
            }
            EslImageUpdateRequestEvent?.Invoke(this, eslEvent);
        }

        private void OnBaseStationResetEvent()
        {
            OnBaseStationResetEvent(5000);
        }

        /// <summary>
        /// Arms the reconnect timer with retry_time as both due time and period. Its tick disarms
        /// the timer before running Reset, so the station is rebuilt once per arming.
        /// </summary>
        private void OnBaseStationResetEvent(int retry_time)
        {
            EslNetworkController.LogMessage(this, "BaseStation Reset Event");

            if (AutoReconnectTimer != null)
            {
                AutoReconnectTimer.Change(retry_time, retry_time);
            }
        }

        /// <summary>
        /// Any blocking request that runs out of attempts ends here. The station is marked
        /// disconnected, counters are cleared, and handlers get TIMEOUT_ERROR with the command id.
        /// </summary>
        private void OnBaseStationTimeoutEvent(BsCmdId CmdId)
        {
            OnBaseStationConnectionEvent(false);
            ResetCounters();

            EslEventArgs bsEvent = new EslEventArgs()
            {
                error = EslCmdError.TIMEOUT_ERROR,
                data = new byte[1] { (byte)CmdId }
            };

            BaseStationTimeoutEvent?.Invoke(this, bsEvent);
        }

        /// <summary>
        /// Acts only when the state actually changes. A disconnect clears the loaded label
        /// firmware, disassociates all labels and starts the reconnect tick count. A connect
        /// schedules a one-time full settings request and asks for the MAC and version first.
        /// </summary>
        internal void OnBaseStationConnectionEvent(bool connected)
        {
            if (_connected == connected)
                return;

            ResetCounters();

            EbsPowerOnTime = 0;

            _connected = connected;
            if (!connected)
            {
                _FirmwareLoaded = null;
                _FirmwarePacketCount = 0;
                DisassociateAllLabels();
                EbsReconnectedTime = 0;
            }
            else
            {
                // The settings request itself waits until the MAC or VERSION reply arrives with a
                // known MAC.
                RequestSettings = true;

                RequestEssentials();
            }

            BaseStationConnectionEvent?.Invoke(this, new EslEventArgs());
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
        /// Queues channel, name, LAN ID, PAN ID, label list, dynamic poll and radio queries. None
        /// of them waits; their replies update the cached properties.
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
            catch (Exception e)
            {
                EslNetworkController.LogException(this, e.Message);
            }
        }
        /// <summary>
        /// Removes the finished firmware job and resets the label's flags. HasInfo is set false on
        /// the label so its information is fetched again.
        /// </summary>
        internal void OnEslFirmwareUpdateCompleteEvent(RfEslLabel e)
        {
            if (FirmwareUpdateList.ContainsKey(e.MAC64))
                FirmwareUpdateList.Remove(e.MAC64);

            e.Status = EslStatus.FIRMWARE_UPDATE_COMPLETED;
            e.HasInfo = false;
            e.IsFirmwareDirty = false;
            e.WaitResponse &= ~EslCmdFlag.DATA_SENT;
            EslEventArgs eslEvent = new EslEventArgs()
            {
                esl = e,
                FirmwareUpdateCompleted = true,
                FirmwareUpdateQueued = false
            };
            if (EslFirmwareUpdateEvent != null)
            {
                EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateCompleteEvent(" + FirmwareUpdateList.Count.ToString() + ")");
                EslFirmwareUpdateEvent(this, eslEvent);
            }
            else
            {
                EslNetworkController.LogException(e, "OnEslFirmwareUpdateCompleteEvent(" + FirmwareUpdateList.Count.ToString() + ")");
            }
        }

        #endregion
        #region command queue & rx queue

        /// <summary>
        /// While ExternallyConnected, label-type commands are dropped and base station commands are
        /// still queued. The if guards the whole lock statement.
        /// </summary>
        internal void EnqueueCmd(Cmd cmd)
        {
            if (!ExternallyConnected || cmd.Type != CmdType.ESL)
            lock (txQueue)
            {
                txQueue.Enqueue(cmd);
            }
        }

        /// <summary>
        /// Returns true only when the label was asked to request an image update itself. Direct
        /// sends, refusals and errors all return false. A label without image packets gets
        /// IMAGE_CONTENT_ERROR, and a transfer that fits in MemoryLeft is sent at once. Otherwise a
        /// request is made at most once per 5 seconds.
        /// </summary>
        internal bool ImageUpdateRequest(RfEslLabel e, bool refresh)
        {
            if (!e.IsPending || e.IsBusy)
                return false;

            // While the hold-off deadline is ahead and no budget remains, nothing can be done for
            // this label.
            if (DateTime.UtcNow < CurrentImageUpdateRequest &&
                MemoryLeft == 0)
                return false;

            if (!ImageUpdateList.ContainsKey(e.MAC64))
            {
                if (!RequestParallelUpdate(e, false))
                    return false;
            }
            UInt32 len = 2 + (UInt32)e.Images.PacketCount;

            // A packet count of 0 means there is no image data to send.
            if (len == 2)  // send error to ESL
            {
                OnImageUpdateError(e, EslCmdError.IMAGE_CONTENT_ERROR, null);
                return false;
            }
            // For example, 30 packets cost 32, so with MemoryLeft 100 the image is sent now and 68
            // remains.
            if (len != 2 && len < MemoryLeft)
            {
                if (!ImageUpdateList.ContainsKey(e.MAC64))
                {
                    ImageUpdateList.Add(e.MAC64, e);
                    UpdateDataPacketsPerSecond(e, false);
                }

                MemoryLeft -= len;
                e.SendAllImageData(refresh);

                return false;
            }

            if (DateTime.UtcNow < CurrentImageUpdateRequest)
                return false;

            // The 5-second deadline throttles label-side update requests across all labels of this
            // station.
            CurrentImageUpdateRequest = DateTime.UtcNow.AddSeconds(5);

            e.RequestImageUpdate();
            e.PollsReceived = 0;

            return true;
        }

        /// <summary>
        /// Admission is checked first; the label must then accept the request before it counts as
        /// queued.
        /// </summary>
        internal bool FirmwareUpdateRequest(RfEslLabel e)
        {
            if (!RequestParallelUpdate(e,true))
                return false;

            if (!e.RequestFirmwareUpdate())
                return false;

            OnEslFirmwareUpdateQueued(e);

            return true;
        }
        #endregion
        #region timer & thread callback functions
        /// <summary>
        /// Base station commands written but not yet answered. The reply watchdog closes the port
        /// only when this is above zero.
        /// </summary>
        int expectedResponses = 0;
        /// <summary>
        /// Releases the transmit hold one PING_CHECK after a BUFFER_ERROR. Once the retry counter
        /// has passed 100, on the 102nd consecutive delay since a non-NAK reply, the whole transmit
        /// queue is purged and the counter restarts.
        /// </summary>
        private void delayTimerCallback(object stateInfo)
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
        /// Fires 5 seconds after the last base station write without its reply. Closing the port
        /// makes the comm thread reopen it, and the hold is released so traffic can resume.
        /// </summary>
        private void timeoutTimerCallback(object stateInfo)
        {
            txHold = false;
            timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (expectedResponses > 0)
            {
                expectedResponses = 0;
                _rx_timeout++;
                comm?.Close();
            }
            EslNetworkController.LogMessage(this, "No response from base station");
        }


        /// <summary>
        /// Main transport loop. Each pass writes queued commands unless held, then reads and
        /// handles at most one frame. It reopens a closed port with back-off, and on any exception
        /// closes the port so the next pass reopens it.
        /// </summary>
        private void ESLCommThread_DoWork(object sender)
        {
            EbsBaseStation o = (EbsBaseStation)sender;
            CrcTool crc16Calculator = new CrcTool(CrcTool.CrcCodeTypes.Crc16);
            // Created inside the thread, so each Start after Reset gets a fresh watchdog.
            this.timeoutTimer = new Timer(timeoutTimerCallback, this, Timeout.Infinite, Timeout.Infinite);

            // Largest frame: a 3-byte header, a 255-byte payload and a 2-byte checksum.
            byte[] data = new byte[3 + byte.MaxValue + 2]; // header, largest payload and checksum
            UInt64 crc;
            Cmd cmd = null;

            while (!o.StopThreads)
            {
                try
                {
                    if (comm != null && comm.IsOpen())
                    {
                        // process outgoing stuff
                        int TxLen = 0;
                        lock (txQueue)
                            TxLen = txQueue.Count;

                        if (TxLen > 0 && !txHold) // Transmit data
                        {
                            while (TxLen > 0 && txHold == false)
                            {
                                lock (txQueue)
                                    cmd = txQueue.Peek();

                                if (comm.Write(cmd) != cmd.Length())
                                {
                                    EslNetworkController.WriteLnIf(Config.LogComm, ">> " + comm.GetName() + " " + cmd.ToString() + "FAILED!!!");
                                    break;
                                }
                                else
                                {
                                    EslNetworkController.WriteLnIf(Config.LogComm, ">> " + comm.GetName() + " " + cmd.ToString());
                                    _tx_packets++;

                                    if (cmd.Type == CmdType.BS)
                                    {
                                        // Each base station write restarts a single 5-second
                                        // watchdog; replies decrement expectedResponses.
                                        timeoutTimer.Change(5000, 0);
                                        expectedResponses++;
                                    }

                                    lock (txQueue)
                                    {
                                        // pop
                                        txQueue.Dequeue(cmd);
                                        TxLen = txQueue.Count;
                                    }

                                }
                            }
                            comm.Flush();
                        }
                        // Reads only when a whole header may be present. 'B' and 'E' frames carry
                        // a type byte, a second byte, a length byte, the payload and two checksum
                        // bytes. For a 'P' frame only the marker byte is consumed here.
                        if (comm.BytesToRead() >= 3)
                        {
                            comm.Read(data, 0, 1);

                            if (data[0] == 'B' || data[0] == 'E')
                            {
                                int len;
                                comm.Read(data, 1, 2);

                                // For a length byte of 4 the loop reads 6 more bytes into
                                // data[3..8].
                                len = data[2]; len += 2; // to include the checksum
                                int i = 0;
                                int result;
                                do
                                {
                                    result = comm.Read(data, 3 + i, len - i);
                                    // A read of 0 bytes is treated as a dead stream; the outer
                                    // catch closes the port.
                                    if (result == 0)
                                        throw new System.IO.InvalidDataException();

                                    i += result;

                                } while ((i < len) && (result != 0));

                                // A checksum is checked only when both trailing bytes are nonzero.
                                // The CRC covers the 3 header bytes plus the payload, with its low
                                // byte at data[len+1] and high byte at data[len+2]. The frame is
                                // dropped when neither byte matches its half.
                                if (data[len + 2] != 0 && data[len + 1] != 0) //the response has a checksum
                                {
                                    crc = crc16Calculator.ComputeCRC16(data, len + 3 - 2 /* length excluding crc*/, 0) & 0xffff;
                                    if (data[len + 2] != ((crc & 0xff00) >> 8) && data[len + 1] != (crc & 0xff))
                                    {
                                        // After a dropped frame, outstanding replies are forgotten
                                        // and the hold is released so sending does not stall.
                                        expectedResponses = 0;
                                        txHold = false;
                                        _rx_checksum_error++;
                                        EslNetworkController.LogMessage(this, "RX Checksum error.");
                                        continue;
                                    }
                                }
                                cmd = Cmd.Create(data);
                                _rx_packets++;


                                if (cmd.CmdId != 0)
                                    EslNetworkController.WriteLnIf(Config.LogComm, "<< " + comm.GetName() + " " + cmd.ToString());

                                // Any frame refreshes the keepalive countdown on a live link. On
                                // an unconfirmed link, the countdown drops to 2 so a query soon
                                // confirms it, unless a station firmware upload is running.
                                if (Connected)
                                {
                                    PingBaseStation = PING_INTERVAL;
                                }
                                else
                                {
                                    if (PingBaseStation > 2 && UpdateProgressCallBack == null)
                                        PingBaseStation = 2; // send a ping
                                }

                                if (cmd.Type == CmdType.ESL)
                                {
                                    lock (rxQueue)
                                        rxQueue.Enqueue(cmd);

                                    rxQueueEvent.Set();
                                }
                                else if (cmd.Type == CmdType.BS)
                                {
                                    // Decrements only when replies are expected. The watchdog is
                                    // disarmed when no more replies are awaited.
                                    if (expectedResponses == 0 || --expectedResponses == 0)
                                        timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

                                    switch (((BaseStationCmd)(cmd)).CmdId)
                                    {
                                        // The station's buffer is full: all writes pause for
                                        // PING_CHECK ms; the NAK is counted and not passed to the
                                        // event thread.
                                        case BsCmdId.BUFFER_ERROR:
                                            txHold = true;
                                            EslNetworkController.LogMessage(comm.GetName() + " NAK " + cmd.ToString());
                                            _tx_retried_packets++;
                                            retryDelayTimer = new Timer(delayTimerCallback, this, PING_CHECK, Timeout.Infinite);
                                            break;
                                        // Plain acknowledgements only reset the NAK streak and are
                                        // not handed to the event thread.
                                        case BsCmdId.ACKNOWLEDGED:
                                            _tx_retry_count = 0;
                                            break;
                                        default:
                                            _tx_retry_count = 0;
                                            lock (rxQueue)
                                                rxQueue.Enqueue(cmd);

                                            rxQueueEvent.Set();
                                            break;
                                    }
                                }

                            }
                            else if (data[0] == 'P')
                            {
                                // Treated like any other frame for keepalive purposes, with no
                                // further handling.
                                if (Connected)
                                {
                                    PingBaseStation = PING_INTERVAL;
                                }
                                else
                                {
                                    if (PingBaseStation > 2 && UpdateProgressCallBack == null)
                                        PingBaseStation = 2; // send a ping
                                }
                            }
                        }
                    }

                    else
                    {
                        // reopen the port
                        try
                        {
                            // The port is closed and reopened after PING_CHECK, or sooner if
                            // interrupted. If it still is not open, the thread backs off another
                            // five PING_CHECK periods.
                            if (comm != null)
                                comm.Close();
                            try // RESET tcp port to allow quick reconnect
                            {
                                Thread.Sleep(PING_CHECK);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                            if (comm != null)
                                comm.Open();
                        }
                        catch (Exception e)
                        {
                            EslNetworkController.LogException(this, "Comm.Open: " + e.Message);
                        }

                        if (comm == null || !comm.IsOpen())
                            try
                            {
                                Thread.Sleep(PING_CHECK * 5);
                            }
                            catch (ThreadInterruptedException)
                            {
                            }
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        if (comm != null)
                            comm.Close();

                        EslNetworkController.LogException(this, "Comm.Close: " + e.Message);

                    }
                    catch (Exception)
                    {
                        EslNetworkController.LogException(this,"Comm.Close: " + e.Message);
                    }
                }
                try
                {
                    // Yields 1 ms per pass. An interrupt from Stop ends the sleep so the loop can
                    // see StopThreads.
                    Thread.Sleep(1);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        /// <summary>
        /// For label frames, the MAC must be valid. An unknown MAC creates a label only for
        /// associate, purge, info, active-poll or reactivate frames, and other frames from unknown
        /// labels are ignored. The label then handles the frame outside the list lock. For base
        /// station frames, cached settings are updated, an event is raised, waiters are woken and
        /// the link is marked connected.
        /// </summary>
        private void HandleBaseStationCommand(Cmd cmd)
        {
            RfEslLabel esl = null;

            if (cmd.Type == CmdType.ESL)
            {
                MAC_Address MAC = new MAC_Address(((EslCmd)(cmd)).mac);
                if (!MAC.IsValid)
                {
                    EslNetworkController.LogMessage(this, "Invalid MAC: " + MAC.ToLongString());
                    return;
                }

                try
                {
                    Monitor.Enter(_LabelList);
                    EslCmdId CmdId = (EslCmdId)cmd.CmdId;

                    if (!_LabelList.ContainsKey(MAC.Int64))
                    {
                        if (CmdId == EslCmdId.ASSOCIATE ||
                            CmdId == EslCmdId.PURGE_CMD ||
                            CmdId == EslCmdId.INFO ||
                            CmdId == EslCmdId.ACTIVE_POLL_INTERVAL ||
                            CmdId == EslCmdId.REACTIVATE_EVENT
                            )
                        {
                            esl = new RfEslLabel(this, MAC);
                            _LabelList.Add(esl.MAC64, esl);
                            esl.Status = EslStatus.ASSOCIATED;
                        }
                    }
                    else
                    {
                        esl = _LabelList[MAC.Int64];
                        esl.Status = EslStatus.POLLING;
                    }
                }
                finally
                {
                    Monitor.Exit(_LabelList);
                }
                // Runs outside the lock so label processing can raise events that reach _LabelList
                // again.
                if (esl != null)
                    esl.ProcessEslCommand(cmd, this);
            }
            else if (cmd.Type == CmdType.BS)
            {
                bool infoChanged = false;
                switch ((BsCmdId)cmd.CmdId)
                {
                    // RESET and BOOT_EVENT both arm the reconnect timer, which rebuilds the link
                    // after 5 seconds.
                    case BsCmdId.RESET:
                        OnBaseStationResetEvent();
                        break;

                    case BsCmdId.BOOT_EVENT:
                        EslNetworkController.LogMessage(this, "Base station reboot");
                        OnBaseStationResetEvent();
                        break;

                    // Only 8-byte payloads are accepted. A MAC that changes from an earlier known
                    // value on non-EBS50 stations also triggers a reconnect.
                    case BsCmdId.MAC_ADDRESS:
                        if (cmd.Data?.Length != 8)
                            break;

                        MAC_Address MAC = new MAC_Address(cmd.Data, 0);
                        if (MAC.Int64 != _mac?.Int64)
                        {
                            infoChanged = true;
                            if (Variant != EslBaseStationVariant.EBS50 && _mac != null)
                                OnBaseStationResetEvent();
                            _mac = MAC;
                        }

                        // This is one of the two places where the one-time settings request after
                        // a connect is fired.
                        if (_mac != null && RequestSettings)
                        {
                            RequestSettings = false;
                            RequestAllSettings();
                        }
                        break;

                    // Bytes become characters one to one; a different name sets InfoChanged.
                    case BsCmdId.LOCAL_NAME:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            StringBuilder name = new StringBuilder(cmd.Data.Length);
                            foreach (byte b in cmd.Data)
                                name.Append((char)b);
                            if (!name.ToString().Equals(_name))
                            {
                                infoChanged = true;
                                _name = name.ToString();
                                UpdateRadioConfigFile("name", _name);
                            }
                        }
                        break;
                    case BsCmdId.LAN_ID:
                        if ((cmd.Data?.Length ?? 0) == 2)
                        {
                            // Big-endian: bytes 0x12 0x34 give 0x1234.
                            UInt16 lanid = (byte)cmd.Data[0];
                            lanid <<= 8;
                            lanid += (byte)cmd.Data[1];
                            if (lanid != _lanId)
                            {
                                infoChanged = true;
                                UpdateRadioConfigFile("lanid", lanid.ToString("X4"));
                                // On non-EBS50 stations, a change from a known value reconnects.
                                // The first value, or any change on EBS50, instead disassociates
                                // all labels.
                                if (_lanId != null && Variant != EslBaseStationVariant.EBS50)
                                    OnBaseStationResetEvent();
                                else
                                    DisassociateAllLabels();

                                _lanId = lanid;
                            }
                        }
                        break;

                    case BsCmdId.PAN_ID:
                        if ((cmd.Data?.Length ?? 0) == 2)
                        {
                            // Same big-endian decoding and change handling as the LAN ID.
                            UInt16 panid = (byte)cmd.Data[0];
                            panid <<= 8;
                            panid += (byte)cmd.Data[1];
                            if (panid != _panId)
                            {
                                infoChanged = true;
                                UpdateRadioConfigFile("panid", panid.ToString("X4"));
                                if (_panId != null && Variant != EslBaseStationVariant.EBS50)
                                    OnBaseStationResetEvent();
                                else
                                    DisassociateAllLabels();
                                _panId = panid;
                            }
                        }
                        break;

                    case BsCmdId.RF_CHANNEL:
                        if ((cmd.Data?.Length ?? 0) == 1)
                        {
                            UInt16 channel = (byte)cmd.Data[0];
                            // A changed channel follows the LAN ID rule; unchanged replies, such
                            // as keepalive answers, cause no action.
                            if (channel != _channel)
                            {
                                infoChanged = true;
                                UpdateRadioConfigFile("channel", channel.ToString());
                                if (_channel != null && Variant != EslBaseStationVariant.EBS50)
                                    OnBaseStationResetEvent();
                                else
                                    DisassociateAllLabels();
                                _channel = channel;
                            }
                        }
                        break;

                    // Needs more than one byte. A first byte of 0x02 marks a label firmware
                    // version made of the remaining bytes. A first byte above 3 means the whole
                    // payload, that byte included, is the station version text. First bytes 0, 1
                    // and 3 update nothing but still complete the command.
                    case BsCmdId.VERSION:
                        if ((cmd.Data?.Length ?? 0) > 1)
                        {
                            int j = 0;
                            byte v = BinArray.ReadByte(cmd.Data, ref j);
                            if (v == 0x02)
                            {
                                _FirmwareLoaded = "";
                                while (j < cmd.Data.Length)
                                {
                                    v = BinArray.ReadByte(cmd.Data, ref j);
                                    _FirmwareLoaded += string.Format("{0}", (char)(v));
                                }
                            }
                            else if (v > 3)
                            {
                                StringBuilder version = new StringBuilder(cmd.Data.Length - 1);
                                foreach (byte b in cmd.Data)
                                {
                                    version.Append((char)b);
                                }
                                if (!version.ToString().Equals(_version))
                                {
                                    infoChanged = true;
                                    _version = version.ToString();
                                }
                                // The version prefix overrides a mismatched Variant: the first
                                // prefix selects EBS30 and the second EBS40, unless the 31 or 41
                                // variant of that family is already set.
                                if (_version.Length >= 8 && _version.Substring(0, 3).Equals("IBM") && Variant != EslBaseStationVariant.EBS30 && Variant != EslBaseStationVariant.EBS31)
                                {
                                    Variant = EslBaseStationVariant.EBS30;
                                    infoChanged = true;
                                }
                                else if (_version.Length >= 8 && _version.Substring(0, 3).Equals("IBU") && Variant != EslBaseStationVariant.EBS40 && Variant != EslBaseStationVariant.EBS41)
                                {
                                    Variant = EslBaseStationVariant.EBS40;
                                    infoChanged = true;
                                }
                                if (this.MAC != null && RequestSettings)
                                {
                                    RequestSettings = false;
                                    RequestAllSettings();
                                }
                            }
                        }
                        break;

                    case BsCmdId.MIN_MAX_ESL_COUNT:
                        // Two big-endian 16-bit values: minimum then maximum load.
                        if ((cmd.Data?.Length ?? 0) >= 4)
                        {
                            _EslLoad.MinLoad = cmd.Data[0];
                            _EslLoad.MinLoad *= 256;
                            _EslLoad.MinLoad += cmd.Data[1];
                            _EslLoad.MaxLoad = cmd.Data[2];
                            _EslLoad.MaxLoad *= 256;
                            _EslLoad.MaxLoad += cmd.Data[3];
                        }
                        break;

                    case BsCmdId.ENERGY_SCAN:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            _ScanResults = new byte[cmd.Data.Length];
                            Array.Copy(cmd.Data, _ScanResults, cmd.Data.Length);
                        }
                        break;

                    // A result of 0 means the reactivation was accepted. Non-EBS50 stations then
                    // reconnect, while EBS50 disassociates all labels. An empty reply stores -1.
                    case BsCmdId.ACTIVATE:
                        if ((cmd.Data?.Length ?? 0) > 0)
                        {
                            _ActivationResult = cmd.Data[0];
                            if (_ActivationResult == 0)
                            {
                                if (Variant != EslBaseStationVariant.EBS50)
                                {
                                    // reset required
                                    OnBaseStationResetEvent();
                                }
                                else
                                    DisassociateAllLabels();
                            }
                        }
                        else
                        {
                            _ActivationResult = -1;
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

                    // Four bytes form a big-endian 32-bit value, so 00 00 80 00 gives 32768.
                    case BsCmdId.MEMORY_STATS:
                        if ((cmd.Data?.Length ?? 0) >= 4)
                        {
                            _MemoryLeft = ((int)(cmd.Data[0]) << 24);
                            _MemoryLeft |= ((int)(cmd.Data[1]) << 16);
                            _MemoryLeft |= ((int)(cmd.Data[2]) << 8);
                            _MemoryLeft |= (int)(cmd.Data[3]);
                        }
                        else
                        {
                            _MemoryLeft = -1;
                        }
                        break;

                    // Both replies count as acknowledgement for SendEslFirmwareUpdatePacket and
                    // BaseStationFirmwareUpdate.
                    case BsCmdId.SOFTWARE_DATA:
                    case BsCmdId.SOFTWARE_EXECUTE:
                        _SoftwareDataAckRcvd = true;
                        break;

                    case BsCmdId.REPORT_ALL_ESLS:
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
                        _DynamicPollIntervalRcvd = (((cmd.Data?.Length ?? 0) >= 1) && (cmd.Data[0] == 1)) ? true : false;
                        break;

                    // This case raises the command-complete event itself and again after the
                    // switch. A reconnect follows only when a previous value was known, the reply
                    // had data and the value changed.
                    case BsCmdId.SELECT_RADIO_CMD:
                        {
                            bool? _old_RadioTuning_SERangRcvd = _RadioTuning_SERangRcvd;

                            _RadioTuning_SERangRcvd = (((cmd.Data?.Length ?? 0) >= 1) && (cmd.Data[0] == 1)) ? true : false;

                            OnBaseStationCommandCompleteEvent((BaseStationCmd)(cmd), infoChanged);
                            if (_old_RadioTuning_SERangRcvd != null && (cmd.Data?.Length ?? 0) >= 1)
                            {
                                if (_old_RadioTuning_SERangRcvd != _RadioTuning_SERangRcvd)
                                {
                                    OnBaseStationResetEvent();
                                }
                            }
                        }
                        break;

                    // These replies, and any unlisted id, return here without raising events,
                    // waking waiters or confirming the connection.
                    case BsCmdId.RS232_SETUP:
                    case BsCmdId.PURGE:
                    case BsCmdId.ENABLE_ENCRYPTION:
                    case BsCmdId.PING:
                        return;

                    default:
                        return;
                }

                OnBaseStationCommandCompleteEvent((BaseStationCmd)(cmd), infoChanged);
                // The reply is stored before the signal so the woken sender reads this reply, not
                // the previous one.
                rxBsResponse = (BaseStationCmd)(cmd);
                rxBsEvent.Set();

                // Any handled reply confirms the link; the first one after a disconnect raises the
                // connected event.
                OnBaseStationConnectionEvent(true);
            }
        }

        #endregion
        #region Timer Callback function

        /// <summary>
        /// Ticks left until the next keepalive query. Received frames, uploads and reconnects
        /// rewrite it, and 0 stops the countdown.
        /// </summary>
        private int PingBaseStation = PING_INTERVAL;
        /// <summary>
        /// On each tick while counting, it recomputes the load estimate and decrements. At zero, it
        /// sends the RF channel query if the port is open, or otherwise arms a reconnect, and
        /// restarts the countdown. Power-on and reconnect tick counters advance every tick.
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
                        if (comm != null && comm.IsOpen())
                        {
                            GetRFChannel();
                        }
                        else
                        {
                            OnBaseStationResetEvent();
                        }
                    }
                    catch (Exception e)
                    {
                        EslNetworkController.LogException(this, "Reconnect: " + e.Message);
                    }
                }
            }
            EbsPowerOnTime++;
            if (EbsReconnectedTime >= 0)
                EbsReconnectedTime++;
        }

        /// <summary>
        /// Disarms itself first because it was armed with a period. Reset then disposes this timer
        /// and creates a new one in Start. Afterwards the keepalive is due in 5 ticks instead of
        /// Start's 2, and subscribers are told the station was reset.
        /// </summary>
        private void AutoReconnectTimer_Tick(object state)
        {
            try
            {
                if (AutoReconnectTimer != null)
                    AutoReconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                Reset();
                PingBaseStation = 5;

                BaseStationResetEvent?.Invoke(this, new EslEventArgs());
            }
            catch (Exception e)
            {
                Trace.WriteLine("Reconnect exception: " + e.Message);
            }

        }

        /// <summary>
        /// Decides whether one more image or firmware job may start. No more image jobs than
        /// power-on ticks are allowed, and firmware also needs loaded label firmware and room under
        /// MAX_FIRMWAREUPDATECOUNT. It then admits when estimated data usage is below 0.25, or poll
        /// and data usage leave headroom. A first firmware job, or five or fewer image jobs not yet
        /// processing, is admitted regardless. For example, 50 labels at interval 20 give polls
        /// 0.025, and 13 packets/s give usage 0.13, which is admitted.
        /// </summary>
        internal bool RequestParallelUpdate(RfEslLabel esl, bool isFirmware)
        {
            if (ImageUpdateList.Count >= EbsPowerOnTime)
                return false;

            if (isFirmware)
            {
                if (HasFirmwareLoaded != true ||
                    FirmwareUpdateList.Count >= MAX_FIRMWAREUPDATECOUNT)
                    return false;
            }

            double polls = PollsPerSecond * 10d / 1000d;
            double data = PacketsPerSecond(esl, isFirmware);
            double usage = (DataPacketsPerSecond + data) * 10d / 1000d;

            if ((usage < 0.25) ||
                (1d - polls - usage) > 0d ||
                (isFirmware && (FirmwareUpdateList.Count() == 0)) ||
                (!isFirmware && (ImageUpdateList.Where(kvp => kvp.Value.Status != EslStatus.IMAGE_PROCESSING).Count() <= 5)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Firmware: packets divided by ten poll intervals, so 67 packets at interval 20 give
        /// 0.335. Image: packets plus 2 divided by two poll intervals, using the active poll
        /// interval when nonzero, so 30 packets at interval 20 give 0.8.
        /// </summary>
        internal double PacketsPerSecond(RfEslLabel esl, bool isFirmware)
        {
            double returnValue;
            if (isFirmware)
            {
                returnValue = (_FirmwarePacketCount) /
                    (double)(10 * esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL));
            }
            else
            {
                returnValue = (esl.Images.PacketCount + 2) /
                    ((double)(((esl.ActivePollInterval != 0) ? esl.ActivePollInterval : esl.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL)) * 2));
            }
            return returnValue;
        }
        /// <summary>
        /// Null until the first recompute; 25 stands in when no label reports polls.
        /// </summary>
        internal double? _PollPerSecond = null;
        internal double PollsPerSecond
        {
            get
            {
                if (_PollPerSecond == null)
                    UpdatePacketsPerSecond();
                return (double)_PollPerSecond;
            }
        }
        /// <summary>
        /// Running sum of expected data packets per second, rebuilt every ping tick and raised in
        /// between as jobs start.
        /// </summary>
        internal double? _DataPacketsPerSecond = null;
        internal double DataPacketsPerSecond
        {
            get
            {
                if (_DataPacketsPerSecond == null)
                    UpdatePacketsPerSecond();
                return (double)_DataPacketsPerSecond;
            }
            set
            {
                _DataPacketsPerSecond = value;
            }

        }

        /// <summary>
        /// Adds one new job's rate without a full rebuild. If the sum is still null, lifted
        /// addition keeps it null until the next full recompute.
        /// </summary>
        internal void UpdateDataPacketsPerSecond(RfEslLabel esl, bool isFirmware)
        {
            try
            {
                if (!isFirmware && ImageUpdateList.ContainsKey(esl.MAC64))
                    _DataPacketsPerSecond = _DataPacketsPerSecond + ((double)(esl.Images.PacketCount + 2) /
                        (double)(esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL) * 2));
                if (isFirmware && FirmwareUpdateList.ContainsKey(esl.MAC64))
                    _DataPacketsPerSecond = _DataPacketsPerSecond + ((_FirmwarePacketCount) /
                         (double)(esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL) * 10));
            }
            catch
            {
                // Skip if not connected anymore
            }
        }

        /// <summary>
        /// Rebuilds poll and data rates from every associated label under the list lock. Image jobs
        /// count only while not processing, and firmware jobs only when a packet count is known.
        /// Exceptions leave the previous values.
        /// </summary>
        internal void UpdatePacketsPerSecond()
        {
            try
            {
                Monitor.Enter(_LabelList);
                double polls = 0;
                double data = 0;
                foreach (RfEslLabel esl in this._LabelList.Values)
                {
                    polls += 1f / esl.Settings.PollInterval.GetValueOrDefault(DEFAULT_POLL_INTERVAL);

                    if (ImageUpdateList.ContainsKey(esl.MAC64) &&
                        esl.Status != EslStatus.IMAGE_PROCESSING)
                    {
                        data += PacketsPerSecond(esl, false);
                    }

                    if (FirmwareUpdateList.ContainsKey(esl.MAC64) &&
                        _FirmwarePacketCount != 0)
                    {
                        data += PacketsPerSecond(esl, true);
                    }
                }

                _DataPacketsPerSecond = data;

                if (polls == 0)
                {
                    _PollPerSecond = 25;
                }
                else
                {
                    _PollPerSecond = polls;
                }

            }
            catch {}
            finally
            {
                Monitor.Exit(_LabelList);
            }
        }

        #region Event Dispatching thread

        /// <summary>
        /// Waits for the comm thread's signal, then dispatches every queued frame in order. While
        /// ExternallyConnected, it only sleeps. Interrupts from Stop and handler exceptions are
        /// caught so the loop ends only through StopThreads.
        /// </summary>
        private void RxEventThread_DoWork(object sender)
        {
            while (!StopThreads)
            {
                try
                {
                    if (!ExternallyConnected)
                    {
                        rxQueueEvent.WaitOne();

                        while (rxQueue.Count > 0)
                        {
                            Cmd cmd;
                            lock (rxQueue)
                                cmd = rxQueue.Dequeue();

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
        #endregion
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Orders by the text of each IP address. The argument must be an EslBaseStation or the
        /// cast throws.
        /// </summary>
        public int CompareTo(object bs)
        {
            return IpAddress.ToString().CompareTo(((EslBaseStation)(bs)).IpAddress.ToString());
        }

        #endregion
    }
}
