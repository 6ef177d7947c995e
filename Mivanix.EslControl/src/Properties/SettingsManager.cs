using System.Reflection;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl.Properties
{
    /// <summary>
    /// Saves Settings.Default as JSON under the data root, reads it back, and gives the settings
    /// by name to the settings API.
    /// </summary>
    public static class SettingsManager
    {
        public const string FileName = "settings.json";

        /// <summary>
        /// Settings that the API may read but not change: the encrypted secrets, which only
        /// their own pages set (through SecureStringExt), and the base-station list, which only
        /// EbsController keeps (a station is added through the licence check).
        /// </summary>
        public static ICollection<string> HiddenSettings { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            nameof(Settings.CloudDefaultApiKey), nameof(Settings.CloudSystemApiKey), nameof(Settings.MqttPassword), nameof(Settings.EslConnectApiKey),
            nameof(Settings.BaseStationList),
        };

        public static string FilePath
        {
            get { return Path.Combine(PathHelper.GetPersistentDataRoot(), FileName); }
        }

        public static void Save()
        {
            Serialize.ToFile(FilePath, Settings.Default);
        }

        /// <summary>
        /// Reads the saved file into Settings.Default; without a file it gets the defaults.
        /// </summary>
        public static void Reload()
        {
            Settings saved = Serialize.FromFile<Settings>(FilePath) ?? new Settings();
            foreach (PropertyInfo property in SettingProperties())
            {
                property.SetValue(Settings.Default, property.GetValue(saved));
            }
        }

        /// <summary>
        /// Every setting but the hidden ones, by name in alphabetical order.
        /// </summary>
        public static SortedDictionary<string, object> GetAllSettings()
        {
            return new SortedDictionary<string, object>(SettingProperties().Where(p => !HiddenSettings.Contains(p.Name))
                .ToDictionary(p => p.Name, p => p.GetValue(Settings.Default)), StringComparer.Ordinal);
        }

        public static T GetPropertyValue<T>(string name)
        {
            return (T)FindProperty(name).GetValue(Settings.Default);
        }

        public static void SetPropertyValue(string name, object value)
        {
            PropertyInfo property = FindProperty(name);
            if (HiddenSettings.Contains(property.Name))
            {
                throw new InvalidOperationException("The setting " + property.Name + " is read-only.");
            }
            property.SetValue(Settings.Default, value);
        }

        private static PropertyInfo FindProperty(string name)
        {
            return SettingProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException("Unknown setting: " + name);
        }

        private static IEnumerable<PropertyInfo> SettingProperties()
        {
            return typeof(Settings).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<JsonIgnoreAttribute>() == null);
        }
    }
}
