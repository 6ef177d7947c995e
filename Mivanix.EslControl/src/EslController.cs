/*
 * Starts and stops the whole controller, and writes the exception, message and user-action logs.
 * Start runs its steps in a fixed order under StartLock, setting BootPhase before each group of
 * steps, so a failure leaves BootPhase naming the step that failed and Running false. Stop stops
 * most of those parts only after a completed Start. Every log call goes through WriteLog, which
 * writes to the log table when allowed, to the console when Verbose is on, and always tries the
 * log file.
 */
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The application core: starts and stops the controller, tells the boot phase and writes the
    /// exception, message and user-action logs.
    /// </summary>
    public static class EslController
    {
        /// <summary>
        /// Serialises appends to the log file across threads.
        /// </summary>
        private static readonly object LogLock = new();
        private static readonly object StartLock = new();
        /// <summary>
        /// Volatile, so threads polling BootPhase during startup see each new phase.
        /// </summary>
        private static volatile string _bootPhase = "Not started";

        public static string BootPhase
        {
            get { return _bootPhase; }
            private set { _bootPhase = value; }
        }

        public static bool Verbose { get; private set; }

        public static string Version { get; private set; } = string.Empty;

        public static bool Running { get; private set; }

        public static bool Headless_Operation { get; set; }

        /// <summary>
        /// Starts the controller; throws when a part fails, leaving BootPhase at the part that failed.
        /// </summary>
        public static void Start(bool verbose, string version)
        {
            // Start and Stop share this lock, so they never overlap.
            lock (StartLock)
            {
                Verbose = verbose;
                Version = version ?? string.Empty;
                // Settings are loaded first because the output folder and the later steps read
                // Settings.Default.
                BootPhase = "Loading settings";
                SettingsManager.Reload();
                SystemSettings.Load();
                DatabaseSettings.Load();
                Directory.CreateDirectory(Settings.Default.NormalizedOutputFolder);
                BootPhase = "Opening the system database";
                // The system database is opened before LogTableHelper.CleanUpOnStart runs and
                // before anything can write to the log table.
                DatabaseHelper.OpenSystemDatabase();
                LogTableHelper.CleanUpOnStart();
                BootPhase = "Reading the product data";
                EslDatabaseWatcher.Start();
                BootPhase = "Starting base stations";
                // The two table helpers attach their handlers before EbsController.Start, so the
                // handlers are in place before the base stations are started.
                LabelStatusHelper.Start();
                BaseStationTableHelper.Start();
                EbsController.Start();
                EslImageUpdater.Start();
                EslFileWatcher.Start();
                ImportExportHelper.StartScheduledBackups();
                // The template auto-fetch timer starts only when it is enabled, the interval is
                // positive and the unit parses into IntervalUnits; otherwise no timer is created
                // and nothing is logged.
                if (Settings.Default.TemplatesSFTPAutoFetchEnabled && Settings.Default.TemplatesSFTPIntervalValue > 0
                    && Enum.TryParse(Settings.Default.TemplatesSFTPIntervalUnit, out TemplateHelper.IntervalUnits unit))
                {
                    TemplateHelper.InitAutoFetchTimer(Settings.Default.TemplatesSFTPIntervalValue, unit);
                }
                // Reached only after every step has succeeded; if any step throws, Running stays
                // false and a later Stop returns at once.
                Running = true;
                BootPhase = "Ready";
                LogMessage("EWS started, version " + Version);
            }
        }

        public static void Stop()
        {
            lock (StartLock)
            {
                if (!Running)
                {
                    return;
                }
                BootPhase = "Stopping";
                EslImageUpdater.Stop();
                EbsController.Stop();
                LabelStatusHelper.Stop();
                BaseStationTableHelper.Stop();
                EslDatabaseWatcher.Stop();
                EslFileWatcher.Stop();
                // Settings are saved on every completed Stop.
                SettingsManager.Save();
                Running = false;
                BootPhase = "Stopped";
                LogMessage("EWS stopped");
            }
        }

        public static void LogException(string message)
        {
            WriteLog("EXCEPTION", message);
        }

        public static void LogException(EslBaseStation bs, string message)
        {
            // The prefix reads "[variant address] ", using the MAC in ToHex48String form, or the
            // IP address when the MAC is null; when bs is null, no prefix is added.
            WriteLog("EXCEPTION", (bs != null ? "[" + bs.VariantAsText + " " + (bs.MAC?.ToHex48String() ?? bs.IpAddress?.ToString()) + "] " : "") + message);
        }

        public static void LogFatalException(string message)
        {
            WriteLog("FATAL", message);
        }

        public static void LogMessage(string message)
        {
            WriteLog("MESSAGE", message);
        }

        public static void LogUserAction(string user, string action)
        {
            // The table receives the user and the bare action, and the file receives "user:
            // action". A null user is written as an empty string, which is still non-null, so user
            // actions always pass the table check in WriteLog.
            WriteLog("USER ACTION", (user ?? string.Empty) + ": " + action, user ?? string.Empty, action);
        }

        public static void LogUserAction(string user, EslBaseStation bs, string action)
        {
            LogUserAction(user, (bs != null ? "[" + bs.VariantAsText + " " + (bs.MAC?.ToHex48String() ?? bs.IpAddress?.ToString()) + "] " : "") + action);
        }

        /// <summary>
        /// The log file under the data root that the logs go to.
        /// </summary>
        public static string LogFilePath
        {
            get { return PathHelper.GetPersistentPath("Logs", "ews.log"); }
        }

        private static void WriteLog(string kind, string message, string user = null, string action = null)
        {
            DateTime now = DateTime.Now;
            // The log table takes messages and exceptions only while their logging is switched on.
            if (user != null || (kind == "MESSAGE" ? Config.LogMessages : Config.LogExceptions))
            {
                // When the table gets the entry, the user and action are null for messages and
                // exceptions, so the message text becomes the action.
                LogTableHelper.WriteLog(now, kind, user, action ?? message);
            }
            // Each line is a local timestamp with milliseconds, the kind in brackets, then the
            // message; this line goes to the console and the file whatever the Config switches
            // say.
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + kind + "] " + message;
            if (Verbose)
            {
                Console.WriteLine(line);
            }
            // If the file cannot be written because of an I/O or permission error, the line goes
            // to Trace instead, so logging does not throw for those errors.
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                System.Diagnostics.Trace.WriteLine(line);
            }
            catch (UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.WriteLine(line);
            }
        }
    }
}
