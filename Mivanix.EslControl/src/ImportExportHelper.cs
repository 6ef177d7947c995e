/*
 * Builds and restores backup zips of the program's persistent data, and schedules them.
 * ExportBackup first saves the settings held in memory. It then packs the settings files, the key
 * file, an online SQLite copy of the system database and the template and output folders into a
 * memory stream, which the SFTP and USB paths reuse. ImportBackup checks a zip for both settings
 * files and unpacks it into a temporary folder. It then copies the files over the data root,
 * reloads the settings, restores the database into the live connection and reopens it. A lock
 * guards the single periodic timer, and a flag keeps the midnight handler from being attached
 * twice.
 */
using System.IO.Compression;
using Microsoft.Data.Sqlite;
using Mivanix.EslControl.Properties;
using Renci.SshNet;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Backups: a zip of the settings files (with secrets/settings.key, which encrypts their secrets),
    /// a copy of the system database and the template and output folders (SSH key files stay out);
    /// restoring one unpacks it over the data root and reloads everything. Also the periodic backup to SFTP.
    /// </summary>
    public static partial class ImportExportHelper
    {
        /// <summary>
        /// These are zip entry names relative to the data root; KeyEntry is also the key file's
        /// path under that root and is split on '/' when restored.
        /// </summary>
        private const string DatabaseEntry = "esl.db";
        private const string KeyEntry = "secrets/settings.key";
        /// <summary>
        /// Guards _periodicBackupTimer so that restarting and disposing the timer never race on
        /// replacing it.
        /// </summary>
        private static readonly object TimerLock = new();
        private static Timer _periodicBackupTimer;
        /// <summary>
        /// This is set once the midnight handler is attached, so repeated StartScheduledBackups
        /// calls add no second USB backup per night.
        /// </summary>
        private static bool _usbBackupAttached;

        /// <summary>The model of the backup page.</summary>
        public class BackUpSettings
        {
            public bool DailyBackupToUsb { get; set; }

            public Connection SftpConnection { get; set; }

            public bool HasBackupRestorePermissions { get; set; }
        }

        /// <summary>
        /// Writes the databasesettings.json file from DatabaseSettings.Default.
        /// </summary>
        public static void SaveDatabaseSettingsToFile()
        {
            DatabaseSettings.Default.Save();
        }

        /// <summary>
        /// The backup zip of this system, positioned at its start.
        /// </summary>
        public static MemoryStream ExportBackup()
        {
            // Saving first makes the files on disk match the settings in memory before they are
            // copied into the zip.
            SettingsManager.Save();
            SystemSettings.Default.Save();
            SaveDatabaseSettingsToFile();
            MemoryStream zipStream = new MemoryStream();
            // leaveOpen is true: disposing the archive writes its central directory but keeps
            // zipStream usable for the caller, who owns and must dispose it.
            using (ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
            {
                string root = PathHelper.GetPersistentDataRoot();
                foreach (string file in new[] { SettingsManager.FileName, SystemSettings.FileName, DatabaseSettings.FileName, KeyEntry })
                {
                    // Missing files are skipped, so a zip may lack any of these entries;
                    // ImportBackup refuses it only when the settings or database-settings file is
                    // absent.
                    if (File.Exists(Path.Combine(root, file)))
                    {
                        zip.CreateEntryFromFile(Path.Combine(root, file), file);
                    }
                }
                if (DatabaseHelper.SystemDatabaseOpen)
                {
                    // A random temp file name keeps concurrent exports from sharing one copy.
                    string copy = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName());
                    try
                    {
                        using (var source = (SqliteConnection)DatabaseHelper.OpenLoggingConnection())
                        using (var target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = copy, Pooling = false }.ToString()))
                        {
                            target.Open();
                            // BackupDatabase copies the open database page by page into the empty
                            // target file while the source stays usable.
                            source.BackupDatabase(target);
                        }
                        zip.CreateEntryFromFile(copy, DatabaseEntry);
                    }
                    finally
                    {
                        // This runs even when the copy or the zip entry fails, so the temp copy is
                        // removed on failure too.
                        File.Delete(copy);
                    }
                }
                AddFolder(zip, Settings.Default.NormalizedTemplateFolder, "Templates/");
                AddFolder(zip, Settings.Default.NormalizedOutputFolder, "Output/");
            }
            // The stream is rewound so the caller can read or upload the zip from its first byte.
            zipStream.Position = 0;
            return zipStream;
        }

        /// <summary>
        /// Adds every file below folder under prefix plus its relative path. Separators are turned
        /// into '/' so entry names are the same on every platform and the SSH test also works on
        /// Windows. A relative path starting with SSH/ in any letter case is left out, for example
        /// SSH/id_rsa or ssh/known_hosts. A missing folder adds nothing.
        /// </summary>
        private static void AddFolder(ZipArchive zip, string folder, string prefix)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string name = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                if (!name.StartsWith("SSH/", StringComparison.OrdinalIgnoreCase))
                {
                    zip.CreateEntryFromFile(file, prefix + name);
                }
            }
        }

        /// <summary>
        /// Restores the backup zip at zipPath: settings (system-specific ones, the system settings
        /// file and the base-station list, only when importSystemSpecificSettings), the system database,
        /// templates and output files; then reloads them. restartingApplication tells that imported
        /// system-specific settings take effect at the next start. False (and nothing changed) when
        /// the zip is no backup of this program.
        /// </summary>
        public static bool ImportBackup(string zipPath, bool deleteZipAfterImport, bool importSystemSpecificSettings, out bool restartingApplication)
        {
            // This is set first so that refused and failed imports report false.
            restartingApplication = false;
            string root = PathHelper.GetPersistentDataRoot();
            // Each import unpacks into its own random folder under the temp path, which the
            // finally block removes.
            string work = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName());
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(zipPath))
                {
                    // Both settings files must be present. The check runs before extracting, so a
                    // refused zip writes nothing, though the finally block still deletes it when
                    // deleteZipAfterImport is set.
                    if (zip.GetEntry(SettingsManager.FileName) == null || zip.GetEntry(DatabaseSettings.FileName) == null)
                    {
                        EslController.LogException("Backup import refused: the zip holds no settings of this program.");
                        return false;
                    }
                    zip.ExtractToDirectory(work);
                }
                // These are captured before the restored files are loaded: the base-station list
                // decides restartingApplication, and both values are put back when system-specific
                // settings are not imported.
                string baseStations = Settings.Default.BaseStationList, m4Config = Settings.Default.Ebs50M4ConfigFile;
                SystemSettings systemSettings = SystemSettings.Default;
                foreach (string file in new[] { SettingsManager.FileName, DatabaseSettings.FileName, KeyEntry }
                    .Concat(importSystemSpecificSettings ? new[] { SystemSettings.FileName } : Array.Empty<string>()))
                {
                    if (File.Exists(Path.Combine(work, file)))
                    {
                        // A name such as secrets/settings.key is passed as separate path segments,
                        // and existing files are overwritten.
                        File.Copy(Path.Combine(work, file), PathHelper.GetPersistentPath(file.Split('/')), true);
                    }
                }
                // The reloads run only after every file, the key included, is in place, so
                // encrypted values are read with the restored key.
                SettingsManager.Reload();
                DatabaseSettings.Load();
                if (importSystemSpecificSettings)
                {
                    SystemSettings.Load();
                    // For example, a restored base-station list that differs from the one captured
                    // above yields true; an equal list, or skipping the system import, yields
                    // false.
                    restartingApplication = Settings.Default.BaseStationList != baseStations;
                }
                else
                {
                    // kept as they were, saved again under the restored key
                    Settings.Default.BaseStationList = baseStations;
                    Settings.Default.Ebs50M4ConfigFile = m4Config;
                    SettingsManager.Save();
                    systemSettings.Save();
                }
                // These folders are read after the reloads, so files land where the restored
                // settings point. Existing files there are overwritten and files the backup lacks
                // are kept.
                CopyFolder(Path.Combine(work, "Templates"), Settings.Default.NormalizedTemplateFolder);
                CopyFolder(Path.Combine(work, "Output"), Settings.Default.NormalizedOutputFolder);
                // A zip made while the system database was closed has no database entry, and the
                // live database is then left unchanged.
                if (File.Exists(Path.Combine(work, DatabaseEntry)))
                {
                    // Pooling is off so the extracted file is not held open when the work folder
                    // is deleted.
                    using (var source = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(work, DatabaseEntry), Pooling = false }.ToString()))
                    using (var target = (SqliteConnection)DatabaseHelper.OpenLoggingConnection())
                    {
                        source.Open();
                        // Copies the backup over the content of the database behind the logging
                        // connection; OpenSystemDatabase is then called on the restored data.
                        source.BackupDatabase(target);
                    }
                }
                DatabaseHelper.OpenSystemDatabase();
                EslController.LogMessage("Backup imported from " + Path.GetFileName(zipPath));
                return true;
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is SqliteException || ex is IOException)
            {
                EslController.LogException("Backup import failed: " + ex.Message);
                return false;
            }
            finally
            {
                // This cleanup runs on success, refusal and failure alike.
                if (Directory.Exists(work))
                {
                    Directory.Delete(work, true);
                }
                if (deleteZipAfterImport && File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
            }
        }

        /// <summary>
        /// Copies every file below from to the same relative path under to, overwriting existing
        /// ones; files that only exist under to are kept, and a missing from copies nothing.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            if (!Directory.Exists(from))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, PathHelper.GetPersistentPath(to, Path.GetRelativePath(from, file)), true);
            }
        }

        /// <summary>
        /// Uploads a new backup to the backup folder of the SFTP backup connection; returns its file name.
        /// </summary>
        public static string BackupToSftp()
        {
            // The name uses local time to the second in a fixed-width form, so ordinal sorting in
            // GetBackupsFromSftp is chronological.
            string fileName = "backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip";
            using MemoryStream backup = ExportBackup();
            using SftpClient client = ConnectBackupServer();
            // The export is made before the connection is opened; both are disposed when the
            // method returns, the client first.
            client.UploadFile(backup, SftpHelper.CombineRemotePath(Settings.Default.BackupSFTPFolder, fileName));
            return fileName;
        }

        /// <summary>
        /// The names of the backup zips in the backup folder of the SFTP server, sorted.
        /// </summary>
        public static List<string> GetBackupsFromSftp()
        {
            using SftpClient client = ConnectBackupServer();
            // An empty folder setting lists the SFTP session's current directory.
            string folder = string.IsNullOrEmpty(Settings.Default.BackupSFTPFolder) ? "." : Settings.Default.BackupSFTPFolder;
            // Only regular files ending in .zip, in any letter case, are listed; ordinal sorting
            // puts names made by BackupToSftp oldest first.
            return client.ListDirectory(folder).Where(f => f.IsRegularFile && f.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                .Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Downloads the backup at remotePath from the SFTP backup server and imports it without its
        /// system-specific settings.
        /// </summary>
        public static bool FetchBackupFromSftp(string remotePath, bool deleteZipAfterImport, out bool restartingApplication)
        {
            // The download goes to a random .zip under the temp path, which is deleted afterwards
            // only when deleteZipAfterImport is set.
            string localPath = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName() + ".zip");
            using (SftpClient client = ConnectBackupServer())
            using (FileStream file = File.Create(localPath))
            {
                // The file stream is closed when this block ends, before ImportBackup opens the
                // file for reading.
                client.DownloadFile(remotePath, file);
            }
            // Passing false keeps this system's BaseStationList, Ebs50M4ConfigFile and system
            // settings file.
            return ImportBackup(localPath, deleteZipAfterImport, false, out restartingApplication);
        }

        /// <summary>
        /// Returns a connected client that the caller must dispose. It throws
        /// InvalidOperationException when no host is configured, and on a failed connect it
        /// disposes the client and rethrows.
        /// </summary>
        private static SftpClient ConnectBackupServer()
        {
            if (DatabaseSettings.Default.BackupConnection?.Ssh == null || string.IsNullOrEmpty(DatabaseSettings.Default.BackupConnection.Ssh.Host))
            {
                throw new InvalidOperationException("No SFTP backup server is configured.");
            }
            SftpClient client = SftpHelper.GetSftpClient(DatabaseSettings.Default.BackupConnection, true);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return client;
        }

        /// <summary>
        /// At start: the periodic backup to SFTP when enabled, and the daily backup to a USB stick at
        /// midnight (EBS-50, while DailyBackupToUsb).
        /// </summary>
        public static void StartScheduledBackups()
        {
            // An interval of zero or less, or a unit text that is not an IntervalUnits name,
            // starts no timer.
            if (Settings.Default.BackupSFTPEnabled && Settings.Default.BackupSFTPIntervalValue > 0
                && Enum.TryParse(Settings.Default.BackupSFTPIntervalUnit, out TemplateHelper.IntervalUnits unit))
            {
                InitPeriodicBackupTimer(Settings.Default.BackupSFTPIntervalValue, unit);
            }
            // The flag makes repeated calls attach the midnight handler only once.
            if (SystemHelper.HostedOnEBS50 && !_usbBackupAttached)
            {
                _usbBackupAttached = true;
                EslActionEventWatcher.DailyMidnightEvent += (sender, e, day) => DailyBackupToUsb();
            }
        }

        private static void DailyBackupToUsb()
        {
            // Returns quietly when the option is off or no USB device is found.
            if (!Settings.Default.DailyBackupToUsb || SystemHelper.GetUsbDeviceName() == null)
            {
                return;
            }
            // Errors are logged rather than thrown because this runs from the midnight event
            // handler.
            try
            {
                // Each run writes its own timestamped file under /mnt.
                string path = Path.Combine("/mnt", "backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
                using (MemoryStream backup = ExportBackup())
                using (FileStream file = File.Create(path))
                {
                    backup.CopyTo(file);
                }
                EslController.LogMessage("Daily backup stored on USB: " + path);
            }
            catch (Exception ex)
            {
                EslController.LogException("Daily backup to USB failed: " + ex.Message);
            }
        }

        /// <summary>
        /// (Re)starts the periodic backup to SFTP: every intervalValue units, from now.
        /// </summary>
        public static void InitPeriodicBackupTimer(int intervalValue, TemplateHelper.IntervalUnits intervalUnit)
        {
            // Any unit other than minutes or hours counts as days. For example, 6 with Hours gives
            // a six-hour due time and period, so the first backup runs six hours from now.
            TimeSpan interval = intervalUnit switch
            {
                TemplateHelper.IntervalUnits.Minutes => TimeSpan.FromMinutes(intervalValue),
                TemplateHelper.IntervalUnits.Hours => TimeSpan.FromHours(intervalValue),
                _ => TimeSpan.FromDays(intervalValue),
            };
            // The old timer is disposed inside the lock, so at most one timer stays scheduled.
            lock (TimerLock)
            {
                _periodicBackupTimer?.Dispose();
                _periodicBackupTimer = new Timer(_ => PeriodicBackup(), null, interval, interval);
            }
        }

        /// <summary>
        /// Stops the periodic backup; with no timer it does nothing.
        /// </summary>
        public static void DisposePeriodicBackupTimer()
        {
            lock (TimerLock)
            {
                _periodicBackupTimer?.Dispose();
                _periodicBackupTimer = null;
            }
        }

        private static void PeriodicBackup()
        {
            // The flag is checked on every tick, so turning the setting off stops uploads even
            // though the timer keeps running.
            if (!Settings.Default.BackupSFTPEnabled)
            {
                return;
            }
            // Failures are logged rather than thrown, because an unhandled exception in a
            // thread-pool timer callback ends the process.
            try
            {
                EslController.LogMessage("Periodic backup stored on the SFTP server: " + BackupToSftp());
            }
            catch (Exception ex)
            {
                EslController.LogException("Periodic backup to SFTP failed: " + ex.Message);
            }
        }
    }
}
