namespace Mivanix.EslControl
{
    /// <summary>
    /// Locates the folder that holds everything the program writes: settings, the local database,
    /// the output folder, templates, keys and backups.
    /// </summary>
    public static class PathHelper
    {
        public const string PersistentDataEnvironmentVariable = "EWS_PERSISTENT_DATA_DIR";

        /// <summary>
        /// The folder named by EWS_PERSISTENT_DATA_DIR, else the working directory (the content root);
        /// created when missing.
        /// </summary>
        public static string GetPersistentDataRoot()
        {
            string root = Environment.GetEnvironmentVariable(PersistentDataEnvironmentVariable);
            if (string.IsNullOrWhiteSpace(root))
            {
                root = Directory.GetCurrentDirectory();
            }
            root = Path.GetFullPath(root);
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>
        /// A path under the data root; its folder is created when missing.
        /// </summary>
        public static string GetPersistentPath(params string[] parts)
        {
            string path = Path.Combine(new[] { GetPersistentDataRoot() }.Concat(parts).ToArray());
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return path;
        }
    }
}
