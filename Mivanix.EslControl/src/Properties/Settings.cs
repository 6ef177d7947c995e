using System.Text.Json.Serialization;

namespace Mivanix.EslControl.Properties
{
    /// <summary>
    /// The application settings with their defaults; saved as JSON under the data root by
    /// SettingsManager and read back at start.
    /// </summary>
    public class Settings
    {
        public static Settings Default { get; } = new Settings();

        /// <summary>Seconds a signed-in user may stay idle before being sent to Login.</summary>
        public int IdleTimeoutSeconds { get; set; } = 1800;

        public string ApplicationLanguage { get; set; } = "en";

        /// <summary>The folder label images are written to; relative paths are under the data root.</summary>
        public string OutputFolder { get; set; } = "Output";

        [JsonIgnore]
        public string NormalizedOutputFolder
        {
            get { return NormalizeFolder(OutputFolder, "Output"); }
        }

        /// <summary>The folder of the label templates; relative paths are under the data root.</summary>
        public string TemplateFolder { get; set; } = "Templates";

        [JsonIgnore]
        public string NormalizedTemplateFolder
        {
            get { return NormalizeFolder(TemplateFolder, "Templates"); }
        }

        /// <summary>The template file (in the template folder) used for previews through the API.</summary>
        public string DefaultTemplateFile { get; set; } = "default.xml";

        public string CurrencySymbol { get; set; } = "€";

        /// <summary>The product id that stands for "not linked"; empty when none is configured.</summary>
        public string UnlinkedId { get; set; } = "";

        public bool DefaultImageOnUnlink { get; set; }

        /// <summary>More than one product per label, each on its own layer.</summary>
        public bool Layering { get; set; }

        /// <summary>Headless operation: the web pages are not used, only the API.</summary>
        public bool DisabledGUI { get; set; }

        /// <summary>Base-station scans include the channels 27 and 28.</summary>
        public bool AllowChannel27_28 { get; set; }

        public bool RoamingEnabled { get; set; }

        public bool AutoBalancing { get; set; }

        /// <summary>Hours between two automatic balancing runs (1 to 24).</summary>
        public int AutoBalancingInt { get; set; } = 24;

        /// <summary>The time of day of the first automatic balancing run.</summary>
        public DateTime AutoBalancingTime { get; set; } = DateTime.Today;

        /// <summary>Percentages of linked labels with problems at which the dashboard warns or shows an error.</summary>
        public int WarnStatusLinkedProblemsPercentage { get; set; } = 10;

        public int ErrStatusLinkedProblemsPercentage { get; set; } = 25;

        public bool LogExceptions { get; set; } = true;

        public bool LogMessages { get; set; }

        public decimal MaxLogRecords { get; set; } = 10000;

        /// <summary>Bit flags of the tables to empty at the next start: 1 = log tables, 2 = status tables.</summary>
        public int CleanUpOptions { get; set; }

        public bool CleanUpOnNextStartup { get; set; }

        /// <summary>The table (on the logging connection) that holds the event actions.</summary>
        public string SqlEventActionTable { get; set; } = "EVENT_ACTIONS";

        public bool TriggerActionsEnabled { get; set; } = true;

        public bool CalendarSyncActive { get; set; }

        /// <summary>The prefix of the product ids that link labels to calendars.</summary>
        public string CalendarLinkTablePrefix { get; set; } = "CAL_";

        public bool DailyBackupToUsb { get; set; }

        public bool BackupSFTPEnabled { get; set; }

        public string BackupSFTPFolder { get; set; } = "";

        public int BackupSFTPIntervalValue { get; set; }

        /// <summary>A TemplateHelper.IntervalUnits name.</summary>
        public string BackupSFTPIntervalUnit { get; set; } = "";

        public bool TemplatesSFTPAutoFetchEnabled { get; set; }

        public string TemplatesSFTPFolder { get; set; } = "";

        public int TemplatesSFTPIntervalValue { get; set; }

        /// <summary>A TemplateHelper.IntervalUnits name.</summary>
        public string TemplatesSFTPIntervalUnit { get; set; } = "";

        /// <summary>The Cloud Dashboard (linked on the Cloud page); empty once its settings are removed.</summary>
        public string CloudEndpoint { get; set; } = "http://127.0.0.1:8083/";

        public bool CloudActive { get; set; }

        public string CloudSystemName { get; set; } = "";

        /// <summary>Encrypted (SecureStringExt.EncryptString) by the callers.</summary>
        public string CloudDefaultApiKey { get; set; } = "";

        /// <summary>Encrypted (SecureStringExt.EncryptString) by the callers.</summary>
        public string CloudSystemApiKey { get; set; } = "";

        public TimeSpan CloudPushInterval { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>The software update server.</summary>
        public string SoftwareDownloadRoot { get; set; } = "http://127.0.0.1:8081/";

        /// <summary>The licence registration tool, which verifies activation codes and hands out licences.</summary>
        public string LicenseRegistrationToolUrl { get; set; } = "http://127.0.0.1:8082/";

        public bool SoftwareVersionMidnightCheckEnabled { get; set; }

        public bool SoftwareAutomaticDownloadEnabled { get; set; }

        public bool SoftwareAutomaticInstallEnabled { get; set; }

        public bool MqttEnabled { get; set; }

        public string MqttBrokerHost { get; set; } = "";

        public int MqttBrokerPort { get; set; } = 8883;

        public bool MqttUseTls { get; set; } = true;

        public string MqttUsername { get; set; } = "";

        public string MqttClientId { get; set; } = "";

        /// <summary>Encrypted; set and read through DecryptedMqttPassword.</summary>
        public string MqttPassword { get; set; } = "";

        [JsonIgnore]
        public string DecryptedMqttPassword
        {
            get { return MqttPassword.DecryptString().ToInsecureString(); }
            set { MqttPassword = value.ToSecureString().EncryptString(); }
        }

        /// <summary>The ESLConnect cloud (EslKeySyncHelper.Endpoint): workspace key check and ESL key download.</summary>
        public string EslConnectEndpoint { get; set; } = "http://127.0.0.1:8086/";

        /// <summary>Encrypted ESLConnect workspace API key; set and read through DecryptedEslConnectApiKey.</summary>
        public string EslConnectApiKey { get; set; } = "";

        [JsonIgnore]
        public string DecryptedEslConnectApiKey
        {
            get { return EslConnectApiKey.DecryptString().ToInsecureString(); }
            set { EslConnectApiKey = value.ToSecureString().EncryptString(); }
        }

        /// <summary>
        /// Reads the saved settings back into this instance.
        /// </summary>
        public void Reload()
        {
            SettingsManager.Reload();
        }

        /// <summary>
        /// A scratch folder under the data root, created when missing.
        /// </summary>
        public static string GetTempPath()
        {
            string path = Path.Combine(PathHelper.GetPersistentDataRoot(), "Temp");
            Directory.CreateDirectory(path);
            return path;
        }

        private static string NormalizeFolder(string folder, string fallback)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = fallback;
            }
            folder = folder.Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.IsPathRooted(folder) ? folder : Path.Combine(PathHelper.GetPersistentDataRoot(), folder));
        }

        // network core
        /// <summary>The radio configuration file of the EBS-50 the server runs on; empty elsewhere.</summary>
        public string Ebs50M4ConfigFile { get; set; } = "";
        /// <summary>The base stations added by hand, as "ip|port|variant|mac" entries separated by ';'.</summary>
        public string BaseStationList { get; set; } = "";
    }
}
