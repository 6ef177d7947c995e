/*
 * Fetches templates from an SFTP folder on a timer. InitAutoFetchTimer turns a count and a unit
 * into a period and replaces the one shared timer, whose callback runs FetchTemplates on a pool
 * thread. Each fetch downloads every regular file into a new temporary folder, passes that folder
 * to ImportExportHelper.ImportTemplates, logs any message and deletes the folder.
 */
using Mivanix.EslControl.Properties;
using Renci.SshNet;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The templates: the units of the SFTP intervals (template auto-fetch, periodic backup) and the
    /// periodic fetch of templates from the SFTP folder of DatabaseSettings.Default.TemplateConnection.
    /// </summary>
    public static class TemplateHelper
    {
        public enum IntervalUnits
        {
            Minutes,
            Hours,
            Days,
        }

        private static Timer _timer;
        private static readonly object TimerLock = new();

        /// <summary>(Re)starts the fetch: now, then every value units.</summary>
        public static void InitAutoFetchTimer(int value, IntervalUnits unit)
        {
            // Any unit but Minutes or Hours counts as days; for example, 2 with Hours gives a
            // two-hour period.
            TimeSpan period = unit switch
            {
                IntervalUnits.Minutes => TimeSpan.FromMinutes(value),
                IntervalUnits.Hours => TimeSpan.FromHours(value),
                _ => TimeSpan.FromDays(value),
            };
            lock (TimerLock)
            {
                _timer?.Dispose();
                // A due time of zero runs the first fetch at once. The timer does not wait for its
                // callback, so a fetch slower than the period can overlap the next one.
                _timer = new Timer(_ => FetchTemplates(), null, TimeSpan.Zero, period);
            }
        }

        public static void DisposeAutoFetchTimer()
        {
            lock (TimerLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>Downloads the files of the SFTP folder and imports them as templates; logs what fails.</summary>
        public static void FetchTemplates()
        {
            // A random subfolder keeps overlapping fetches from writing into the same files.
            string folder = Path.Combine(Settings.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(folder);
                using (SftpClient client = SftpHelper.GetSftpClient(DatabaseSettings.Default.TemplateConnection, true))
                {
                    client.Connect();
                    foreach (var file in client.ListDirectory(Settings.Default.TemplatesSFTPFolder ?? "").Where(f => f.IsRegularFile))
                    {
                        using FileStream stream = File.Create(Path.Combine(folder, file.Name));
                        client.DownloadFile(file.FullName, stream);
                    }
                }
                // The import runs only when the connect and every download succeeded; any failure
                // before it jumps to the catch.
                ImportExportHelper.ImportTemplates(folder, out string message);
                if (!string.IsNullOrEmpty(message))
                {
                    EslController.LogException("Template SFTP fetch: " + message);
                }
            }
            catch (Exception ex)
            {
                EslController.LogException("Template SFTP fetch failed: " + ex.Message);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
