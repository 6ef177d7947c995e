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
        public bool LogMessages { get; set; }
        public bool LogExceptions { get; set; } = true;
        public bool RoamingEnabled { get; set; }
        public bool AutoBalancing { get; set; }
        public int AutoBalancingInt { get; set; } = 24;
        public DateTime AutoBalancingTime { get; set; } = DateTime.Today;
        public bool MqttEnabled { get; set; }
        public string MqttBrokerHost { get; set; } = "";
        public int MqttBrokerPort { get; set; } = 8883;
        public bool MqttUseTls { get; set; } = true;
        public string MqttUsername { get; set; } = "";
        public string DecryptedMqttPassword { get; set; } = "";
        public string UnlinkedId { get; set; } = "";
        /// <summary>The radio configuration file of the EBS-50 the server runs on; empty elsewhere.</summary>
        public string Ebs50M4ConfigFile { get; set; } = "";
        /// <summary>The base stations added by hand, as "ip|port|variant|mac".</summary>
        public List<string> BaseStationList { get; set; } = new List<string>();
    }
}
