using System.Text.Json;

namespace Mivanix.EslControl
{
    /// <summary>
    /// JSON for the settings classes (System.Text.Json, indented); also their files under the data root.
    /// </summary>
    public static class Serialize
    {
        private static readonly object FileLock = new();
        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

        public static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);
        }

        internal static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }

        /// <summary>
        /// Writes value as JSON to path through a temporary file, so a crash never leaves half a file.
        /// </summary>
        internal static void ToFile(string path, object value)
        {
            string json = ToJson(value);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path + ".tmp", json);
                File.Move(path + ".tmp", path, true);
            }
        }

        /// <summary>
        /// Reads the file at path; null when there is none.
        /// </summary>
        internal static T FromFile<T>(string path) where T : class
        {
            lock (FileLock)
            {
                return File.Exists(path) ? FromJson<T>(File.ReadAllText(path)) : null;
            }
        }
    }
}
