namespace Mivanix.EslControl
{
    /// <summary>
    /// Called when a label reactivate event occurs.
    /// </summary>
    public delegate void EslReactivateDelegate(EslEventArgs args);

    /// <summary>
    /// Electronic shelf labels supported by the ESLNetworkController
    /// </summary>
    public interface EslLabel : IDisposable
    {
        /// Adds an Image (bitmap) to the EslLabel
        /// <code>
        /// if ( label.AddImage(new EslImage(filename))==0)
        /// {
        /// textBlockIscounter.Text = filename + " success";
        /// };
        /// </code>
        int AddImage(EslImage image);

        /// Call this method after a user requested some settings. These settings must be programmed in the ESL globally.
        /// <code>
        /// Ble.SelectedEsls[0].RequestSettings();
        /// Ble.SelectedEsls[0].ApplySettings();
        /// </code>
        void ApplySettings();

        /// <summary>
        /// Null in these nullable values means the label has not reported them yet.
        /// </summary>
        UInt16? AssociateInterval { get; set; }
        EslBaseStation BaseStation { get; }
        float? BatteryVoltage { get; }
        BatteryLevels? BatteryStatus { get; }
        UInt16? BootCounter { get; }
        sbyte? Temperature { get; }
        EslStatusses StatusInfo { get; }
        EslSettings SettingsInfo { get; }
        UInt16? WhiteListedLanId { get; }
        void Associate(byte Channel, UInt16 PanId, UInt16 LanId);
        void Disassociate();
        void Disassociate(byte NrOfScans);
        bool FirmwareUpdateVariantCheck();
        int FirmwareUpdate();
        EslDisplayOptionType? DisplayOptions { get; set; }
        EslLedMode? LedMode { get; set; }
        EslLedColor? LedColor { get; set; }
        EslNfcSettings NfcSettings { get; set; }
        EslButtonSettings ButtonSettings { get; set; }
        bool HasInfo { get; }
        bool HasDefaultImage { get; }
        int? ImageId { get; }
        DateTime LastPoll { get; }
        DateTime LastInfo { get; }
        DateTime LastImage { get; }
        int? lqi { get; }
        int? lqi_rx { get; }
        MAC_Address MAC { get; }
        UInt16? PollInfoRatio { get; set; }
        UInt16? PollInterval { get; set; }
        UInt16 ActivePollInterval { get; }
        bool IsFirmwareDirty { get; }
        bool IsBusy { get; }
        bool IsPending { get; }
        UInt16? PollTimeout { get; set; }
        bool Syncronized { get; set; }
        void Purge();
        void Purge(EslCmdType CmdType);
        void RemoveImages();
        int NrOfImages { get; }
        void RemoveImage(byte ImageId);
        /// <summary>
        /// Clears the given rectangle to one color on the image with this ID.
        /// </summary>
        void RequestErase(EslColors color, int x, int y, int width, int height, byte ImageId);
        void RequestImageRefresh(byte page = 0);
        /// <summary>
        /// Makes labels with the same image and sequence number update at SyncTime.
        /// </summary>
        void RequestSynchronizedImageUpdate(byte ImageId, byte SeqNr, UInt16 SyncTime);
        void RequestReset(EslResetType Type);
        void RequestRfTest(UInt16 time, byte channel, RfTestMode mode);
        void RequestRfTest(UInt16 time, byte channel, RfTestMode mode, byte on_time, byte off_time);
        void RequestSettings();
        void RequestStatus();
        void RequestAddressChange(MAC_Address Address);
        bool RequestFirmwareUpdate();
        /// <summary>
        /// Returns a byte result from queueing the command. Tones are frequencies from
        /// EslSoundOptionType or its special values.
        /// </summary>
        byte Sound(UInt16 Duration, SoundVolume Volume, List<UInt16> Tones);
        /// <summary>
        /// Each entry holds a tone and a duration, as EslMidiSoundOptionType describes.
        /// </summary>
        byte MidiSound(UInt16 Duration, SoundVolume Volume, List<EslMidiSoundOptionType> Tones);
        /// <summary>
        /// Writes Data to the NFC memory starting at block_offset.
        /// </summary>
        byte NfcWriteCommand(int block_offset, byte[] Data);

        /// Enable's a LED on ESL.
        byte LedCommand(byte SettingsSetLED, EslLedMode Mode, EslLedColor Color, UInt16 Duration, byte Duty_Cycle, UInt16 Reps, byte Brightness);

        /// <summary>
        /// Answers an input event from the label with an ack or nak, an optional action, and the
        /// LED colors to show for success or failure.
        /// </summary>
        byte InputResponse(byte Event, byte AckNak, uint SeqNumber, uint Control, byte? action, EslLedColor? SuccessColor, EslLedColor? FailColor);
        byte InputResponse(InputResponseType resp);

        /// <summary>
        /// Add white listed MAC addresses
        /// </summary>
        bool UpdateWhiteList(List<EslBaseStation> BaseStations, UInt16 LanId);

        /// Sets Lan Identifier so that esl(s) respond to a specific base station in LAN mode
        void SetLanId();

        /// After this command, the ESL will stop responding to LAN Id mode and will listen only to MAC address (standard)
        void ClearLanId();

        EslScanChannelType? ScanChannels { get; set; }

        /// Forces the ESL to download the image from the base station. It overwrites the old image on the display. It visually refreshes the ESL.
        /// <code>
        /// eSL.StartImageUpdate();
        /// </code>
        bool StartImageUpdate();

        EslStatus Status { get; set; }
        byte? TemperatureSetting { get; set; }
        EslNfcOptionType? NfcOptions { get; set; }
        EslPowerSavingType? PowerSaving { get; set; }
        string ToString();
        EslVariant Variant { get; set; }
        string Version { get; set; }
        string SubVersion { get; }
        bool Encrypted { get; }
        InputResponseType LastInputResponse { get; set; }
    }

}
