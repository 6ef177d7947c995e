namespace Mivanix.EslControl
{
    /// <summary>
    /// A base station as the API and the edit/discover pages show it; LANID and PANID are 4-digit
    /// hex text.
    /// </summary>
    public class EbsInfo
    {
        public string MAC { get; set; }
        public string IP { get; set; }
        public string PORT { get; set; }
        public string VARIANT { get; set; }
        public string VERSION { get; set; }
        public string LOCAL_NAME { get; set; }
        public string LANID { get; set; }
        public string PANID { get; set; }
        public ushort? CHANNEL { get; set; }
        public bool? DYNAMIC_POLL_INT { get; set; }
        /// <summary>Whether the station's firmware takes the dynamic poll interval setting.</summary>
        public bool ALLOW_DYNAMIC_POLL_INT { get; set; }
        public bool? RADIO_TUNING_SE_RANGE { get; set; }

        public static EbsInfo FromBaseStation(EslBaseStation bs) => new EbsInfo
        {
            MAC = bs.MAC?.ToHex48String(),
            IP = bs.IpAddress?.ToString(),
            PORT = bs.Port.ToString(),
            VARIANT = bs.VariantAsText,
            VERSION = bs.Version,
            LOCAL_NAME = bs.Name,
            LANID = bs.LanId?.ToString("X4"),
            PANID = bs.PanId?.ToString("X4"),
            CHANNEL = bs.Channel,
            DYNAMIC_POLL_INT = bs.DynamicPollIntervals,
            ALLOW_DYNAMIC_POLL_INT = bs.DynamicPollIntervals != null,
            RADIO_TUNING_SE_RANGE = bs.RadioTuning_SERange
        };

        public static List<EbsInfo> OutputEslBaseStationAsEbsInfo(List<EslBaseStation> stations) =>
            stations.Where(bs => bs != null).Select(FromBaseStation).ToList();
    }
}
