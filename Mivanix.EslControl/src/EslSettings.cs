/*
 * Groups a label's poll, scan, temperature, display, power-saving, NFC, LED and button settings as
 * plain settable properties with no logic of their own.
 */
namespace Mivanix.EslControl
{
    /// <summary>
    /// The settings a label reports or is given; null means not reported yet.
    /// </summary>
    public class EslSettings
    {
        public ushort? AssociateInterval { get; set; }
        public ushort? PollInterval { get; set; }
        public ushort? PollTimeout { get; set; }
        public ushort? PollInfoRatio { get; set; }
        /// <summary>
        /// ActivePollInterval and ActiveFastPollInterval are not nullable, so an unreported value
        /// reads as 0 rather than null.
        /// </summary>
        public ushort ActivePollInterval { get; set; }
        public ushort ActiveFastPollInterval { get; set; }
        public ulong? PollsReceived { get; set; }
        public EslScanChannelType? ScanChannels { get; set; }
        public byte? TemperatureSetting { get; set; }
        public EslDisplayOptionType? DisplayOptions { get; set; }
        public EslPowerSavingType? PowerSaving { get; set; }
        public EslNfcOptionType? NfcOptions { get; set; }
        public EslLedMode? LedMode { get; set; }
        public EslLedColor? LedColor { get; set; }
        /// <summary>
        /// NfcSettings and ButtonSettings are objects and start as null.
        /// </summary>
        public EslNfcSettings NfcSettings { get; set; }
        public EslButtonSettings ButtonSettings { get; set; }
    }
}
