namespace Mivanix.EslControl
{
    /// <summary>
    /// What is known about a label's state: its station, link quality, battery, versions and
    /// the state of its pending commands; null means not reported yet.
    /// </summary>
    public class EslStatusses
    {
        public EslBaseStation BaseStation { get; set; }
        public EslStatus Status { get; set; } = EslStatus.UNKNOWN;
        public EslVariant Variant { get; set; } = EslVariant.UNKNOWN;
        public string Version { get; set; }
        public string SubVersion { get; set; }
        public ushort? Channel { get; set; }
        public int? LQI { get; set; }
        public int? LQI_RX { get; set; }
        public BatteryLevels? BatteryStatus { get; set; }
        public float? BatteryVoltage { get; set; }
        public ushort? BootCounter { get; set; }
        public sbyte? Temperature { get; set; }
        public int? ImageId { get; set; }
        public ushort? WhiteListedLanId { get; set; }
        public bool HasInfo { get; set; }
        public bool? Encrypted { get; set; }
        public DateTime LastPoll { get; set; }
        public DateTime LastInfo { get; set; }
        public DateTime LastImage { get; set; }
        public Dictionary<EslCmdType, EslStatus> CommandStatus { get; } = new Dictionary<EslCmdType, EslStatus>();
    }
}
