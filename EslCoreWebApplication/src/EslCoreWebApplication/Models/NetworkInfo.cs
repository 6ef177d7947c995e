namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A Wi-Fi network found by a scan: frequency in MHz, signal strength in percent, security flags.
    /// </summary>
    public class NetworkInfo
    {
        public string MAC { get; set; }
        public string SSID { get; set; }
        public int Frequency { get; set; }
        public double SignalStrength { get; set; }
        public bool WPA { get; set; }
        public bool WPA2 { get; set; }
        public bool WEP { get; set; }
        public bool TKIP { get; set; }
        public bool CCMP { get; set; }
    }
}
