using static Mivanix.EslControl.EslNetworkController;

namespace Mivanix.EslControl
{
    /// <summary>
    /// EslBaseStation Interface (With GUI examples)
    /// </summary>
    /// <remarks>
    /// <para>Functions and Properties exposed by ESL Bae Station connected over a network.</para>
    /// <para><b>Functions and Properties: </b>These are used to set base station attributes.</para>
    /// <para><b>Events: </b> The EslNetworkController uses events to update the screen.</para>
    /// 
    /// 
    /// </remarks>
    public interface EslBaseStation : IDisposable, IComparable
    {
        /// <summary>
        /// Properties, events and commands for one base station. The controller raises the events
        /// so that a screen can update.
        /// </summary>
        System.Net.IPAddress IpAddress { get; set; }
        System.Net.IPAddress LocalIpAddress { get; }
        string BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress);
        int ReactivateESLs(bool enable, int time);
        /// <summary>
        /// Reactivates only labels of the given variant whose MAC lies between RangeStart and
        /// RangeEnd.
        /// </summary>
        int ReactivateESLs(bool enable, int time, MAC_Address RangeStart, MAC_Address RangeEnd, EslVariant Variant);
        int RfTestmode(UInt16 time, byte channel, RfTestMode mode);
        /// <summary>
        /// on_time and off_time are for the test modes that switch on and off.
        /// </summary>
        int RfTestmode(UInt16 time, byte channel, RfTestMode mode, byte on_time, byte off_time);


        bool Connected { get; }

        /// number of Esls
        int Count { get; }

        int HeapMemoryLeft { get; }

        /// <summary>
        /// Setting this true tells the station's worker threads to finish.
        /// </summary>
        bool StopThreads { get; set; }
        event EslNetworkController.BaseStationResetDelegate BaseStationResetEvent;
        event EslNetworkController.BaseStationConnectionDelegate BaseStationConnectionEvent;
        event EslNetworkController.BaseStationTimeoutDelegate BaseStationTimeoutEvent;
        event EslNetworkController.BaseStationCommandDelegate BaseStationCommandEvent;

        /// Subscribe, Esl associate event
        /// <code>
        /// var ble=new EslNetworkController(EslLoadDefault.None);
        /// ble.EslAssociateEvent += AssociateHandler;
        /// </code>
        event EventHandler<EslEventArgs> EslAssociateEvent;

        /// Subscribe, Esl Event command completed
        /// <code>
        /// var ble=new EslNetworkController(EslLoadDefault.None);
        /// ble.EslCommandEvent += CommandHandler;
        /// </code>
        event EventHandler<EslEventArgs> EslCommandEvent;
        event EventHandler<EslEventArgs> EslErrorEvent;
        event EventHandler<EslEventArgs> EslFirmwareUpdateEvent;
        event EventHandler<EslEventArgs> EslImageUpdateEvent;
        event EventHandler<EslEventArgs> EslImageUpdateRequestEvent;

        /// Subscribe, Esl Event poll information
        /// <code>
        /// var ble=new EslNetworkController(EslLoadDefault.None);
        /// ble.EslPollEvent += PollHandler;
        /// </code>
        event EventHandler<EslEventArgs> EslPollEvent;
        event EventHandler<EslEventArgs> EslReactivateEvent;
        event EventHandler<EslEventArgs> EslInputEvent;
        event EventHandler<EslEventArgs> EslRfTestEvent;

        string[] GetStats();

        /// Mac address, stored in this format: 0x89, 0x39, 0xFF, 0x26, 0x20, 0xAC
        MAC_Address MAC { get; set; }
        /// <summary>
        /// Sets the MAC the same way the MAC property does.
        /// </summary>
        void SetMac(MAC_Address mac);

        /// RF channel code, range from 11 - 28
        /// Throws an exception if a wrong channel is registered (smaller than 11 or bigger than 28).
        UInt16? Channel { get; set; }

        /// Device Name
        /// <code>
        /// bs.Name = "Base Station 1";
        /// </code>
        string Name { get; set; }

        /// PAN identifier, read only if RfMode is Zigbee
        UInt16? PanId { get; set; }

        /// LAN identifier, read only if RF mode is not Zigbee
        /// x1234
        UInt16? LanId { get; set; }

        /// IP Port
        UInt16 Port { get; set; }
        void Purge();


        /// Scans the current channel. Returns series of MAC Addresses.
        /// <code>
        ///        private void EnergyScanButtonClick(object Sender, EventArgs e)
        ///        {
        ///            if (Ble != null)
        ///            {
        ///                Ble.Purge(); // Get rid of old ESLs
        ///            }
        ///            if (SelectedStations.Count > 0)
        ///            {
        ///                EslBaseStation station = SelectedStations[0];
        ///                if (station == null)
        ///                {
        ///                    return;
        ///                }
        ///
        ///                byte[] data;
        ///                bool success = station.Scan(out data); // Scans MAC
        ///                MemoryStream MStream = new MemoryStream(data);
        ///                byte[] Addr = { 0, 0, 0, 0, 0, 0 };
        ///                for (int i = 0; i < (int)(MStream.Length / 6); ++i)
        ///                {
        ///                    MStream.Read(Addr, 0, MPacket.MAC_LEN);
        ///                }
        ///            }
        ///        }
        /// </code>
        ///
        bool Scan(out byte[] data);

        /// <summary>
        /// Scans the channel range from start to end
        /// </summary>
        /// <param name="data">Addresses. 6 bytes for each address.</param>
        /// <returns>Success or failure</returns>
        bool Scan(int start, int end, out byte[] data);

        /// Sends a reset to the ESL Base station
        /// <code>
        /// bs.SendReset();
        /// </code>
        void SendReset();

        /// Start's receiving and sending TCP/IP data to the ESL Base station
        /// <code>
        /// bs.Start();
        /// </code>
        void Start();

        /// Stop's receiving and sending TCP/IP data to the ESL Base station
        /// <code>
        /// bs.Stop();
        /// </code>
        void Stop();


        /// <summary>
        /// A null here and in the other nullable settings means the value has not been read from
        /// the station.
        /// </summary>
        bool? DynamicPollIntervals { get; set; }
        bool? RadioTuning_SERange { get; set; }
        string Version { get; }
        bool HasFirmwareLoaded { get; }
        string FirmwareLoaded { get; }
        EslVariant FirmwareVariantLoaded { get; }
        /// <summary>
        /// Write-only: the station uses this config to load label defaults.
        /// </summary>
        EslLoadVars EslLoadConfig { set; }
        string ToString();

        /// ESL Base Station variant:
        /// UNKNOWN, EBS30, EBS31, EBS40, EBS41, EBS50, EslConnect, G1, G3, Server
        EslBaseStationVariant Variant { get; }
        string VariantAsText { get; }

        string FirmwareUpdateStatus { get; set; }

        int FirmwareUpdateProgress { get; set; }
        bool EnergyScanning { get; set; }
        bool Reactivating { get; set; }
        /// <summary>
        /// Shows that the station was connected by something outside this controller.
        /// </summary>
        bool ExternallyConnected { get; set; }
    }
}
