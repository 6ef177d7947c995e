/*
 * Checks a download server for newer builds, stages a firmware image under a fixed folder,
 * verifies its SHA-256 against the server and runs the shell update script. The static constructor
 * subscribes the daily midnight event to AutomaticVersionCheck. When a check succeeds, finds an
 * update and automatic downloads are enabled, a random delay follows, then the code either stages
 * the image or installs it and reboots. LatestFirmwareCheck carries the last result into the
 * download and install steps. FirmwareImageLock lets one download or install hold the image at a
 * time, and two flags mark the download and update phases.
 */
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EslCoreWebApplication.General
{
    public static class SystemUpdateHelper
    {
        /// <summary>
        /// The image file and version.txt in this folder form the staged image; the version file
        /// names the version the image file is meant to hold.
        /// </summary>
        public static readonly string FirmwareFolder = "/home/root/Firmware";
        public static readonly string FirmwareMenderPath = System.IO.Path.Combine(FirmwareFolder, "firmware.mender");
        public static readonly string FirmwareVersionPath = System.IO.Path.Combine(FirmwareFolder, "version.txt");

        /// <summary>
        /// Single-slot lock. TryStartMenderDownload and InstallStagedMenderImage try it without
        /// waiting and give up if it is held, while AutomaticInstallAndReboot waits up to 30
        /// minutes for it.
        /// </summary>
        private static readonly SemaphoreSlim FirmwareImageLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Matches a whole trimmed token of the literal prefix, one or more digits and an optional
        /// single letter, ignoring case; for example "IBGV12B" gives number 12 and letter B.
        /// </summary>
        private static readonly Regex MenderVersionPattern = new Regex(@"\AIBGV([0-9]+)([A-Z]?)\z",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Trims trailing slashes from the configured root and adds exactly one, so roots ending in
        /// "//" or in no slash both get a single slash before folder names are appended.
        /// </summary>
        public static Uri DownloadRoot { get => new Uri(Settings.Default.SoftwareDownloadRoot.TrimEnd('/') + "/"); }
        public static string SoftwareDownloadRoot
        {
            get
            {
                // Chooses the channel folder by host type; the names carry %20 because they are
                // appended to the URI text as already-escaped path segments.
                if (SystemHelper.HostedOnEBS50) return DownloadRoot + "EBS-50/";
                else if (SystemHelper.IsBleOnly) return DownloadRoot + "ESL%20Web%20Server%20(BLE)/";
                else return DownloadRoot + "ESL%20Web%20Server/";
            }
        }

        /// <summary>
        /// Built-in updates are for direct EBS 50 device <i>or</i> on-prem server
        /// deployments. Cloud deployments update by replacing the container image,
        /// so the built-in update UI must be disabled based on the
        /// EWS_DEPLOYMENT_PROFILE environment variable.
        ///
        /// Reads the environment in one line and resolves it through the shared
        /// <see cref="Mivanix.EslSecurity.DeploymentProfile"/> helper for consistent
        /// parsing with the rest of the app.
        /// </summary>
        public static bool BuiltInUpdateCheckEnabled =>
            IsBuiltInUpdateCheckEnabled(Environment.GetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE"));

        /// <summary>
        /// Decides whether the built-in self-update UI should be offered for the
        /// given deployment profile value. Pure / side-effect-free so it can be
        /// unit tested with any environment input; the property above just reads
        /// the env var.
        /// </summary>
        public static bool IsBuiltInUpdateCheckEnabled(string? deploymentProfile) =>
            !Mivanix.EslSecurity.DeploymentProfile.IsCloudProfile(deploymentProfile);

        private static string? _CurrentSoftwareVersion;
        public static string CurrentSoftwareVersion
        {
            get
            {
                // Computed once and cached. Device hosts show the host version with the assembly
                // version in parentheses; other hosts show the runtime identifier, a colon and the
                // assembly version.
                if (string.IsNullOrWhiteSpace(_CurrentSoftwareVersion))
                {
                    if (SystemHelper.HostedOnEBS50)
                    {
                        _CurrentSoftwareVersion = $"{EslNetworkController.HostInformation.Version} ({System.Reflection.Assembly.GetAssembly(typeof(Program)).GetName().Version})";
                    }
                    else
                    {
                        _CurrentSoftwareVersion = $"{RuntimeInformation.RuntimeIdentifier}:{System.Reflection.Assembly.GetAssembly(typeof(Program)).GetName().Version}";
                    }
                }
                return _CurrentSoftwareVersion;
            }
        }
        /// <summary>
        /// Replaced on each PerformVersionCheck call; when checkSuccessful is false,
        /// availableUpdate holds the failure text rather than a version.
        /// </summary>
        public static (bool checkSuccessful, bool updateAvailable, string availableUpdate) LatestFirmwareCheck = (false, false, string.Empty);
        public static long CurrentHashedFirmwareFileVal { get; set; } = 0;
        public static bool FirmwareIsUpdating { get; set; } = false;
        /// <summary>
        /// Set for the whole of DownloadMenderImage, including failed attempts, and cleared in its
        /// finally block.
        /// </summary>
        public static bool FirmwareDownloadInProgress { get; set; } = false;

        static SystemUpdateHelper()
        {
            // We require a static constructor to be able to attach an EventHandler to the daily check,
            // as static variables are not initialized until the class is used
            EslActionEventWatcher.DailyMidnightEvent += MidnightVersionCheck;
        }

        /// <summary>
        /// Calls <see cref="AutomaticVersionCheck(bool)"/>
        /// </summary>
        public static void MidnightVersionCheck(object? sender, EventArgs e, DateTime triggerDate)
        {
            AutomaticVersionCheck(false);
        }

        /// <summary>
        /// Performs the version check when the daily check is enabled or when forced.
        /// If an update is available and automatic downloads are enabled, the download
        /// (or the automatic installation) is started in the background.
        /// The latest version data are stored in <see cref="LatestFirmwareCheck"/>.
        /// </summary>
        /// <param name="force">Force execution of daily check without waiting for midnight. Defaults to false.</param>
        public static void AutomaticVersionCheck(bool force = false)
        {
            // The check runs when either the daily setting or force is true.
            if (Settings.Default.SoftwareVersionMidnightCheckEnabled | force)
            {
                PerformVersionCheck();

                // AutomaticDownload is not awaited, so this method returns before its random delay
                // and the download finish.
                if (LatestFirmwareCheck.updateAvailable && LatestFirmwareCheck.checkSuccessful && Settings.Default.SoftwareAutomaticDownloadEnabled)
                {
                    AutomaticDownload();
                }
            }
        }

        private async static void AutomaticDownload()
        {
            // Waits a random delay below two hours; GetInt32 excludes its upper bound of 7,200,000
            // ms.
            int randomizedDelay = RandomNumberGenerator.GetInt32(7200000);
            await Task.Delay(randomizedDelay);
            // The install path downloads and verifies the image itself, so only one branch fetches
            // it.
            if (Settings.Default.SoftwareAutomaticInstallEnabled)
            {
                AutomaticInstallAndReboot();
            }
            else
            {
                // availableUpdate is read after the delay, so a check that ran in the meantime
                // decides which version is staged. If the image lock is held, nothing is started.
                TryStartMenderDownload(LatestFirmwareCheck.availableUpdate);
            }
        }

        /// <summary>
        /// Reads the version file from the download server and compares the published version
        /// with the running one.
        /// </summary>
        /// <returns>The result of the check, which is also stored in <see cref="LatestFirmwareCheck"/></returns>
        public static (bool checkSuccessful, bool updateAvailable, string availableUpdate) PerformVersionCheck()
        {
            // Cloud profiles never contact the server. The result is stored as an unsuccessful
            // check, so AutomaticVersionCheck starts no download.
            if (!BuiltInUpdateCheckEnabled)
            {
                return LatestFirmwareCheck = (false, false, "Cloud deployments use the container update channel.");
            }

            HttpClient client = HttpClientHelper.GetHttpClient(HttpClientHelper.ClientName.Default);

            // Check version file on source server. Fetch contents if file exists
            try
            {
                // Blocks until the request completes. Network errors, HTTP error statuses and the
                // parse errors below all reach the catch, which records an unsuccessful check.
                string pageContent = client.GetStringAsync(SoftwareDownloadRoot + "version.txt").GetAwaiter().GetResult();
                bool updateAvailable = false;
                string availableUpdate = string.Empty;

                if (!string.IsNullOrWhiteSpace(pageContent))
                {
                    // Looks for an entry keyed by this runtime identifier and a colon, whose value
                    // ends at the next semicolon; for example "linux-arm:2.4.1;" on a linux-arm
                    // host yields "2.4.1".
                    int indexStart = pageContent.IndexOf(RuntimeInformation.RuntimeIdentifier + ":");
                    if (indexStart > -1)
                    {
                        // Moves past the colon that ends the key. If no semicolon follows, the
                        // entry is ignored and no update is reported.
                        indexStart = pageContent.IndexOf(':', indexStart) + 1;
                        int indexEnd = pageContent.IndexOf(';', indexStart);
                        if (indexEnd > -1)
                        {
                            string firmwareversion = pageContent[indexStart..indexEnd];
                            // Missing parts default to 0, so "2.4" becomes 2.4.0.0. A non-numeric
                            // part makes int.Parse throw, and the check fails.
                            string[] firmwareVersionParts = firmwareversion.Trim().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                            int major = firmwareVersionParts.Length > 0 ? int.Parse(firmwareVersionParts[0]) : 0;
                            int minor = firmwareVersionParts.Length > 1 ? int.Parse(firmwareVersionParts[1]) : 0;
                            int build = firmwareVersionParts.Length > 2 ? int.Parse(firmwareVersionParts[2]) : 0;
                            int revision = firmwareVersionParts.Length > 3 ? int.Parse(firmwareVersionParts[3]) : 0;

                            Version onlineVersion = new Version(major, minor, build, revision);
                            Version currentVersion = System.Reflection.Assembly.GetAssembly(typeof(Program)).GetName().Version;
                            updateAvailable = onlineVersion > currentVersion;

                            availableUpdate = onlineVersion.ToString();
                        }
                    }

                    // On device hosts, availableUpdate is replaced by the token from the
                    // latest-mender entry. updateAvailable still comes from the application
                    // version comparison above.
                    if (SystemHelper.HostedOnEBS50)
                    {
                        int menderIndex = pageContent.IndexOf("latest-mender");
                        if (menderIndex > -1)
                        {
                            menderIndex = pageContent.IndexOf(':', menderIndex) + 1;
                            int menderEndIndex = pageContent.IndexOf(';', menderIndex);
                            if (menderEndIndex > -1)
                            {
                                availableUpdate = pageContent[menderIndex..menderEndIndex];
                            }
                        }
                    }
                }
                else
                {
                    // Empty or whitespace content counts as a failed check.
                    return LatestFirmwareCheck = (false, false, "Update server not serving a usable response");
                }

                // If no entry matches this runtime, the check still succeeds, with no update and
                // an empty availableUpdate.
                return LatestFirmwareCheck = (true, updateAvailable, availableUpdate);
            }
            catch (Exception exception)
            {
                return LatestFirmwareCheck = (false, false, "Version check failed: " + exception.Message);
            }

        }

        /// <summary>
        /// Compares the number numerically and, when equal, the optional letter ordinally ignoring
        /// case. "IBGV12" beats "IBGV11C" and "IBGV12B" beats "IBGV12A", but "IBGV12" does not beat
        /// "IBGV12A", because an empty letter sorts first.
        /// </summary>
        internal static bool IsNewerMenderVersion(string onlineVersion, string stagedVersion)
        {
            Match onlineMatch = MenderVersionPattern.Match(onlineVersion?.Trim() ?? string.Empty);
            Match stagedMatch = MenderVersionPattern.Match(stagedVersion?.Trim() ?? string.Empty);

            // A failed match leaves group 1 empty, and digits beyond int range fail TryParse, so
            // either of these returns false.
            if (!int.TryParse(onlineMatch.Groups[1].Value, out int onlineMajor) ||
                !int.TryParse(stagedMatch.Groups[1].Value, out int stagedMajor))
            {
                // Malformed version strings are never treated as newer.
                return false;
            }

            if (onlineMajor != stagedMajor)
            {
                return onlineMajor > stagedMajor;
            }

            return string.Compare(onlineMatch.Groups[2].Value, stagedMatch.Groups[2].Value,
                StringComparison.OrdinalIgnoreCase) > 0;
        }

        internal static bool TryStartMenderDownload(string menderVersionToDownload)
        {
            // Wait(0) returns at once; false means a download or install holds the lock, and
            // nothing is started.
            if (!FirmwareImageLock.Wait(0))
            {
                return false;
            }

            // The lock is released only after the background task finishes.
            _ = DownloadMenderImageInBackground(menderVersionToDownload);
            // true means only that a download was started; its outcome is logged by
            // DownloadMenderImage and never reported to the caller.
            return true;
        }

        private static async Task DownloadMenderImageInBackground(string menderVersionToDownload)
        {
            try
            {
                await DownloadMenderImage(menderVersionToDownload);
            }
            finally
            {
                FirmwareImageLock.Release();
            }
        }

        /// <summary>
        /// Recreates the staging folder, then tries the download twice. It logs and returns false
        /// if the folder cannot be prepared or both attempts fail.
        /// </summary>
        private static async Task<bool> DownloadMenderImage(string menderVersionToDownload)
        {
            FirmwareDownloadInProgress = true;
            try
            {
                if (!PrepareDownloadFolder(menderVersionToDownload))
                {
                    EslController.LogException($"Could not create download folder for automatic firmware update");
                    return false;
                }

                bool result = await DownloadMenderFile(menderVersionToDownload);
                if (!result)
                {
                    result = await DownloadMenderFile(menderVersionToDownload); // Try again...
                }

                if (!result)
                {
                    EslController.LogException($@"Two attempts to automatically download Mender update failed.");
                    return false;
                }

                return true;
            }
            finally
            {
                FirmwareDownloadInProgress = false;
            }
        }

        private static bool PrepareDownloadFolder(string menderVersionToDownload)
        {
            try
            {
                // Deleting first leaves no file from an earlier version beside the new version
                // file.
                RemoveFirmwareFolder();
                System.IO.Directory.CreateDirectory(FirmwareFolder);
                System.IO.File.Create(FirmwareMenderPath).Close();
                // The version file is written before the download and names the target even if the
                // download fails, which is why PrepareMenderImageForInstall also checks the hash
                // before reusing a staged image.
                System.IO.File.WriteAllText(FirmwareVersionPath, menderVersionToDownload);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Autoupdate, prepping file failed: " + exception.Message);
                try
                {
                    // Cleanup after a failed preparation is best effort; its own errors are
                    // ignored and false is returned either way.
                    RemoveFirmwareFolder();
                }
                catch (Exception)
                {
                }
                return false;
            }

            return true;
        }

        public static void RemoveFirmwareFolder()
        {
            if (System.IO.Directory.Exists(FirmwareFolder))
            {
                System.IO.Directory.Delete(FirmwareFolder, true);
            }
        }

        private static async Task<bool> DownloadMenderFile(string menderVersionToDownload)
        {
            HttpClient client = HttpClientHelper.GetHttpClient(HttpClientHelper.ClientName.Default);
            // For version IBGV12B, the file requested is ebs-50-IBGV12B.mender under the channel
            // root.
            string fileDownloadLocation = $"{SoftwareDownloadRoot}ebs-50-{menderVersionToDownload}" + ".mender";

            try
            {
                using (System.IO.Stream downStream = await client.GetStreamAsync(fileDownloadLocation))
                {
                    // FileMode.Create truncates the image file, so the retry in
                    // DownloadMenderImage overwrites a partial first attempt instead of appending
                    // to it.
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(FirmwareMenderPath, System.IO.FileMode.Create))
                    {
                        await downStream.CopyToAsync(fileStream);
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Autoupdate, downloading file failed: " + exception.Message);
                return false;
            }
        }

        public static async Task<bool> VerifyMenderFileIntegrity(string menderVersionToDownload)
        {
            HttpClient client = HttpClientHelper.GetHttpClient(HttpClientHelper.ClientName.Default);

            // Without a staged image there is nothing to hash, so verification fails before
            // contacting the server.
            if (!System.IO.File.Exists(FirmwareMenderPath))
            {
                return false;
            }

            using SHA256 sha256 = SHA256.Create();
            using System.IO.FileStream sr = System.IO.File.OpenRead(FirmwareMenderPath);
            byte[] localHashBytes = sha256.ComputeHash(sr);
            // Formats the digest as lowercase hex without separators; bytes AB 01 become "ab01".
            string localHash = BitConverter.ToString(localHashBytes).Replace("-", "").ToLowerInvariant();

            string fileDownloadLocation = $"{SoftwareDownloadRoot}ebs-50-{menderVersionToDownload}.sha256";
            try
            {
                string serverHashRaw = await client.GetStringAsync(fileDownloadLocation);
                // Takes the text before the first space, which fits checksum files of the form
                // "hash  filename". The comparison below is ordinal, so the server hash must be
                // lowercase hex to match.
                string serverHash = serverHashRaw.Split(' ', StringSplitOptions.None)[0].Trim();

                return localHash.Equals(serverHash);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Autoupdate, downloading and outputting hash failed: " + exception.Message);
                return false;
            }

        }

        internal static (bool success, string errormessages) InstallStagedMenderImage()
        {
            // Refuses rather than waits, so the install does not start while a download holding
            // the lock is writing the image.
            if (!FirmwareImageLock.Wait(0))
            {
                return (false, "A firmware download or installation is already in progress.");
            }

            try
            {
                if (!System.IO.File.Exists(FirmwareMenderPath))
                {
                    return (false, "No staged firmware image is available for installation.");
                }

                return PerformMenderUpdate(FirmwareMenderPath);
            }
            finally
            {
                FirmwareImageLock.Release();
            }
        }

        public static (bool success, string errormessages) PerformMenderUpdate(string filePath)
        {
            // This flag guards against overlapping runs separately from the image lock, because
            // this public method can be called directly.
            if (FirmwareIsUpdating)
            {
                return (false, "Firmware update already in progress");
            }

            FirmwareIsUpdating = true;

            // Wraps the path in single quotes for the shell and rewrites each embedded quote as
            // '\'' (close, escaped quote, reopen), so a'b is passed as 'a'\''b'.
            string quotedPath = "'" + (filePath ?? string.Empty).Replace("'", "'\\''") + "'";
            SystemHelper.ExecuteBashCommand("update_firmware.sh " + quotedPath);

            try
            {
                // The staging folder is removed whatever the script did, so a later install has to
                // download the image again.
                RemoveFirmwareFolder();
            }
            catch (Exception)
            {
                EslController.LogException("Could not delete Mender file from disk after update ran. Manual removal required.");
            }

            // The script's output file decides the result: lines containing "error" are collected,
            // and none means success.
            if (System.IO.File.Exists("/home/root/system_scripts/mender_out"))
            {
                string[] message = System.IO.File.ReadAllLines("/home/root/system_scripts/mender_out");

                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (var l in message)
                {
                    // The match is case-sensitive, so a line containing only "Error" is not
                    // counted.
                    if (l.Contains("error"))
                    {
                        builder.AppendLine(l);
                    }
                }

                FirmwareIsUpdating = false;
                if (builder.Length == 0)
                {
                    return (true, string.Empty);
                }
                return (false, builder.ToString());
            }

            return (false, "Undefined error: mender_out not found");
        }

        /// <summary>
        /// Reuses the staged image only when the version file matches the target exactly and its
        /// hash verifies; otherwise it downloads and verifies again. Short-circuiting skips verify
        /// after a failed download and skips the download for a valid cached image.
        /// </summary>
        internal static async Task<bool> PrepareMenderImageForInstall(string versionFilePath, string targetVersion,
            Func<string, Task<bool>> download, Func<string, Task<bool>> verify)
        {
            bool cached = System.IO.File.Exists(versionFilePath) &&
                          string.Equals(System.IO.File.ReadAllText(versionFilePath).Trim(), targetVersion, StringComparison.Ordinal) &&
                          await verify(targetVersion);

            return cached || (await download(targetVersion) && await verify(targetVersion));
        }

        public async static Task AutomaticInstallAndReboot()
        {
            // Waits up to 30 minutes for a running download or install; if the lock is not freed,
            // the automatic install is skipped without logging.
            bool heldLock = await FirmwareImageLock.WaitAsync(TimeSpan.FromMinutes(30));
            if (!heldLock)
            {
                return;
            }

            try
            {
                (bool checkSuccessful, bool updateAvailable, string targetVersion) = LatestFirmwareCheck;
                // The stored result of a cloud profile is unsuccessful, so such hosts take this
                // restart path.
                if (!(checkSuccessful && updateAvailable))
                {
                    // If the catalogue is unreachable or reports no newer build,
                    // only restart the application.
                    SystemHelper.ExecuteBashCommand("restart_application.sh");
                    return;
                }

                // Returns without restarting or rebooting while another update is running.
                if (FirmwareIsUpdating)
                {
                    return;
                }

                // A crash/reboot between the two daily steps is not evidence that a
                // staged image is still valid. Prepare and verify before install.
                bool imageReady = await PrepareMenderImageForInstall(
                    FirmwareVersionPath, targetVersion, DownloadMenderImage, VerifyMenderFileIntegrity);
                // The image is prepared through DownloadMenderImage directly rather than
                // TryStartMenderDownload, since this method already holds the lock the latter
                // would fail to take. If preparation fails, it returns without rebooting.
                if (!imageReady)
                {
                    EslController.LogException($@"Could not prepare Mender image {targetVersion} for installation.");
                    return;
                }

                (bool success, string errorMessages) = PerformMenderUpdate(FirmwareMenderPath);
                if (success)
                {
                    EslController.LogUserAction("System", "Firmware update automatically and successfully performed. Rebooting now...");
                }
                else
                {
                    EslController.LogUserAction("System", $"Automatic firmware update failed: {errorMessages} Rebooting now...");
                }

                // Reboots whether the update script succeeded or failed.
                SystemHelper.ExecuteBashCommand("reboot.sh");
            }
            finally
            {
                FirmwareImageLock.Release();
            }
        }
    }
}
