namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The address settings a network interface got from DHCP.
    /// </summary>
    public class JsonData
    {
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string Dns1 { get; set; }
        public string Dns2 { get; set; }
    }
}
