namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A lease handed out by the EBS-50's DHCP server (Wi-Fi access point).
    /// </summary>
    public class DHCPLeaseInfo
    {
        public string LeaseEndTime { get; set; }
        public string ClientMacAddress { get; set; }
        public string ClientIPAddress { get; set; }
        public string ClientHostname { get; set; }
    }
}
