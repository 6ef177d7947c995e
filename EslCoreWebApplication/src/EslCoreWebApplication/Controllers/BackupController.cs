/*
 * Serves the backup and restore pages: it exports the system configuration as a zip download, to
 * the USB mount or to SFTP, and imports a zip from an upload, the USB mount or the SFTP folder.
 * Each import copies the zip to a random temp file, passes it to ImportExportHelper.ImportBackup,
 * deletes the copy, then runs cloud and calendar sync when they are configured. The SFTP wizard is
 * a sequence of calls: ConnectSFTP stages the submitted connection in the static DbSettings.Test,
 * then SftpRequestFolder and CompleteSFTPSetup read it from there. CompleteSFTPSetup copies it
 * into DbSettings.Default, saves the settings and restarts the periodic backup timer.
 * SystemHelper.ImportIsBusy is a shared flag that is set only around USB imports and checked
 * before USB and SFTP imports.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Mivanix.EslControl;
using static Mivanix.EslControl.ImportExportHelper;
using Renci.SshNet;
using System.Data;
using System.IO.Compression;
using System.Text;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.General;
using AppSettings = Mivanix.EslControl.Properties.Settings;
using DbSettings = Mivanix.EslControl.DatabaseSettings;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Backup Controller
    /// </summary>
    public class BackupController : Controller
    {
        #region MENU

        /// <summary>
        /// View the backup/export page
        /// </summary>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        public IActionResult Index()
        {
            // The view binds to the SFTP connection and its Ssh object, so an empty pair is
            // created on first visit. It lives only in memory until a later save.
            if (DbSettings.Default.BackupConnection == null)
            {
                DbSettings.Default.BackupConnection = new Connection();
                DbSettings.Default.BackupConnection.Ssh = new Ssh();
            }

            // HasBackupRestorePermissions starts false and only becomes true once the session
            // user's role has been checked below.
            BackUpSettings backUpSettings = new BackUpSettings()
            {
                DailyBackupToUsb = AppSettings.Default.DailyBackupToUsb,
                SftpConnection = DbSettings.Default.BackupConnection,
                HasBackupRestorePermissions = false,        // Default to false, and verify later
            };

            // Check if the user can do a backup / restore
            HttpContext.Session.TryGetValue("user", out byte[]? userBytes);
            // A missing or empty "user" session entry leaves the flag false, and the page still
            // renders.
            if (userBytes != null && userBytes.Length != 0)
            {
                // The session stores the user name as raw bytes, which are decoded here with
                // Encoding.Default (UTF-8 on .NET Core).
                string user = Encoding.Default.GetString(userBytes);
                DataRow? userRole = PermissionHelper.GetUserRole(user);
                backUpSettings.HasBackupRestorePermissions = PermissionHelper.HasPermissions(userRole, Permission.RestoreImportCloudBackup);
            }
            return View(backUpSettings);
        }

        /// <summary>
        /// Check if the user has permissions to export a backup
        /// </summary>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult UserHasExportBackupRights()
        {
            // If we've landed on this controller via the Index function, 
            // we've had the rights check already and passed
            // so we can answer with a hardcoded 'Yes'.
            return Json("Yes");
        }

        /// <summary>
        /// Export the hard drive to a file
        /// </summary>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult ExportBackup()
        {
            try
            {
                // The helper builds the whole backup zip in memory. FileStreamResult disposes the
                // stream once the response has been written.
                MemoryStream exportZip = ImportExportHelper.ExportBackup();
                return File(exportZip, "application/octet-stream");
            }
            catch (Exception ex)
            {
                // A failed export is both logged and returned as a 400 whose body carries the
                // exception message.
                EslController.LogException("Export Backup Failed: " + ex.Message);
                return BadRequest("Export failed: " + ex.Message);
            }
        }


        /// <summary>
        /// Uploads are capped at 104857600 bytes (100 × 1024 × 1024), which matches the 100MB limit
        /// named in the null-file message. A larger body reaches the action as a null file.
        /// </summary>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [RequestSizeLimit(104857600L)]
        public async Task<IActionResult> ImportBackupFromZip(IFormFile file, bool importSystemSpecificSettings)
        {
            try
            {
                // A null file yields a 400 before any zip check or temp file is created.
                if (file == null)
                    return BadRequest("No file uploaded. Note: there is a 100MB file limit");

                // Check that the upload is a valid zip file
                using (new ZipArchive(file.OpenReadStream(), ZipArchiveMode.Read))
                {
                }

                // A random file name under the app temp path keeps concurrent uploads from sharing
                // one file. The ".zip" suffix is added to the random name.
                string tempPath = Path.Combine(AppSettings.GetTempPath(), Path.GetRandomFileName() + ".zip");
                bool importSucceeded = false;

                bool restartingApplication = false;

                bool eslSshKeyFileUsed = false;

                // The upload has to be on disk because ImportBackup takes a file path rather than
                // a stream.
                using (var stream = System.IO.File.Create(tempPath))
                {
                    await file.CopyToAsync(stream);
                }

                // Update database with newly imported config
                importSucceeded = ImportExportHelper.ImportBackup(tempPath, false, importSystemSpecificSettings, out restartingApplication);

                // Always delete the file after uploading, whether or not the update succeeded.
                if (System.IO.File.Exists(tempPath))
                { 
                    // The temp copy is removed only when execution gets this far. An exception
                    // thrown from ImportBackup goes straight to the catch below.
                    System.IO.File.Delete(tempPath);
                }

                // Trigger cloud and calendar comms, if setup.
                // Let these functions throw exceptions, so a GUI prompt will be presented if necessary.
                if (!string.IsNullOrEmpty((AppSettings.Default.CloudSystemApiKey)))
                {
                    // If either sync throws, the catch returns a 400 carrying that message. By
                    // then the import has already run and the temp file is gone.
                    CloudCommController.RunCloudComm();
                }
                if (AppSettings.Default.CalendarSyncActive)
                {
                    CalendarCommController.RunCalendarComm();
                }

                // When the import reports a restart, the session is kept; otherwise it is cleared,
                // so the next request has no stored user.
                if (!restartingApplication)
                {
                    HttpContext.Session.Clear();
                }

                // Checks the data, backup and template connections after the import. Any of them
                // with UseKeyFile set makes this true, and a null connection or Ssh object counts
                // as false.
                eslSshKeyFileUsed = (DbSettings.Default.DataConnection?.Ssh?.UseKeyFile ?? false) || (DbSettings.Default.BackupConnection?.Ssh?.UseKeyFile ?? false) || (DbSettings.Default.TemplateConnection?.Ssh?.UseKeyFile ?? false);
                // The client receives success, restartingApplication and eslSshKeyFileUsed as
                // camel-case JSON properties of the same names.
                return Json(new
                {
                    success = importSucceeded,
                    restartingApplication,  
                    eslSshKeyFileUsed
                });
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult GetUSBConfigfiles()
        {
            // With no USB device the response is an empty JSON array rather than an error.
            List<string> files = new List<string>();
            string? usbDevice = SystemHelper.GetUsbDeviceName();
            if (usbDevice != null)
            {
                // The script output is split on "\n", one path per line, and then filtered down to
                // zip file names.
                files = GetUSBConfigFiles(SystemHelper.ExecuteBashCommand("get_usb_config_files.sh " + usbDevice).Split("\n"));
            }
            return Json(files);
        }

        /// <summary>
        /// Reduces script output lines to bare zip file names. For example, "/mnt/x/backup.zip"
        /// becomes "backup.zip", while "notes.txt" and a trailing empty line are dropped.
        /// </summary>
        private List<string> GetUSBConfigFiles(string[] files)
        {
            List<string> s = new List<string>();

            for (int i = 0; i < files.Length; i++)
            {
                var file = Path.GetFileName(files[i].ToString());
                // The comparison is case-sensitive and ordinal, so "BACKUP.ZIP" is not listed.
                if (Path.GetExtension(file) == ".zip")
                { 
                    s.Add(file);
                }
            }
            // Default string sort, so names built as backup_yyyyMMdd_HHmmss.zip list oldest first.
            s.Sort();
            return s;
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult GetUSBMounted()
        {
            // The UI distinguishes the two cases by the JSON string, which is non-empty when a
            // device is found.
            if (SystemHelper.GetUsbDeviceName() != null)
            {
                return Json("USB Device found");
            }

            return Json("");
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult LoadConfigFileFromUSB(string configFileName, bool importSystemSpecificSettings)
        {
            // An import already in progress is reported as a 200 with status "importing" rather
            // than an error, so the client can tell the two cases apart.
            if (SystemHelper.ImportIsBusy)
            { 
                return Json(new { status = "importing" });
            }
            // GetFullPath resolves ".." segments in the supplied name before the prefix check. For
            // example, "a.zip" becomes "/mnt/a.zip" and passes, while "../etc/a.zip" becomes
            // "/etc/a.zip" and gets a 400.
            string usbFolder = System.IO.Path.GetFullPath("/mnt");
            string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(usbFolder, configFileName));
            // The prefix includes a trailing separator, so "/mnt" itself (from an empty name) and
            // siblings such as "/mntx/a.zip" are rejected as well.
            if (!filePath.StartsWith(System.IO.Path.TrimEndingDirectorySeparator(usbFolder) + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return BadRequest("Invalid file name");
            }

            return PerformImportFromUsb(filePath, importSystemSpecificSettings);
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ExportBackupToUSB()
        {
            // The name uses local time down to seconds. Because FileMode.Create overwrites, two
            // exports within the same second share one file.
            string backupFileName = "backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip";
            string usbFilePath = System.IO.Path.Combine("/mnt", backupFileName);
            try
            {
                // The in-memory zip stream and the file on the USB mount are both disposed when
                // the copy finishes or throws.
                using (var fileStream = ImportExportHelper.ExportBackup())
                using (Stream fileSave = new FileStream(usbFilePath, FileMode.Create, FileAccess.Write))
                { 
                    fileStream.CopyTo(fileSave);
                }

                return Json(new { success = true, savedFileName = backupFileName });
            }
            catch (Exception ex)
            {
                EslController.LogException("Export Backup To USB failed: " + ex.Message);
                return BadRequest("Could not save file to USB");
            }

        }

        /// <summary>
        /// Shared import path for USB files; filePath must already be confirmed to lie under /mnt.
        /// The finally block resets ImportIsBusy on every path, including the early 400s.
        /// </summary>
        private IActionResult PerformImportFromUsb(string filePath, bool importSystemSpecificSettings)
        {
            // The flag is set before any file access, so a second USB or SFTP import request
            // arriving meanwhile gets the "importing" reply.
            SystemHelper.ImportIsBusy = true;
            try
            {
                // Check if the file is a valid zip file
                using (ZipFile.OpenRead(filePath)) { }

                string tempPath = Path.Combine(AppSettings.GetTempPath(), Path.GetRandomFileName() + ".zip");
                // The file is imported from a temp copy rather than from the USB mount itself. The
                // copy overwrites any existing file of the same random name.
                System.IO.File.Copy(filePath, tempPath, true);

                // restartingApplication comes back through the out parameter and decides below
                // whether the session is kept.
                bool importSucceeded = ImportExportHelper.ImportBackup(tempPath, false, importSystemSpecificSettings, out var restartingApplication);

                if (System.IO.File.Exists(tempPath))
                {
                    System.IO.File.Delete(tempPath);
                }

                // Trigger cloud and calendar comms if enabled
                if (!string.IsNullOrEmpty(AppSettings.Default.CloudSystemApiKey))
                {
                    // No try catch because we want user prompts
                    CloudCommController.RunCloudComm();
                }

                if (AppSettings.Default.CalendarSyncActive)
                {
                    // No try catch because we want user prompts
                    CalendarCommController.RunCalendarComm();
                }

                // As with uploads, the session survives only when the import says the application
                // is restarting.
                if (!restartingApplication)
                {
                    HttpContext.Session.Clear();
                }

                // Unlike the upload path, no eslSshKeyFileUsed value is returned here.
                return Json(new { success = importSucceeded, restartingApplication = restartingApplication });
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
            finally
            {
                // Cleared even after an exception, so a failed import does not block later ones.
                SystemHelper.ImportIsBusy = false;
            }
        }

        #endregion

        #region SFTP

        /// <summary>
        /// Update the backup SSH pages
        /// </summary>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult SetSFTPConnection()
        {
            // Same lazy creation as in Index, so the SFTPConn view never receives a null
            // connection or Ssh object.
            if (DbSettings.Default.BackupConnection == null)
            {
                DbSettings.Default.BackupConnection = new Connection();
                DbSettings.Default.BackupConnection.Ssh = new Ssh();
            }

            return View("SFTPConn", DbSettings.Default.BackupConnection);
        }

        /// <summary>
        /// Connect to the SFTP page and attempt to fetch the directories
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [ValidateAntiForgeryToken]
        public IActionResult ConnectSFTP(Connection connection)
        {
            // An invalid model returns an empty 400 without touching DbSettings.Test.
            if (ModelState.IsValid)
            {
                SftpConnectionModel sftpConnectionModel = new SftpConnectionModel(connection);
                // A fresh DatabaseSettings replaces any earlier staging object. SftpRequestFolder
                // and CompleteSFTPSetup depend on this call having run first in the same process.
                DbSettings.Test = new DatabaseSettings();
                DbSettings.Test.BackupConnection = connection;
                try
                {
                    // TestConnection reports failure through both its return value and the out
                    // message. That message becomes the 400 body, and thrown exceptions are turned
                    // into a 400 as well.
                    if (SftpHelper.TestConnection(DbSettings.Test.BackupConnection, out string? connectionSuccess))
                    {
                        return PartialView("_SFTPDirectorySelector", sftpConnectionModel);
                    }
                    else
                    {
                        return BadRequest(connectionSuccess);
                    }
                }
                catch (Exception e)
                {
                    return BadRequest(e.Message);
                }
                    
            }
            return BadRequest();
        }

        /// <summary>
        /// Lists the subfolders of the requested path using the connection staged in
        /// DbSettings.Test. The model supplies only the path here.
        /// </summary>
        List<Renci.SshNet.Sftp.ISftpFile> GetSFTPDirectories(SftpConnectionModel sftpConnectionModel)
        {
            // A null path from the client becomes an empty string before the listing.
            if (sftpConnectionModel.Path == null)
                sftpConnectionModel.Path = "";

            string password = Mivanix.EslControl.SecureStringExt.ToInsecureString(Mivanix.EslControl.SecureStringExt.DecryptString(sftpConnectionModel.Password));  // Encrypted now

            using SftpClient client = SftpHelper.GetSftpClient(DbSettings.Test.BackupConnection, true);
            // The client is declared with using, so it disconnects and is disposed when the method
            // returns or throws.
            client.Connect();

            // Plain files are filtered out, leaving only directories for the folder tree, ordered
            // by name.
            var entries = client
                .ListDirectory(sftpConnectionModel.Path)
                .Where(p => p.IsDirectory)
                .OrderBy(p => p.Name)
                .ToList();

            return entries;
        }

        /// <summary>
        /// Request the SFTP directories to display in a tree
        /// </summary>
        /// <param name="sftpConnectionModel"></param>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SftpRequestFolder([FromBody] SftpConnectionModel sftpConnectionModel)
        {
            List<Renci.SshNet.Sftp.ISftpFile> entries;

            try
            {
                // Decryption, connection or listing errors all end up as a 400 carrying the
                // exception message.
                entries = GetSFTPDirectories(sftpConnectionModel);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            // The shared tree view renders the directory entries directly.
            return PartialView("~/Views/Shared/_SFTPTreeView.cshtml", entries);
        }

        /// <summary>
        /// Request the selector that'll allow users to select the interval at which to create backups
        /// </summary>
        /// <param name="sftpConnectionModel"></param>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RequestSFTPIntervalSelector([FromBody] SftpConnectionModel sftpConnectionModel)
        {
            return PartialView("_SFTPIntervalSelector", sftpConnectionModel);
        }

        /// <summary>
        /// Conclude the SFTP setup
        /// </summary>
        /// <param name="sftpConnectionModel"></param>
        /// <returns></returns>
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult CompleteSFTPSetup([FromBody] SftpConnectionModel sftpConnectionModel)
        {
            // These four values are set in memory before the key-file work and are written to disk
            // only by SettingsManager.Save further down.
            AppSettings.Default.BackupSFTPFolder = sftpConnectionModel.Path;
            // A null IntervalValue throws InvalidOperationException here, which is not caught.
            AppSettings.Default.BackupSFTPIntervalValue = sftpConnectionModel.IntervalValue!.Value;
            // A nullable enum with no value turns into an empty string here.
            AppSettings.Default.BackupSFTPIntervalUnit = sftpConnectionModel.IntervalUnit.ToString()!;
            AppSettings.Default.BackupSFTPEnabled = true;

            try
            {
                // The key path of the live connection is read before the live connection is
                // replaced below.
                string oldKeyPath = DbSettings.Default.BackupConnection.Ssh.KeyFilePath!;       // Store whatever was there before

                // The old key file is deleted whether or not the new setup uses a key. A failure
                // here is only logged and the setup continues.
                if (!string.IsNullOrEmpty(oldKeyPath) && System.IO.File.Exists(oldKeyPath))
                {
                    System.IO.File.Delete(oldKeyPath);
                }
            }
            catch (Exception ex)
            {
                EslController.LogException("Removing old SSH keyfile failed. Backup/CompleteSFTPSetup. Error " + ex.Message);
            }

            // Only move if there is actually a file selected
            // No folder selected + ssh key means that the password is saved in the ssh key + file

            if (!string.IsNullOrWhiteSpace(DbSettings.Test.BackupConnection.Ssh.KeyFilePath))
            {
                try
                {
                    // Key files are kept under NormalizedOutputFolder/SSH/Backup, named after the
                    // selected file.
                    string sshFolderPath = Path.Combine(Mivanix.EslControl.Properties.Settings.Default.NormalizedOutputFolder, "SSH", "Backup");
                    string backupKeyFilePath = Path.Combine(sshFolderPath, Path.GetFileName(DbSettings.Test.BackupConnection.Ssh.KeyFilePath!)!);
                    if (!Directory.Exists(sshFolderPath))
                    {
                        Directory.CreateDirectory(sshFolderPath);
                    }
                    // Moving with overwrite replaces any existing key of the same name. The staged
                    // path is then redirected so the saved connection points at the moved file.
                    System.IO.File.Move(DbSettings.Test.BackupConnection.Ssh.KeyFilePath!, backupKeyFilePath, true);       // Explicitly overwrite-save on top of existing keys
                    DbSettings.Test.BackupConnection.Ssh.KeyFilePath = backupKeyFilePath;
                }
                catch (Exception ex)    // This should only fail if the file system is bad
                {
                    string errorMessage = "Finishing the Backup SFTP wizard failed, could not modify files on hard drive. Error: " + ex.Message;
                    EslController.LogException(errorMessage);
                    return BadRequest(errorMessage);
                }
            }

            // Copy the connection settings to the live db settings instance, after the potential failure has been passed
            DbSettings.Default.BackupConnection = DbSettings.Test.BackupConnection;

            // Save the newly modified connection settings to the file
            SaveDatabaseSettingsToFile();

            // Save the changes
            Mivanix.EslControl.Properties.SettingsManager.Save();

            // Restart the required service
            InitPeriodicBackupTimer(sftpConnectionModel.IntervalValue.Value, sftpConnectionModel.IntervalUnit.Value);

            // For example, IntervalValue 30 with some unit gives intervalvalue 30 and that unit's
            // enum name in lower case.
            var minInt = sftpConnectionModel.IntervalValue.Value;
            string minStr = sftpConnectionModel.IntervalUnit.ToString().ToLower();

            // The JSON echoes the submitted host, port, user, folder and interval so the page can
            // show the new setup without reloading.
            return Json(new { host = sftpConnectionModel.Hostname, port= sftpConnectionModel.Port, username=sftpConnectionModel.Username, folderpath=sftpConnectionModel.Path, intervalvalue=minInt, intervalunit=minStr});
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public void SetSFTPBackup(bool SFTPBackupEnabled)
        {
            // Write the new value
            AppSettings.Default.BackupSFTPEnabled = SFTPBackupEnabled;

            // When enabling, the timer restarts only if the stored interval is above zero and the
            // stored unit string parses as an IntervalUnits name. Otherwise only the flag changes.
            if (SFTPBackupEnabled)
            {
                if (AppSettings.Default.BackupSFTPIntervalValue > 0
                    && Enum.TryParse(typeof(TemplateHelper.IntervalUnits), AppSettings.Default.BackupSFTPIntervalUnit, out object? intervalUnit))
                {
                    InitPeriodicBackupTimer(AppSettings.Default.BackupSFTPIntervalValue, (TemplateHelper.IntervalUnits)intervalUnit);
                }
            }
            else
            {
                // Disabling disposes the timer, and the flag is saved below either way.
                DisposePeriodicBackupTimer();        // Dispose of the timer
            }

            // Save the change
            Mivanix.EslControl.Properties.SettingsManager.Save();
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult BackupToSftp()
        {
            try
            { 
                // The body of the 200 response is the name of the uploaded backup file.
                string FileName = ImportExportHelper.BackupToSftp();
                return Ok(FileName);
            }
            catch (Exception ex) 
            { 
                return BadRequest(ex.Message);
            }
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpGet]
        public IActionResult GetSftpConfigfiles()
        {
            try
            {
                // Any listing failure becomes a 400 with the exception message.
                List<string> files = ImportExportHelper.GetBackupsFromSftp();
                return Json(files);                
            }
            catch(Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }        
        
        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult LoadConfigFileFromSftp(string configFileName, bool importSystemSpecificSettings)
        {
            // Only checks the flag; this SFTP path never sets ImportIsBusy itself.
            if (SystemHelper.ImportIsBusy)
            {
                return Json(new { status = "importing" });
            }
            // The remote path is built from the configured backup folder and the file name the
            // client sent.
            string remoteBackupPath = SftpHelper.CombineRemotePath(AppSettings.Default.BackupSFTPFolder, configFileName);
            try 
            {
                // FetchBackupFromSftp returns the import result and the restart flag. No session
                // clearing or sync calls happen on this path.
                bool importSucceeded = ImportExportHelper.FetchBackupFromSftp(remoteBackupPath, true, out var restartingApplication);

                return Json(new { success = importSucceeded, restartingApplication });
            }
            catch(Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SaveBackupSettings(bool dailyBackupToUsb)
        {
            // Only the daily USB backup flag is changed and saved here.
            AppSettings.Default.DailyBackupToUsb = dailyBackupToUsb;
            Mivanix.EslControl.Properties.SettingsManager.Save();
            // Json wraps an OkResult object, so the body is that serialized object rather than an
            // empty response.
            return Json(Ok());
        }
        #endregion

        [Permissions(Permission.RestoreImportCloudBackup)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RestartApplication()
        {
            (int statusCode, string message) = SystemController.RestartApplication(HttpContext);
            // SystemController supplies both the HTTP status and the message, and they are passed
            // back unchanged.
            return StatusCode(statusCode, message);
        }
    }
}
