/*
 * Holds the appliance's host name and its Ethernet, Wi-Fi client, access point, DHCP server, VPN,
 * SSH and time settings as one JSON-serialized object. Default is the shared instance: Load
 * replaces it from the file under the persistent data root, and Save writes an instance back
 * there. ImportExportHelper copies this file into and out of backups. The two Wi-Fi passwords pass
 * through EncryptedStringConverter on write and read, so the file depends on the key file kept
 * with it.
 */
using System.Text.Json.Serialization;
using Mivanix.EslControl.JsonConverters;

namespace Mivanix.EslControl.Properties
{
    /// <summary>
    /// The operating-system and network settings of the appliance (EBS-50), saved as JSON under the
    /// data root and read back at start; the defaults are the factory defaults. Wi-Fi passwords are
    /// stored encrypted.
    /// </summary>
    public class SystemSettings
    {
        public const string FileName = "systemsettings.json";

        /// <summary>
        /// Load replaces this instance rather than updating it, so code holding an earlier
        /// reference keeps the old values.
        /// </summary>
        public static SystemSettings Default { get; private set; } = new SystemSettings();

        public static string FilePath
        {
            // The path is built on each access, so it follows the current data root.
            get { return Path.Combine(PathHelper.GetPersistentDataRoot(), FileName); }
        }

        public string Hostname { get; set; } = "ebs50";

        public bool EthernetSettingsIPAddressIsStatic { get; set; }
        public string EthernetSettingsIPAddress { get; set; } = "";
        /// <summary>
        /// The mask and the bit count are separate strings that nothing here keeps in step; the
        /// defaults agree, since 24 bits is 255.255.255.0.
        /// </summary>
        public string EthernetSettingsSubnetMask { get; set; } = "255.255.255.0";
        public string EthernetSettingsSubnetMaskBits { get; set; } = "24";
        public string EthernetSettingsDefaultGateway { get; set; } = "";
        public string EthernetSettingsPrimaryDNS { get; set; } = "";
        public string EthernetSettingsSecondaryDNS { get; set; } = "";

        public bool WiFiClientEnabled { get; set; } = true;
        public string CurrentWifiSSID { get; set; } = "";
        /// <summary>
        /// The converter handles encryption when writing and reading, so code here works with the
        /// plain value.
        /// </summary>
        [JsonConverter(typeof(EncryptedStringConverter))]
        public string CurrentWifiPassword { get; set; } = "";
        public string WiFiSettingsIPAddress { get; set; } = "";
        public string WiFiSettingsSubnetMask { get; set; } = "255.255.255.0";

        public bool WiFiServerEnabled { get; set; }
        public bool WiFiAccessPointEnabled { get; set; }
        public string WiFiAccessPointSSID { get; set; } = "";
        /// <summary>"1" hides the SSID.</summary>
        public string WiFiAccessPointSSIDHide { get; set; } = "0";
        [JsonConverter(typeof(EncryptedStringConverter))]
        public string WiFiAccessPointPassword { get; set; } = "";
        public string WiFiAccessPointRegion { get; set; } = "NL";
        /// <summary>"1" for 5 GHz, "0" for 2.4 GHz.</summary>
        public string WiFiAccessPointFrequency5GHz { get; set; } = "1";
        public string WiFiAccessPointChannel { get; set; } = "1";

        public bool DHCPSettingsEnabled { get; set; }
        public string DHCPServerStartIPAddress { get; set; } = "";
        public string DHCPServerEndIPAddress { get; set; } = "";
        public string DHCPServerPrimaryDNS { get; set; } = "";
        public string DHCPServerSecondaryDNS { get; set; } = "";
        /// <summary>Minutes.</summary>
        public int DHCPServerAddressLeaseTime { get; set; } = 1440;
        /// <summary>"1" for leases that never expire.</summary>
        public string DHCPInfiniteLeaseTime { get; set; } = "0";

        public bool OpenVPNEnabled { get; set; } = true;
        public string OpenVPNConfigFilePath { get; set; } = "";
        public string OpenVPNClientFilesPath { get; set; } = "";

        public bool SSHEnabled { get; set; } = true;
        public bool MySqlRemoteAccess { get; set; }

        public bool TimeSettingsSynchronizeWithTimeServer { get; set; } = true;
        public string TimeSettingsServer { get; set; } = "0.pool.ntp.org";
        public string TimeSettingsTimezone { get; set; } = "UTC";

        /// <summary>
        /// Writes this instance, not necessarily Default, to FilePath; ImportBackup relies on this
        /// to save an instance it captured earlier.
        /// </summary>
        public void Save()
        {
            Serialize.ToFile(FilePath, this);
        }

        /// <summary>
        /// Reads the saved file into Default; without a file Default has the factory defaults.
        /// </summary>
        public static void Load()
        {
            // Also called by ImportBackup after a restored file has been copied into place.
            Default = Serialize.FromFile<SystemSettings>(FilePath) ?? new SystemSettings();
        }
    }
}
