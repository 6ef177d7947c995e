using Mivanix.EslControl;


namespace Mivanix.EslControl
{
    /// <summary>
    /// Only Hostname can change after construction; Port, Version and MAC stay fixed, so a station
    /// with a new port or hardware address needs a new instance.
    /// </summary>
    public class EBS50Info
    {
        /// <summary>
        /// Initializes a new instance of the EBS50Info class.
        /// </summary>
        /// <param name="hostname">The hostname or IP address of the EBS server.</param>
        /// <param name="port">The port of the EBS server.</param>
        /// <param name="version">The version of the EBS server.</param>
        /// <param name="mac">The MAC address of the EBS.</param>
        public EBS50Info(string hostname, int port, string version, string mac)
        {
            // Values are stored as passed, with no checks, so null, empty or out-of-range
            // arguments reach the properties unchanged.
            Hostname = hostname;
            Port = port;
            Version = version;
            MAC = mac;
        }

        /// <summary>
        /// Gets or sets the EBS hostname (IP address).
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// Gets the EBS port.
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Gets the EBS version.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Gets the EBS mac address.
        /// </summary>
        public string MAC { get; }
    }
}
