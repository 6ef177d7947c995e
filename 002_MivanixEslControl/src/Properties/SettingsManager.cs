using System.Reflection;
using System.Text.Json;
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
        private static readonly object FileLock = new();

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
        };

        /// <summary>
        /// Settings that the API may read but not change.
        /// </summary>
        public static ICollection<string> HiddenSettings { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static string FilePath
        {
            get { return Path.Combine(PathHelper.GetPersistentDataRoot(), FileName); }
        }

        public static void Save()
        {
            lock (FileLock)
            {
                string json = JsonSerializer.Serialize(Settings.Default, JsonOptions);
                string temp = FilePath + ".tmp";
                File.WriteAllText(temp, json);
                File.Move(temp, FilePath, true);
            }
        }

        /// <summary>
        /// Reads the saved file into Settings.Default; a missing file keeps the defaults.
        /// </summary>
        public static void Reload()
        {
            lock (FileLock)
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }
                Settings saved = JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath), JsonOptions);
                if (saved == null)
                {
                    return;
                }
                foreach (PropertyInfo property in SettingProperties())
                {
                    property.SetValue(Settings.Default, property.GetValue(saved));
                }
            }
        }

        public static Dictionary<string, object> GetAllSettings()
        {
            return SettingProperties().ToDictionary(p => p.Name, p => p.GetValue(Settings.Default));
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
