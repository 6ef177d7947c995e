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
    }
}
