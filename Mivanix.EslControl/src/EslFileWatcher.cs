using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Watches the template folder: two seconds after the last change the linked labels' images
    /// are made anew (LinkTableHelper.UpdateLinks). Paused while templates are imported.
    /// </summary>
    public static class EslFileWatcher
    {
        private static FileSystemWatcher _watcher;
        private static Timer _debounce;
        private static int _paused;

        /// <summary>The folder being watched; null while stopped.</summary>
        internal static string Folder => _watcher?.Path;

        internal static void Start()
        {
            Stop();
            string folder = Settings.Default.NormalizedTemplateFolder;
            Directory.CreateDirectory(folder);
            _debounce = new Timer(_ => LinkTableHelper.UpdateLinks(false));
            _watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = false };
            _watcher.Changed += OnChanged;
            _watcher.Created += OnChanged;
            _watcher.Deleted += OnChanged;
            _watcher.Renamed += OnChanged;
            _watcher.EnableRaisingEvents = true;
        }

        internal static void Stop()
        {
            _watcher?.Dispose();
            _watcher = null;
            _debounce?.Dispose();
            _debounce = null;
        }

        private static void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (Volatile.Read(ref _paused) == 0)
            {
                _debounce?.Change(2000, Timeout.Infinite);
            }
        }

        public static void Pause()
        {
            Interlocked.Increment(ref _paused);
        }

        /// <summary>Ends a Pause; the last one brings the images up to date.</summary>
        public static void Resume()
        {
            if (Interlocked.Decrement(ref _paused) <= 0)
            {
                Volatile.Write(ref _paused, 0);
                _debounce?.Change(2000, Timeout.Infinite);
            }
        }
    }
}
