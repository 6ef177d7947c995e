/*
 * Runs the database pages of the web app. The main part is a wizard that connects a product source
 * (SQL table, SFTP CSV, uploaded CSV, API CSV or manual CMS), previews its data, collects column
 * and key choices and then commits them. The rest covers editing the live settings, browsing logs,
 * reloading or reapplying the connection, and repairing SFTP credentials. Wizard steps write into
 * the shared DatabaseSettings.Test object and the static dataObject and csvPath fields, so steps
 * must run in order, and later steps read what earlier ones stored. Committing copies Test into
 * DatabaseSettings.Default, saves it, reloads products and links, and clears the session. The
 * background database and file watchers are paused around every step that reads a source and
 * resumed in finally blocks.
 */
using Asp.Versioning;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.Models.Database;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;
using System.Data;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Every wizard and settings action needs both ChangeDatebaseSettings and AccessServer. The log
    /// viewers need AccessLogging, log settings need AccessLogSettings, and reload, reconnect and
    /// SFTP status actions need only AccessServer.
    /// </summary>
    public class DatabaseController : Controller
    {
        /// <summary>
        /// Comes in through the constructor. Only the CSV change-file upload, the CSV replacement
        /// upload and TestEditedApiCsv use it.
        /// </summary>
        readonly ProductsCsvUploadService _productsCsvUploadService;

        /// <summary>
        /// Holds the preview table from the latest wizard step: a raw CSV parse, a SQL table
        /// preview, or a fresh empty object after ConnectSQL. Because it is static, every request
        /// and every user shares it. SubmitNewSQLTable, SubmitNewCSVTable and SetNewConnection read
        /// whatever preview was loaded last.
        /// </summary>
        private static DataObject dataObject;

        public DatabaseController(ProductsCsvUploadService productsCsvUploadService)
        {
            _productsCsvUploadService = productsCsvUploadService;
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult NewConnectionWizard()
        {
            return View();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult SQL()
        {
            // All wizard entry pages share the Index view. The second argument is passed as the
            // view model, here a plain string naming the connection type the page starts with.
            return View("Index", "SQL");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult SFTP()
        {
            return View("Index", "SFTP");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult CSV()
        {
            return View("Index", "CSV");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult CMS()
        {
            return View("Index", "CMS");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult ApiCsv()
        {
            return View("Index", "ApiCsv");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult CSV_Edit()
        {
            return View("Index", "CSV_Edit");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult ChangeDatabaseSettings()
        {
            // The editor shows column names with ordinary spaces turned into non-breaking spaces
            // (U+00A0). With no products table loaded, it gets a single empty name. SaveSettings
            // maps the names back through RevertWebSafeEditorModel.
            ViewData["Columns"] = TableHelper.Products?.Columns.Cast<DataColumn>().Select(p => p.ColumnName.Replace(' ', '\u00A0')).ToArray() ?? new[] { "" };

            // The editor gets a deep copy with the same space conversion, so the form never edits
            // DatabaseSettings.Default directly.
            return View("ChangeDatabase", MakeEditorWebSafe());
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SaveSettings(DatabaseSettings Model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // Set when LoadOnlyLinked must be dropped because the link table can't be
                    // loaded. It turns an otherwise successful save into an error reply at the
                    // end.
                    bool CachingReEnabled = false;
                    // These four values are captured before Default is replaced, because the
                    // follow-up work below depends on how each one changed.
                    var requiredCsvHeaderBefore = DatabaseSettings.Default.Settings.Data.RequireCsvHeader;
                    var strictCsvValidationBefore = DatabaseSettings.Default.Settings.Data.StrictCsvValidation;
                    var writeableBefore = DatabaseSettings.Default.Settings.Data.Writeable;
                    var linkTableBefore = DatabaseSettings.Default.Settings.Tables.Link;

                    // Pausing both watchers keeps a scheduled sync from running against
                    // half-applied settings. The finally block resumes them on every exit path,
                    // including the early BadRequest returns.
                    EslDatabaseWatcher.Pause();
                    EslFileWatcher.Pause();

                    // A JSON round trip makes an independent copy of the live settings. The posted
                    // form is bound onto that copy, so fields missing from the form keep their
                    // current values, and Default is swapped only when binding succeeds.
                    var updatedSettings = DatabaseSettings.FromJson(Serialize.ToJson(DatabaseSettings.Default));
                    // The empty prefix binds form fields by their plain property names rather than
                    // under a model-name prefix.
                    var updated = await TryUpdateModelAsync(updatedSettings, typeof(DatabaseSettings), string.Empty);

                    if (updated)
                    {
                        DatabaseSettings.Default = updatedSettings;

                        if (DatabaseSettings.Default.Settings.Data.RefreshSchedule is {} dataRefreshSchedule)
                        {
                            // The schedule start is kept in UTC, the same way SetRefreshSchedule
                            // stores wizard schedules.
                            dataRefreshSchedule.Initial = dataRefreshSchedule.Initial.ToUniversalTime();
                        }

                        // The bound values still hold non-breaking spaces in column names. This
                        // writes the matching real header names into the new Default.
                        RevertWebSafeEditorModel(Model);

                        var ghostRemoval = false;
                        var LinksBuDataToRedifineOffsets = new List<EslLink>();

                        // A different link table name means links known now may be missing after
                        // the reload. They are saved first so GhostLinkRemoval can clear the
                        // labels whose link vanished.
                        if (linkTableBefore != DatabaseSettings.Default.Settings.Tables.Link)
                        {
                            ghostRemoval = true;
                            LinksBuDataToRedifineOffsets = LinkTableHelper.IndexedLinksByMac.Values.SelectMany(c => c).ToList();
                        }

                        // A null from ReloadLinks means the link table can't be loaded.
                        // LoadOnlyLinked would then load no products, so that flag is removed. The
                        // equality test matches only when Option is exactly LoadOnlyLinked;
                        // combinations with other flags are left as they are.
                        if (LinkTableHelper.ReloadLinks(true) is null &&
                            DatabaseSettings.Default.Settings.Data.Option == DataOption.LoadOnlyLinked)
                        {
                            DatabaseSettings.Default.Settings.Data.Option &= ~DataOption.LoadOnlyLinked;
                            CachingReEnabled = true;
                        }

                        // Only a rule going from off to on counts. Enabling header checking or
                        // strict validation resets the last SFTP download marker to its default
                        // value.
                        if ((!requiredCsvHeaderBefore && DatabaseSettings.Default.Settings.Data.RequireCsvHeader) ||
                            (!strictCsvValidationBefore && DatabaseSettings.Default.Settings.Data.StrictCsvValidation))
                        {
                            SftpHelper.LatestDbaseDownload = default;
                        }

                        // The settings are written to disk before the connection is reapplied, so
                        // they stay saved even if the connection check or the reload below fails.
                        ImportExportHelper.SaveDatabaseSettingsToFile();
                        DatabaseHelper.ApplyConnectionSettings();

                        // Switching from writeable to read-only drops the local tables entirely.
                        // In every other case only the in-memory change and shadow tables are
                        // cleared.
                        if (writeableBefore && !DatabaseSettings.Default.Settings.Data.Writeable)
                        {
                            ProductTableHelper.DeleteLocalTables();
                        }
                        else
                        {
                            ProductTableHelper.LocalChangesDataTable = null;
                            ProductTableHelper.LocalShadowDataTable = null;
                        }

                        // Staging and trigger checks are reset for links and products so they run
                        // again against the new settings.
                        LinkTableHelper.ResetStagingAndTriggerCheck();
                        ProductTableHelper.ResetStagingAndTriggerCheck();

                        // A failed connection check ends the request here. The new settings stay
                        // saved, and the finally block still resumes the watchers.
                        if (!ProductTableHelper.CheckDataConnection(out var error))
                        {
                            return BadRequest("Connecting to product source failed: " + error);
                        }

                        // A failed reload is only an error when a refresh method is set. With
                        // Disabled, the manual source has nothing to load.
                        if (!DatabaseHelper.ReloadProductsAndLinks())
                        {
                            if (DatabaseSettings.Default.Settings.Data.RefreshMethod != DataRefreshMethod.Disabled)
                            {
                                return BadRequest("Product data and links could not be reloaded.");
                            }
                        }

                        if (ghostRemoval)
                        {
                            // Runs after the reload so the link index already reflects the new
                            // table. Links that are gone from it lose their label entries.
                            GhostLinkRemoval(LinksBuDataToRedifineOffsets);
                        }

                        LinkTableHelper.UpdateLinks(true);
                        // Recomputes the next scheduled sync from the new schedule.
                        EslDatabaseWatcher.TimeToUpdate = EslDatabaseWatcher.NextUpdateTime();
                    }
                    else
                    {
                        return BadRequest("Unable to save database settings. Check the entered values.");
                    }

                    // Reached only after everything else succeeded. The settings are saved without
                    // LoadOnlyLinked, and the reply tells the user the link table wasn't usable.
                    if (CachingReEnabled)
                    {
                        return BadRequest("Failed to create Link table on same server. Verify database user access rights");
                    }

                    return Json(Ok());
                }
                catch (Exception ex)
                {
                    // Any exception from binding, saving or reloading becomes a 400 carrying its
                    // message. The watchers still resume.
                    return BadRequest("Error occurred on reloading product data: " + ex.Message);
                }
                finally
                {
                    EslDatabaseWatcher.Resume(false);
                    EslFileWatcher.Resume();
                }
            }

            // Invalid model state returns an empty 400 without touching any settings.
            return BadRequest();
        }

        private static DatabaseSettings MakeEditorWebSafe()
        {
            var safeCopy = DatabaseSettings.FromJson(Serialize.ToJson(DatabaseSettings.Default));
            safeCopy.Settings.Data.Columns.Id = safeCopy.Settings.Data.Columns.Id.Replace(' ', '\u00A0');

            if(!string.IsNullOrWhiteSpace(safeCopy.Settings.Data.Columns.Barcode))
            {
                safeCopy.Settings.Data.Columns.Barcode = safeCopy.Settings.Data.Columns.Barcode.Replace(' ', '\u00A0');
            }

            safeCopy.Settings.Data.Columns.Description = safeCopy.Settings.Data.Columns.Description.Replace(' ', '\u00A0');

            for (var i = 0; i < (safeCopy.Settings.Data.PrimaryKey?.Length ?? 0); i++)
            {
                safeCopy.Settings.Data.PrimaryKey[i] = safeCopy.Settings.Data.PrimaryKey[i].Replace(' ', '\u00A0');
            }

            return safeCopy;
        }

        private static void RevertWebSafeEditorModel(DatabaseSettings Model)
        {
            var allRealHeaders = TableHelper.Products?.Columns.Cast<DataColumn>().Select(p => p.ColumnName).ToArray();
            // Both arrays come from the same column collection in the same order, so an index into
            // the spaceless array picks the matching real name.
            var allSpacelessHeaders = TableHelper.Products?.Columns.Cast<DataColumn>().Select(p => RemoveWhiteSpace(p.ColumnName)).ToArray();

            if (allSpacelessHeaders == null || allSpacelessHeaders.Length < 0)
            {
                return;
            }

            var spacelessId = RemoveWhiteSpace(Model.Settings.Data.Columns.Id);
            var spacelessBarcode = string.IsNullOrWhiteSpace(Model.Settings.Data.Columns.Barcode) ? null : RemoveWhiteSpace(Model.Settings.Data.Columns.Barcode);
            var spacelessDescription = RemoveWhiteSpace(Model.Settings.Data.Columns.Description);

            if (allSpacelessHeaders.Contains(spacelessId))
            {
                // FindIndex returns the first match, so two headers that differ only in whitespace
                // both resolve to the earlier column.
                var index = Array.FindIndex(allSpacelessHeaders, elem => elem.Equals(spacelessId));
                DatabaseSettings.Default.Settings.Data.Columns.Id = allRealHeaders[index];
            }

            // Clearing Barcode first means a blank or unknown barcode choice ends up as no barcode
            // column.
            DatabaseSettings.Default.Settings.Data.Columns.Barcode = null;

            if (spacelessBarcode != null && allSpacelessHeaders.Contains(spacelessBarcode))
            {
                var index = Array.FindIndex(allSpacelessHeaders, elem => elem.Equals(spacelessBarcode));
                DatabaseSettings.Default.Settings.Data.Columns.Barcode = allRealHeaders[index];
            }

            if (allSpacelessHeaders.Contains(spacelessDescription))
            {
                var index = Array.FindIndex(allSpacelessHeaders, elem => elem.Equals(spacelessDescription));
                DatabaseSettings.Default.Settings.Data.Columns.Description = allRealHeaders[index];
            }

            // Null entries are skipped, and keys that map to the same header are added once. If no
            // key matches a header, the existing primary key is kept rather than emptied.
            if (Model.Settings.Data.PrimaryKey != null && Model.Settings.Data.PrimaryKey.Length > 0)
            {
                var primaryKeys = new List<string>(Model.Settings.Data.PrimaryKey.Length);
                foreach (var key in Model.Settings.Data.PrimaryKey)
                {
                    if (key == null)
                    {
                        continue;
                    }

                    var spacelessKey = RemoveWhiteSpace(key);

                    if (allSpacelessHeaders.Contains(spacelessKey))
                    {
                        var index = Array.FindIndex(allSpacelessHeaders, elem => elem.Equals(spacelessKey));
                        if (!primaryKeys.Contains(allRealHeaders[index]))
                        {
                            primaryKeys.Add(allRealHeaders[index]);
                        }
                    }
                }

                if (primaryKeys.Count > 0)
                {
                    DatabaseSettings.Default.Settings.Data.PrimaryKey = primaryKeys.ToArray();
                }
            }
        }

        /// <summary>
        /// Drops every character for which char.IsWhiteSpace is true; for example "A B\tC" becomes
        /// "ABC". A null input throws.
        /// </summary>
        private static string RemoveWhiteSpace(string input)
        {
            return new string(input.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Creates a new wizard_&lt;guid&gt;.csv in the settings temp folder, lets the callback
        /// fill it, and returns the path. CreateNew with a fresh GUID never overwrites an existing
        /// file. The using declaration closes the stream when the try block is left, so the file is
        /// already closed when the catch deletes it. IO and access errors during that delete are
        /// ignored, and the original exception is rethrown.
        /// </summary>
        private static string WriteWizardCsv(Action<Stream> write)
        {
            var path = Path.Combine(
                Settings.GetTempPath(),
                $"wizard_{Guid.NewGuid():N}.csv");
            try
            {
                using var file = new FileStream(
                    path,
                    FileMode.CreateNew,
                    FileAccess.Write,
                    FileShare.None);
                write(file);
                return path;
            }
            catch
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }

                throw;
            }
        }

        /// <summary>
        /// Path of the CSV last previewed by ProcessUploadedCSVFile. CSVForceFirstHeaderRow accepts
        /// only this path, and SubmitNewCSVTable parses it again. Like dataObject, it is static and
        /// shared by every request.
        /// </summary>
        private static string csvPath = string.Empty;

        /// <summary>
        /// Loads the file raw into a DataObject with table name "products" and marks whether it is
        /// a new source. It stores the object and its path in the static fields for later wizard
        /// steps and returns the _TablePreview partial. Parse exceptions propagate to the caller
        /// after the watchers resume.
        /// </summary>
        private IActionResult ProcessUploadedCSVFile(string path, bool isNewSource, bool forceFirstRowAsHeader = false)
        {
            try
            {
                EslDatabaseWatcher.Pause();
                EslFileWatcher.Pause();

                var dataObj = DatabaseHelper.LoadCsvDataTableRaw(path, "products", 1000, forceFirstRowAsHeader: forceFirstRowAsHeader);
                dataObj.IsNewSource = isNewSource;
                csvPath = path;
                dataObject = dataObj;

                return PartialView("_TablePreview", dataObject);
            }
            finally
            {
                EslDatabaseWatcher.Resume(true);
                EslFileWatcher.Resume();
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult InitializeCsvTestConnection()
        {
            // Resets Test for a new wizard run, then marks it as a CSV source with no data options
            // and no SQL dialect in either format field.
            DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();
            DatabaseSettings.Test.Settings.Data.RefreshMethod = DataRefreshMethod.Csv;
            DatabaseSettings.Test.Settings.Data.Option = DataOption.None;
            DatabaseSettings.Test.DataConnection.Sql.SqlConnectionFormat = DatabaseSettings.Test.DataConnection.Sql.SqlFormat = DBaseType.None;

            return Json(Ok());
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CSVUpload(IFormFile file, bool isNewSource)
        {
            if (file != null)
            {
                string csvLocation;
                try
                {
                    // Storing the upload is handled by UploadFile. Its ArgumentException messages
                    // go back as 400 text; other exceptions propagate.
                    csvLocation = await UploadFile.Upload(file);
                }
                catch (ArgumentException e)
                {
                    return BadRequest(e.Message);
                }

                // The stored file goes through the same preview path as SFTP and API downloads.
                return ProcessUploadedCSVFile(csvLocation, isNewSource);
            }

            return BadRequest("No file received");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult CSVForceFirstHeaderRow(string path, bool isNewSource)
        {
            // The static path is read once, so the check and the reparse use the same value. The
            // posted path must resolve to the same full path as the last previewed file, compared
            // ordinally. This action can therefore only reparse that one file, never a path chosen
            // by the client.
            var currentCsvPath = csvPath;
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(currentCsvPath) ||
                !string.Equals(Path.GetFullPath(path), Path.GetFullPath(currentCsvPath), StringComparison.Ordinal))
            {
                return BadRequest("No file received");
            }

            return ProcessUploadedCSVFile(currentCsvPath, isNewSource, forceFirstRowAsHeader: true);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult SQLConn(string Conn)
        {
            // Works on a deep copy, so blanking the SQL and SSH passwords for the form never
            // clears them in the live settings.
            var safeCopy = DatabaseSettings.FromJson(Serialize.ToJson(DatabaseSettings.Default));
            // Any Conn value other than "Data" selects the logging connection.
            var connection = Conn == "Data" ? safeCopy.DataConnection : safeCopy.LoggingConnection;
            // Missing SQL or SSH parts are created empty so the form always has objects to bind.
            connection.Sql ??= new();
            connection.Sql.Password = null;
            connection.Ssh ??= new();
            connection.Ssh.Password = null;

            // For SSH-tunnelled connections, the SQL port field shows the SSH port.
            if (connection.Sql.ConnectionMethod == ConnectionMethod.OverSSH)
            {
                connection.Sql.Port = connection.Ssh.Port;
            }

            // A connection with no format is shown as Generic, so the form has a format selected.
            if (connection.Sql.SqlConnectionFormat == DBaseType.None)
            {
                connection.Sql.SqlConnectionFormat = DBaseType.Generic;
            }

            ViewData["Connection"] = Conn;

            return PartialView(connection);
        }

        /// <summary>Sets the data refresh schedule based on user inputs and converts values to seconds.</summary>
        /// <returns>Total time in seconds as a time span object.</returns>
        private TimeSpan SetRefreshSchedule(double freqNumber, string freqUnit, DateTimeOffset start)
        {
            // Convert all values to seconds

            var result = TimeSpan.FromSeconds(freqUnit == "Seconds" ? freqNumber :
                freqUnit == "Minutes" ? freqNumber * 60 :
                freqUnit == "Hours" ? freqNumber * 60 * 60 :
                freqUnit == "Days" ? freqNumber * 60 * 60 * 24 :
                freqUnit == "Weeks" ? freqNumber * 60 * 60 * 24 * 7 :
                0);

            // Compare against minimum.

            if (result.TotalMilliseconds < 100)
            {
                // Anything under 100 ms is raised to 100 ms. This includes zero, negative counts,
                // and units not in the list, which convert to 0 seconds.
                result = TimeSpan.FromMilliseconds(100);
            }

            // The schedule goes into the wizard's Test settings, with the start converted to UTC.
            // For example, 2 Hours becomes 2 × 60 × 60 = 7200 seconds, and 1 Weeks becomes 604800
            // seconds.
            DatabaseSettings.Test.Settings.Data.RefreshSchedule = new(start.ToUniversalTime(), result);

            return result;
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitSchedule(double freqNumber, string freqUnit, DateTimeOffset start)
        {
            // A start that is missing from the request binds to DateTimeOffset.MinValue, so that
            // value is rejected the same way as invalid input.
            if (!ModelState.IsValid || start == DateTimeOffset.MinValue)
            {
                return BadRequest("Please enter a valid starting date and time.");
            }

            SetRefreshSchedule(freqNumber, freqUnit, start);

            // SQL sources go on to the bandwidth step. All other sources go straight to choosing
            // where generated tables live. The returned string is the name of the next step
            // partial.
            if (DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Sql)
            {
                return new JsonResult("_AskBandwidth");
            }

            return new JsonResult("_AskGeneratedTables");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitDataOption(DataOption option, bool caching)
        {
            // With caching true, only the chosen flags are kept. With caching false,
            // LoadOnlyLinked is added; for example, option None with caching false stores
            // LoadOnlyLinked.
            DatabaseSettings.Test.Settings.Data.Option = option | (caching ? DataOption.None : DataOption.LoadOnlyLinked);

            return new JsonResult("_AskGeneratedTables");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        public IActionResult LoadStep(string LoadStep)
        {
            // Steps that need a model get it below. Any other name is rendered as a partial with
            // no model, so the value must name an existing partial view.
            if (LoadStep == "_TableSelection")
            {
                // Lists tables and views on the Test data connection that ConnectSQL stored.
                var tableList = GetTableList(DatabaseSettings.Test.DataConnection);

                return PartialView(LoadStep, tableList);
            }

            if (LoadStep == "_AskGeneratedTables")
            {
                return PartialView(LoadStep, DatabaseSettings.Test.DataConnection);
            }

            if (LoadStep == "SFTPConn" || LoadStep == "ApiCsvConn")
            {
                // SFTP and API forms are prefilled from the live Default connection, not from
                // Test.
                return PartialView(LoadStep, DatabaseSettings.Default.DataConnection);
            }

            if (LoadStep == "_ManualStaging")
            {
                // The staging question shows whether staging and triggers already exist for the
                // Test settings.
                return PartialView(LoadStep, PermissionStagingStatusModel());
            }

            if (LoadStep.Equals("_CreateStagingError")
                || LoadStep.Equals("_CreateStagingTriggersError"))
            {
                // The staging error partials get the SQL user name to display.
                return PartialView(LoadStep, DatabaseSettings.Test.DataConnection.Sql.UserName);
            }

            return PartialView(LoadStep);
        }

        /// <summary>
        /// Decides whether a schema-collection row belongs to the configured database or schema.
        /// Rows are kept when there is no TABLE_SCHEMA column or when the schema equals the
        /// database name. Otherwise the schema must equal the configured schema, or the provider
        /// default when none is set. For formats that require a schema, an empty schema is accepted
        /// only for Db2.
        /// </summary>
        private bool TableIsPartOfDatabaseOrSchema(Connection connection, DataRow row)
        {
            if (!row.Table.Columns.Contains("TABLE_SCHEMA"))
            {
                return true;
            }

            var schema = row["TABLE_SCHEMA"].ToString();

            if (schema.Equals(connection.Sql.Database))
            {
                return true;
            }

            var defaultSchema = string.IsNullOrEmpty(connection.Sql.Schema)
                ? DatabaseHelper.DefaultSchema(connection)
                : connection.Sql.Schema;

            if (DatabaseHelper.RequiresSchema(connection.Sql.SqlFormat) && string.IsNullOrEmpty(schema))
            {
                return connection.Sql.SqlFormat == DBaseType.Db2;
            }

            return defaultSchema.Equals(schema);
        }

        /// <summary>
        /// Collects table names from the Tables collection and then view names from the Views
        /// collection, both filtered by TableIsPartOfDatabaseOrSchema. With include_views false,
        /// rows whose TABLE_TYPE is "VIEW" are skipped and Views is never read, so only base tables
        /// are returned. SubmitNewSQLTable and CheckStagingTable rely on that list.
        /// </summary>
        private List<string> GetTableList(Connection connection, bool include_views = true)
        {
            List<string> tableList = new List<string>();

            try
            {
                EslDatabaseWatcher.Pause();

                var tables = DatabaseHelper.GetSqlSchemaCollection(connection, "Tables");

                foreach (DataRow row in tables.Rows)
                {
                    if (!TableIsPartOfDatabaseOrSchema(connection, row))
                    {
                        continue;
                    }

                    if (!include_views && tables.Columns.Contains("TABLE_TYPE") && row["TABLE_TYPE"].Equals("VIEW"))
                    {
                        continue;
                    }

                    tableList.Add(row["TABLE_NAME"].ToString());
                }

                if (include_views)
                {
                    var views = DatabaseHelper.GetSqlSchemaCollection(connection, "Views");
                    foreach (DataRow row in views.Rows)
                    {
                        if (!TableIsPartOfDatabaseOrSchema(connection, row))
                        {
                            continue;
                        }

                        // Providers name the view column either TABLE_NAME or VIEW_NAME. A row
                        // with neither column adds nothing.
                        if (views.Columns.Contains("TABLE_NAME"))
                        {
                            tableList.Add(row["TABLE_NAME"].ToString());
                        }
                        else if (views.Columns.Contains("VIEW_NAME"))
                        {
                            tableList.Add(row["VIEW_NAME"].ToString());
                        }
                    }
                }

                return tableList;
            }
            finally
            {
                EslDatabaseWatcher.Resume();
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult SftpRequestFolder(string path)
        {
            List<Renci.SshNet.Sftp.ISftpFile> files;
            try
            {
                // A null path lists the empty path on the Test connection set up by ConnectSFTP.
                files = SftpGetFiles(path);
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException)
            {
                // A missing folder returns a JSON object with an error field and status 200 rather
                // than an error status. Other SFTP errors propagate.
                return Json(new { error = "File could not be found." });
            }

            return PartialView("~/Views/Shared/_SFTPTreeView.cshtml", files);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SftpProcessSelectedCSVFile(string path)
        {
            // Uses the Test connection from ConnectSFTP. The client is disposed when the action
            // returns, after the download has finished.
            using var sftp = SftpHelper.GetSftpClient(DatabaseSettings.Test.DataConnection, true);
            sftp.Connect();

            if (sftp.IsConnected)
            {
                // The remote file is copied into a fresh temp file so it goes through the same
                // preview parsing as an upload. The remote path becomes the Test data table name.
                var tempPath = WriteWizardCsv(stream =>
                    SftpHelper.DownloadFile(sftp, path, stream));
                DatabaseSettings.Test.Settings.Tables.Data = path;

                return ProcessUploadedCSVFile(tempPath, true);
            }

            // Reached only when Connect returns without throwing but the client is not connected.
            return BadRequest("Could not connect to SFTP server.");
        }

        /// <summary>
        /// Lists a remote directory with folders first and files after, each group sorted by name;
        /// for example [b.csv, Sub, a.csv] becomes [Sub, a.csv, b.csv]. The client is disposed
        /// after the list is built.
        /// </summary>
        private static List<Renci.SshNet.Sftp.ISftpFile> SftpGetFiles(string path)
        {
            path ??= String.Empty;

            using var sftp = SftpHelper.GetSftpClient(DatabaseSettings.Test.DataConnection, true);
            sftp.Connect();

            return sftp.ListDirectory(path).OrderBy(p => !p.IsDirectory).ThenBy(p => p.Name).ToList();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitNewSQLTable(int[]? primaryKey, int id, int name, string selectedTable, int barcode = -1)
        {
            // id and name are column indices into the preview loaded by PreviewSQLTable. Both must
            // be in range before anything in Test changes.
            if (dataObject?.Table == null || (id < 0 || id >= dataObject.Table.Columns.Count) || (name < 0 || name >= dataObject.Table.Columns.Count))
            {
                return BadRequest("Select an ID column and a description column before continuing.");
            }

            if (string.IsNullOrEmpty(selectedTable))
            {
                return BadRequest("Select a product table before continuing.");
            }

            // Tables is replaced with a new object that holds only the data table name.
            DatabaseSettings.Test.Settings.Tables = new TableNames { Data = selectedTable };

            var primaryKeyColumns = new List<string>();
            bool isView;

            // When the source table reports its own primary key, that key is used instead of the
            // user's choice. In that case the source counts as a view only if it is missing from
            // the base-table list. Without a source key, the user's columns are used and the
            // source is treated as a view.
            if (dataObject?.Table?.PrimaryKey?.Length > 0)
            {
                primaryKeyColumns = dataObject.Table.PrimaryKey.Select(p => p.ColumnName).ToList();
                isView = !GetTableList(DatabaseSettings.Test.DataConnection, false).Contains(selectedTable);
            }
            else
            {
                foreach (var key in primaryKey ?? Array.Empty<int>())
                {
                    try
                    {
                        // An index outside the column range throws, and the empty catch skips it.
                        // An all-invalid selection therefore ends in the "at least one primary
                        // key" error.
                        primaryKeyColumns.Add(dataObject.Table.Columns[key].ColumnName);
                    }
                    catch
                    {
                    }
                }

                isView = true;
            }

            if (primaryKeyColumns.Count == 0)
            {
                return BadRequest("Select at least one primary key column before continuing.");
            }

            // Data is rebuilt from scratch, so every earlier Data value in Test is replaced.
            // ParsedNames and DisplayNames both take the preview's column names.
            DatabaseSettings.Test.Settings.Data = new Data
            {
                RefreshMethod = DataRefreshMethod.Sql,
                PrimaryKey = primaryKeyColumns.ToArray(),
                IsView = isView,
                Columns = new()
                {
                    Id = dataObject.Table.Columns[id].ColumnName,
                    Barcode = barcode >= 0 && barcode < dataObject.Table.Columns.Count ? dataObject.Table.Columns[barcode].ColumnName : null,
                    Description = dataObject.Table.Columns[name].ColumnName,
                    ParsedNames = dataObject.Table.Columns.Cast<DataColumn>().Select(p => p.ColumnName).ToArray(),
                    DisplayNames = dataObject.Table.Columns.Cast<DataColumn>().Select(p => p.ColumnName).ToArray()
                }
            };

            return new JsonResult("_AskFrequency");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitNewCSVTable(string[] headers, int[]? primaryKey, int id, int name, int barcode = -1)
        {
            try
            {
                // Posted headers rename the preview columns only when there is exactly one per
                // column; otherwise the parsed names stay. If renaming throws, for example on a
                // duplicate name or when no preview is loaded, headers is set to null. Columns
                // renamed before the failure keep their new names.
                if (headers != null && headers.Length == dataObject.Table.Columns.Count)
                {
                    for (var i = 0; i < dataObject.Table.Columns.Count; ++i)
                    {
                        var column = dataObject.Table.Columns[i];
                        column.ColumnName = headers[i];
                    }
                }
            }
            catch
            {
                headers = null;
            }

            // Checked after renaming, so a missing preview that made renaming fail also lands
            // here.
            if (dataObject?.Table == null || (id < 0 || id >= dataObject.Table.Columns.Count) || (name < 0 || name >= dataObject.Table.Columns.Count))
            {
                return BadRequest("Select an ID column and a description column before continuing.");
            }

            // Primary key indices are matched against column ordinals, so unknown indices are
            // ignored and the order follows the table. For example, primaryKey [3, 0] gives
            // columns 0 and 3.
            var tablePrimaryKeys = dataObject.Table.Columns.Cast<DataColumn>().Where(p => primaryKey?.Contains(p.Ordinal) ?? false).ToArray();
            if (tablePrimaryKeys.Length == 0)
            {
                return BadRequest("Select at least one primary key column before continuing.");
            }

            try
            {
                EslDatabaseWatcher.Pause();
                EslFileWatcher.Pause();

                // ParsedNames keep the header texts from the raw parse. DisplayNames keep the
                // user's names, or null when no usable headers were posted. The ID, barcode,
                // description and key settings use the current, possibly renamed, column names.
                DatabaseSettings.Test.Settings.Data.Columns.ParsedNames = dataObject.CSVInfo.ParsedHeaders;
                DatabaseSettings.Test.Settings.Data.Columns.DisplayNames = headers;
                DatabaseSettings.Test.Settings.Data.Columns.Id = dataObject.Table.Columns[id].ColumnName;
                DatabaseSettings.Test.Settings.Data.Columns.Barcode = barcode >= 0 && barcode < dataObject.Table.Columns.Count ? dataObject.Table.Columns[barcode].ColumnName : null;

                DatabaseSettings.Test.Settings.Data.Columns.Description = dataObject.Table.Columns[name].ColumnName;
                DatabaseSettings.Test.Settings.Data.PrimaryKey = tablePrimaryKeys.Select(p => p.ColumnName).ToArray();
                // The delimiter and the first data row found by the raw parse are stored, so later
                // loads read the file the same way.
                DatabaseSettings.Test.Settings.FieldSeparatorChar = dataObject.CSVInfo.Delimiter;
                DatabaseSettings.Test.Settings.HeaderLine = dataObject.CSVInfo.FirstDataRow;

                // The whole file is parsed again with the chosen key and names. Header and strict
                // checks apply only to SFTP sources. The result replaces the preview, and for CSV
                // sources SetNewConnection later writes it to dbase.csv.
                dataObject = DatabaseHelper.LoadCsvDataTable(
                        csvPath,
                        "products",
                        DatabaseSettings.Test.Settings.FieldSeparatorChar,
                        DatabaseSettings.Test.Settings.Data.PrimaryKey,
                        DatabaseSettings.Test.Settings.Data.Columns.DisplayNames,
                        DatabaseSettings.Test.Settings.Data.Columns.ParsedNames,
                        DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp && DatabaseSettings.Test.Settings.Data.RequireCsvHeader,
                        DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp && DatabaseSettings.Test.Settings.Data.StrictCsvValidation,
                        DatabaseSettings.Test.Settings.Data.Columns.Id);
                return new JsonResult("_AskFrequency");
            }
            catch (FormatException fe)
            {
                // A FormatException's message goes back as is. Every other exception is reported
                // as non-unique primary key values.
                return BadRequest(fe.Message);
            }
            catch (Exception)
            {
                return BadRequest("Primary key columns do not have unique values.");
            }
            finally
            {
                EslDatabaseWatcher.Resume(true);
                EslFileWatcher.Resume();
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost("Database/CsvUploadChangeFile")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SubmitCsvChangeFileAsync(IFormFile file)
        {
            if (file == null)
            {
                return BadRequest("No file received");
            }

            EslServerApiObject result;
            try
            {
                // The upload service applies the file as a change set. Its ArgumentException
                // messages are returned as 400 text.
                result = await _productsCsvUploadService.UploadChangeFileAsync(file);
            }
            catch (ArgumentException e)
            {
                return BadRequest(e.Message);
            }

            // Success is detected by the result text containing "OK". Any other text is returned
            // as the error.
            if (result.Result.Contains("OK"))
            {
                return new JsonResult("_OkNewImport");
            }

            return BadRequest(result.Result);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost("Database/CsvUploadDbase")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SubmitCsvDatabaseAsync(IFormFile file)
        {
            if (file == null)
            {
                return BadRequest("No file received");
            }

            EslServerApiObject result;
            try
            {
                // Here the file is applied as a full replacement of the product data. Errors are
                // handled the same way as for change files.
                result = await _productsCsvUploadService.UploadReplacementAsync(file);
            }
            catch (ArgumentException e)
            {
                return BadRequest(e.Message);
            }

            if (result.Result.Contains("OK"))
            {
                return new JsonResult("_OkNewImport");
            }

            return BadRequest(result.Result);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitGeneratedTableLocation(Connection connection, string database, string schema, string location, bool acceptLinkTableReset = false)
        {
            // Flags set by PerformLoggingConnectionTableCheck: 1 when the existing link table has
            // rows, and 2 when it has a Layer column that won't be used. A value of 3 means both.
            var numberOfWeirdLinkTableFlags = 0;

            // A location other than "Same" or "Local" takes the posted connection for a separate
            // server. "Same" reuses the data connection with another database and schema. "Local"
            // uses a SQLite database named esl.
            if (connection.Sql != null && location != "Same" && location != "Local")
            {
                string error = String.Empty;
                if (ModelState.IsValid)
                {
                    // For every format except CSV_File, the dialect used for queries follows the
                    // chosen connection format.
                    if (connection.Sql.SqlConnectionFormat != DBaseType.CSV_File)
                    {
                        connection.Sql.SqlFormat = connection.Sql.SqlConnectionFormat;
                    }
                    try
                    {
                        EslDatabaseWatcher.Pause();
                        if (DatabaseHelper.SqlTestConnection(connection, out error))
                        {
                            // The logging connection is stored only after the test connection
                            // succeeds.
                            DatabaseSettings.Test.LoggingConnection = connection;

                            var shouldReturn = PerformLoggingConnectionTableCheck(out numberOfWeirdLinkTableFlags);
                            // A non-null result names the next step, the staging or local
                            // overwrite question, and ends the request here.
                            if (shouldReturn != null)
                            {
                                return shouldReturn;
                            }
                        }
                        else
                        {
                            return BadRequest(error);
                        }
                    }
                    finally
                    {
                        EslDatabaseWatcher.Resume();
                    }
                }
            }
            else if (location == "Same")
            {
                // A deep copy of Test's data connection, so changing the database and schema below
                // doesn't alter the data connection itself.
                DatabaseSettings.Test.LoggingConnection = DatabaseSettings.FromJson(Serialize.ToJson(DatabaseSettings.Test)).DataConnection;
                DatabaseSettings.Test.LoggingConnection.Sql.Database = database;
                DatabaseSettings.Test.LoggingConnection.Sql.Schema = schema;

                try
                {
                    EslDatabaseWatcher.Pause();

                    if (DatabaseHelper.SqlTestConnection(DatabaseSettings.Test.LoggingConnection, out var error))
                    {
                        var shouldReturn = PerformLoggingConnectionTableCheck(out numberOfWeirdLinkTableFlags);
                        if (shouldReturn != null)
                        {
                            return shouldReturn;
                        }
                    }
                    else
                    {
                        return BadRequest(error);
                    }
                }
                finally
                {
                    EslDatabaseWatcher.Resume();
                }
            }
            else if (location == "Local")
            {
                // A local SQLite database named esl; no test connection is made for it.
                DatabaseSettings.Test.LoggingConnection = new Connection
                {
                    Sql = new Sql
                    {
                        SqlFormat = DBaseType.SQLite,
                        SqlConnectionFormat = DBaseType.SQLite,
                        Database = "esl"
                    }
                };

                var shouldReturn = PerformLoggingConnectionTableCheck(out numberOfWeirdLinkTableFlags);
                if (shouldReturn != null)
                {
                    return shouldReturn;
                }
            }

            // Manual (Disabled) sources skip the read-only question. With flags set and no
            // acceptance, the client gets status 406 with the flag count as the body. Once
            // accepted, the connection is committed at once.
            if (DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Disabled)
            {
                if (numberOfWeirdLinkTableFlags > 0 && !acceptLinkTableReset)
                {
                    return new ContentResult { StatusCode = 406, Content = numberOfWeirdLinkTableFlags.ToString() };
                }
                else
                {
                    return SetNewConnection();
                }
            }

            // All other sources go on to the read-only question and get the flag count so they can
            // warn about the link table.
            return new JsonResult(new { LoadStep = "_AskReadOnly", numberOfWeirdLinkTableFlags });
        }

        /// <summary>
        /// Inspects the chosen link table and staging setup and decides whether the wizard needs an
        /// extra step; null means carry on normally. The flags add 1 when a one-row sample has
        /// rows, and 2 when the table has a Layer column while layering is off or the source is
        /// manual. If reading the sample fails, the count keeps whatever was added before the
        /// failure.
        /// </summary>
        private JsonResult? PerformLoggingConnectionTableCheck(out int numberOfWeirdLinkTableFlags)
        {
            numberOfWeirdLinkTableFlags = 0;

            if (DatabaseHelper.TableExists(DatabaseSettings.Test.Settings.Tables.Link, DatabaseSettings.Test.LoggingConnection))
            {
                try
                {
                    var tableSample = DatabaseHelper.GetSqlTable(DatabaseSettings.Test.Settings.Tables.Link, "*", null, 1, DatabaseSettings.Test.LoggingConnection);
                    numberOfWeirdLinkTableFlags += tableSample.Rows.Count > 0 ? 1 : 0;
                    numberOfWeirdLinkTableFlags += (!Settings.Default.Layering || DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Disabled) && tableSample.Columns.Contains("Layer") ? 2 : 0;
                }
                catch (Exception)
                {
                }
            }

            // The staging table is named after the data table plus _staging, or _STAGING for
            // Oracle. If it already exists and the product table has triggers, the staging step is
            // skipped.
            if (DatabaseSettings.Test.Settings.Data.Option.HasFlag(DataOption.PermissionStaging))
            {
                DatabaseSettings.Test.Settings.Tables.DataStaging = DatabaseSettings.Test.Settings.Tables.Data + (DatabaseSettings.Test.DataConnection.Sql.SqlFormat == DBaseType.Oracle ? "_STAGING" : "_staging");
                if (DatabaseHelper.TableExists(DatabaseSettings.Test.Settings.Tables.DataStaging, DatabaseSettings.Test.DataConnection)
                    && ProductTableHelper.ProductTableHasTriggers(DatabaseSettings.Test))
                {
                    return new JsonResult(new { LoadStep = "_AskReadOnly", numberOfWeirdLinkTableFlags });
                }

                return new JsonResult(new { LoadStep = "_AskPermissionStaging", numberOfWeirdLinkTableFlags });
            }

            // Views and API sources are marked not writeable and go to the local overwrite
            // question instead of the read-only one.
            if (DatabaseSettings.Test.Settings.Data.IsView || DatabaseSettings.Test.Settings.Data.RefreshMethod == DataRefreshMethod.Api)
            {
                DatabaseSettings.Test.Settings.Data.Writeable = false;
                return new JsonResult(new { LoadStep = "_AskLocalOverWriteMode", numberOfWeirdLinkTableFlags });
            }

            return null;
        }

        private ProductStagingStatusModel PermissionStagingStatusModel()
        {
            return new ProductStagingStatusModel(DatabaseSettings.Test);
        }

        /// <summary>
        /// Commits the wizard. Test becomes Default, so both names then refer to the same object.
        /// Local product tables are dropped and the products table cleared, the source-specific
        /// files are set up, settings are saved, and products and links are reloaded. On success
        /// the session is cleared and the client gets the login URL. Early error returns skip the
        /// session clear, though by then Default has already been replaced.
        /// </summary>
        private IActionResult SetNewConnection()
        {
            bool CachingReEnabled = false;

            try
            {
                EslDatabaseWatcher.Pause();
                EslFileWatcher.Pause();

                var namesLinksBeforeSettingBecameKnown = new List<EslLink>();

                // Ghost cleanup is needed only when the link table moves to another server or gets
                // a different name, compared case-insensitively.
                var changedLinkDatabase =
                    !DatabaseHelper.SameServer(DatabaseSettings.Default.LoggingConnection, DatabaseSettings.Test.LoggingConnection) ||
                    !string.Equals(DatabaseSettings.Default.Settings.Tables.Link, DatabaseSettings.Test.Settings.Tables.Link, StringComparison.OrdinalIgnoreCase);

                if (changedLinkDatabase)
                {
                    namesLinksBeforeSettingBecameKnown = LinkTableHelper.IndexedLinksByMac.Values.SelectMany(c => c).ToList();
                }

                DatabaseHelper.RemoveOldSSHKeyFilesIfNeeded();

                DatabaseSettings.Default = DatabaseSettings.Test;
                DatabaseHelper.ApplyConnectionSettings();

                // Products from the old source are cleared before any source-specific setup runs.
                ProductTableHelper.DeleteLocalTables();
                ProductTableHelper.ClearProductsTable();

                if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Csv)
                {
                    // CSV sources write the preview table into dbase.csv in the output folder.
                    // This relies on dataObject still holding the table from SubmitNewCSVTable.
                    Mivanix.EslControl.DatabaseHelper.CreateCSVFile(dataObject.Table, Path.Combine(Settings.Default.NormalizedOutputFolder, "dbase.csv"));
                }
                else if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Api)
                {
                    // API sources clear the cached download and reset the reload counter.
                    ApiCsvHelper.LatestDownload = null;
                    ApiCsvHelper.CurrentReloadCounter = -1;
                }
                else if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp && DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath != null)
                {
                    // An uploaded SFTP key file is moved into SSH/Data under the output folder,
                    // overwriting any file there, and the setting is pointed at the new path. A
                    // failure is logged and returned.
                    try
                    {
                        var targetFolder = Path.Combine(Settings.Default.NormalizedOutputFolder, "SSH", "Data");
                        var targetPath = Path.Combine(targetFolder, Path.GetFileName(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath));
                        if (!Directory.Exists(targetFolder))
                        {
                            Directory.CreateDirectory(targetFolder);
                        }

                        System.IO.File.Move(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath, targetPath, true);

                        DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath = targetPath;
                    }
                    catch (Exception e)
                    {
                        var message = "Finishing the SFTP with keyfile wizard failed, could not modify files on hard drive. Error: " + e.Message;
                        Mivanix.EslControl.EslController.LogException(message);
                        return BadRequest(message);
                    }
                }

                if (!ProductTableHelper.CheckDataConnection(out var error))
                {
                    return BadRequest("Connecting to product source failed: " + error);
                }

                // The second argument is true only for manual sources. The LoadOnlyLinked fallback
                // works the same way as in SaveSettings.
                if (LinkTableHelper.ReloadLinks(true, DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Disabled) is null &&
                    DatabaseSettings.Default.Settings.Data.Option == DataOption.LoadOnlyLinked)
                {
                    DatabaseSettings.Default.Settings.Data.Option &= ~DataOption.LoadOnlyLinked;
                    CachingReEnabled = true;
                }

                // Saved after the LoadOnlyLinked fallback, so the file on disk reflects it.
                ImportExportHelper.SaveDatabaseSettingsToFile();

                LinkTableHelper.ResetStagingAndTriggerCheck();
                ProductTableHelper.ResetStagingAndTriggerCheck();

                if (!DatabaseHelper.ReloadProductsAndLinks())
                {
                    if (DatabaseSettings.Default.Settings.Data.RefreshMethod != DataRefreshMethod.Disabled)
                    {
                        return BadRequest("Product data and links could not be reloaded.");
                    }
                }

                if (changedLinkDatabase)
                {
                    GhostLinkRemoval(namesLinksBeforeSettingBecameKnown);
                }

                LinkTableHelper.UpdateLinks(true);
            }
            finally
            {
                EslDatabaseWatcher.Resume(true);
                EslFileWatcher.Resume();
            }

            // Runs after the finally block, only on success. A dropped LoadOnlyLinked flag adds a
            // warning to the fresh session.
            ClearSessionForDatabaseChange(CachingReEnabled);
            return new JsonResult(new { LoadStep = Url.Action("Login", "Account") });
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitWriteLocalOverWriteMode(OverwriteLocalChanges localOverWriteMode)
        {
            // The chosen overwrite mode is stored, and the connection is then committed directly.
            DatabaseSettings.Test.Settings.OverwriteLocalChanges = localOverWriteMode;
            return SetNewConnection();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitWritePermission(bool permission)
        {
            // Read-only sources go to the local overwrite question first. Writeable sources
            // disable local overwrite and commit at once.
            DatabaseSettings.Test.Settings.Data.Writeable = permission;

            if (!permission)
            {
                return new JsonResult("_AskLocalOverWriteMode");
            }

            DatabaseSettings.Test.Settings.OverwriteLocalChanges = OverwriteLocalChanges.Disabled;
            return SetNewConnection();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult CreateStaging()
        {
            // A creation error is logged and turned into the _CreateStagingError step. Otherwise
            // CheckStagingTable checks the result, and its 404 maps to the same step.
            try
            {
                EslDatabaseWatcher.Pause();
                ProductTableHelper.CreateProductStagingTable(DatabaseSettings.Test, DatabaseSettings.Test.DataConnection);
            }
            catch (Exception ex)
            {
                Mivanix.EslControl.EslController.LogException("Product staging creation failed during database setup: " + ex);

                return new JsonResult("_CreateStagingError");
            }
            finally
            {
                EslDatabaseWatcher.Resume();
            }

            // On success this passes on whatever CheckStagingTriggers returns, usually the next
            // step name.
            var result = CheckStagingTable();

            if (result is NotFoundResult)
            {
                Mivanix.EslControl.EslController.LogException($"Product staging validation failed during database setup: table '{DatabaseSettings.Test.Settings.Tables.DataStaging}' is missing, unreadable, or does not match the product table.");
                return new JsonResult("_CreateStagingError");
            }

            return result;
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult CheckStagingTable()
        {
            try
            {
                EslDatabaseWatcher.Pause();
                // Uses the same naming rule as PerformLoggingConnectionTableCheck: the data table
                // plus _staging, or _STAGING for Oracle.
                var stagingName = DatabaseSettings.Test.Settings.Tables.Data + (DatabaseSettings.Test.DataConnection.Sql.SqlFormat == DBaseType.Oracle ? "_STAGING" : "_staging");
                var tablenames = GetTableList(DatabaseSettings.Test.DataConnection, false);
                if (tablenames.Contains(stagingName))
                {
                    var stagingTable = DatabaseHelper.GetSqlTable(stagingName, "*", null, -1, DatabaseSettings.Test.DataConnection);
                    var dataTable = DatabaseHelper.GetSqlTable(DatabaseSettings.Test.Settings.Tables.Data, "*", null, -1, DatabaseSettings.Test.DataConnection);
                    // The staging table must have the product columns in the same order plus one
                    // trailing column, which SkipLast(1) drops. For example, product (Id, Name)
                    // matches staging (Id, Name, X), but not (Name, Id, X).
                    var stagingHeaders = stagingTable.Columns.Cast<DataColumn>().SkipLast(1).Select(p => p.ColumnName);
                    var dataTableHeaders = dataTable.Columns.Cast<DataColumn>().Select(p => p.ColumnName);
                    if (stagingHeaders.SequenceEqual(dataTableHeaders))
                    {
                        // referred true means the triggers are only checked, not created.
                        return CheckStagingTriggers(referred: true);
                    }
                }
            }
            catch (Exception ex)
            {
                Mivanix.EslControl.EslController.LogException("Product staging validation failed during database setup: " + ex);
            }
            finally
            {
                EslDatabaseWatcher.Resume();
            }

            // A missing table, mismatched columns or any logged exception all end as 404.
            return new NotFoundResult();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult CheckStagingTriggers(bool referred = false)
        {
            // When called directly by the client, it first creates triggers from the staging
            // table's columns. When called from CheckStagingTable, it only checks.
            if (!referred)
            {
                ProductTableHelper.CreateProductTableTriggers(DatabaseSettings.Test.DataConnection, DatabaseSettings.Test, DatabaseHelper.GetSqlTable(DatabaseSettings.Test.Settings.Tables.DataStaging, "*", null, -1, DatabaseSettings.Test.DataConnection));
            }
            var CheckIfTriggerExists = PermissionStagingStatusModel();
            if (CheckIfTriggerExists == null || !CheckIfTriggerExists.ProductTriggersExist)
            {
                // Missing triggers give the error step when checking after staging creation, or
                // 404 when called directly.
                return referred ? new JsonResult("_CreateStagingTriggersError") : new NotFoundResult();
            }
            else if (CheckIfTriggerExists.ProductTriggersExist)
            {
                return new JsonResult("_AskReadOnly");
            }
            else
            {
                return BadRequest("Unknown error occurred while checking staging triggers");
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ConnectSFTP(Connection connection, bool requireCsvHeader = false, bool strictCsvValidation = false)
        {
            // When host key verification is on, the fingerprint format is checked before any
            // connection is made.
            if (connection.Ssh?.VerifyHostKey == true && !SftpHelper.IsValidHostKeyFingerprint(connection.Ssh.HostKeyFingerprint))
            {
                return BadRequest(Strings.SftpHostKeyFingerprintInvalid);
            }

            if (ModelState.IsValid)
            {
                try
                {
                    if (SftpHelper.TestConnection(connection, out var error))
                    {
                        // Test is reset only after the connection succeeds, so a failed attempt
                        // leaves the previous wizard state in place.
                        DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();

                        // SFTP sources get an Sql part, created if missing, with no dialect in
                        // either format field.
                        connection.Sql ??= new();
                        connection.Sql.SqlConnectionFormat = connection.Sql.SqlFormat = DBaseType.None;
                        DatabaseSettings.Test.DataConnection = connection;
                        DatabaseSettings.Test.Settings.Data.RefreshMethod = DataRefreshMethod.Sftp;
                        DatabaseSettings.Test.Settings.Data.RequireCsvHeader = requireCsvHeader;
                        DatabaseSettings.Test.Settings.Data.StrictCsvValidation = strictCsvValidation;
                        DatabaseSettings.Test.Settings.Data.Option = DataOption.None;

                        return new JsonResult("_FileSelection");
                    }

                    return BadRequest(error);
                }
                catch (Exception info)
                {
                    return BadRequest(info.Message);
                }
            }

            return BadRequest();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ConnectSQL(Connection model)
        {
            var error = "";

            // An empty InitPort field can't bind to a number. It is set to 0 and its model-state
            // entry removed, so that alone doesn't make the model invalid.
            if (model?.Sql != null && ModelState.TryGetValue("Sql.InitPort", out var initPort) && string.IsNullOrWhiteSpace(initPort.AttemptedValue))
            {
                model.Sql.InitPort = 0;
                ModelState.Remove("Sql.InitPort");
            }

            if (ModelState.IsValid)
            {
                if (model.Sql.SqlConnectionFormat != DBaseType.CSV_File)
                {
                    model.Sql.SqlFormat = model.Sql.SqlConnectionFormat;
                }

                try
                {
                    EslDatabaseWatcher.Pause();

                    if (DatabaseHelper.SqlTestConnection(model, out error))
                    {
                        DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();

                        // Resets the SSH part and fixes the schema before the connection is
                        // stored.
                        CleanUpDbSettingGhosts(model);

                        DatabaseSettings.Test.DataConnection = model;
                        // Replaces any preview from an earlier wizard run before table selection
                        // starts.
                        dataObject = new(null, null);

                        return new JsonResult("_TableSelection");
                    }
                }
                finally
                {
                    EslDatabaseWatcher.Resume();
                }
            }

            // Falls back to a generic message when the test gave no error text, including when
            // model state was invalid.
            return BadRequest(string.IsNullOrWhiteSpace(error) ? Strings.DatabaseConnectionTestFailed : error);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ConnectApiCsv(Connection model)
        {
            if (ModelState.IsValid)
            {
                // The cached download and reload counter are reset before testing, so the test
                // fetches fresh data.
                ApiCsvHelper.CurrentReloadCounter = -1;
                ApiCsvHelper.LatestDownload = null;

                if (ApiCsvHelper.TestConnection(model, out var result))
                {
                    DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();
                    DatabaseSettings.Test.DataConnection = model;
                    DatabaseSettings.Test.DataConnection.Sql = new();
                    DatabaseSettings.Test.DataConnection.Sql.SqlConnectionFormat = DatabaseSettings.Test.DataConnection.Sql.SqlFormat = DBaseType.None;
                    DatabaseSettings.Test.Settings.Data.RefreshMethod = DataRefreshMethod.Api;
                    DatabaseSettings.Test.Settings.Data.Option = DataOption.None;

                    // On success, the text returned by TestConnection is the CSV content. It is
                    // written as UTF-8 to a temp file and previewed like an upload. On failure the
                    // same variable holds the error text.
                    var tempPath = WriteWizardCsv(stream =>
                    {
                        using var writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024, leaveOpen: true);
                        writer.Write(result);
                    });
                    return ProcessUploadedCSVFile(tempPath, true);
                }

                return BadRequest(result);
            }

            // Invalid model state returns the validation errors themselves.
            return BadRequest(ModelState);
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult AddApiCsvHeaderRow(Connection model)
        {
            if (ModelState.IsValid)
            {
                // Re-renders the API connection form with the posted values. Invalid input gets a
                // blank form instead.
                return PartialView("ApiCsvConn", model);
            }
            else
            {
                return PartialView("ApiCsvConn", new Connection());
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult EditApiCsvConnection()
        {
            // Only an API source prefills the form; for any other source the view gets no model.
            if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Api)
            {
                return View("EditApiCsvConn", DatabaseSettings.Default.DataConnection);
            }
            else
            {
                return View("EditApiCsvConn");
            }
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult TestEditedApiCsv(Connection model)
        {
            if (ModelState.IsValid)
            {
                ApiCsvHelper.CurrentReloadCounter = -1;
                ApiCsvHelper.LatestDownload = null;

                if (ApiCsvHelper.TestConnection(model, out var result))
                {
                    // The fresh download is pushed as a full replacement through the upload
                    // service. Only when it reports OK are the new API settings stored in Default
                    // and saved, so a failing endpoint never replaces the working one.
                    var uploadResponse = _productsCsvUploadService.UploadReplacement(new[] { result });
                    if (uploadResponse.Result.Contains("OK"))
                    {
                        DatabaseSettings.Default.DataConnection.ApiCsv = model.ApiCsv;
                        ImportExportHelper.SaveDatabaseSettingsToFile();

                        return Json(Ok());
                    }
                    else
                    {
                        return BadRequest(uploadResponse.Result);
                    }
                }

                return BadRequest("Server was unreachable");
            }

            return BadRequest("Something was wrong with your model");
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ConnectManualCMS(Connection connection)
        {
            if (ModelState.IsValid)
            {
                // Manual sources are refused with status 406 when layering is enabled.
                if (Settings.Default.Layering)
                {
                    return new ContentResult { StatusCode = 406 };
                }

                try
                {
                    DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();
                    DatabaseSettings.Test.DataConnection.Sql.SqlFormat = DatabaseSettings.Test.DataConnection.Sql.SqlConnectionFormat = DBaseType.None;
                    // Disabled marks a manual source with no automatic refresh. Later steps use
                    // this value to skip reloads and the read-only question.
                    DatabaseSettings.Test.Settings.Data.RefreshMethod = DataRefreshMethod.Disabled;
                    DatabaseSettings.Test.Settings.Data.Option = DataOption.None;

                    return new JsonResult("_AskGeneratedTables");
                }
                catch (Exception ex)
                {
                    return BadRequest(ex.Message);
                }
            }

            return BadRequest();
        }

        [Permissions(Permission.ChangeDatebaseSettings, Permission.AccessServer)]
        [HttpGet]
        public IActionResult PreviewSQLTable(string tableName, string Servername, string Database)
        {
            try
            {
                EslDatabaseWatcher.Pause();
                EslFileWatcher.Pause();
                // The preview is read through the Test connection and stored in dataObject, so
                // SubmitNewSQLTable can resolve the chosen column indices.
                dataObject = new(tableName, DatabaseSettings.Test);

                return PartialView("_TablePreview", dataObject);
            }
            finally
            {
                EslDatabaseWatcher.Resume();
                EslFileWatcher.Resume();
            }
        }

        [Permissions(Permission.AccessLogging)]
        [HttpGet]
        public IActionResult Logging()
        {
            // The session "user" bytes are decoded as the user name. Without them, the view shows
            // no edit rights and no current settings.
            this.HttpContext.Session.TryGetValue("user", out var bytes);

            var viewModel = new AdvancedHelper.LogSettings
            {
                //Don't allow editing logging settings by default, only allow if this is the case
                HasLogSettingsEditPermission = false
            };

            if (bytes != null && bytes.Length > 0)
            {
                var username = System.Text.Encoding.Default.GetString(bytes);
                var userRole = PermissionHelper.GetUserRole(username);
                viewModel.HasLogSettingsEditPermission = PermissionHelper.HasPermissions(userRole, Permission.AccessLogSettings);
                viewModel.LogExceptions = Settings.Default.LogExceptions;
                viewModel.LogMessages = Settings.Default.LogMessages;
                viewModel.MaxLogRecords = Settings.Default.MaxLogRecords;
                // CleanUpOptions is a bit set: 1 means delete log tables and 2 means delete status
                // tables, the same bits SaveLogSettings writes. A value of 3 checks both boxes.
                viewModel.DeleteStatusTables = ((int)Settings.Default.CleanUpOptions & 2) != 0;
                viewModel.DeleteLogTables = ((int)Settings.Default.CleanUpOptions & 1) != 0;
            }

            return View("Logging", viewModel);
        }

        [Permissions(Permission.AccessLogging)]
        [HttpGet]
        public IActionResult GetPagination(string paginationController, string logName)
        {
            PaginationModel paginationModel;
            var logRequestName = "DefaultPaginationRequest";
            // Unknown log names, hidden logs and logs with no column list all get the
            // DefaultPaginationRequest handler. Only a visible log with columns uses
            // <logName>PaginationRequest, which matches the actions below.
            if (Enum.TryParse(typeof(LogTableHelper.LoggingTables), logName, out var result))
            {
                if (!LogTableHelper.IsLogTableVisible((LogTableHelper.LoggingTables)result))
                {
                    paginationModel = new PaginationModel(new PaginationRequestModel(null, 0, 0, true, -1, "", paginationController, logRequestName, "", ""));
                    return PartialView("Pagination/_PaginationWrapper", paginationModel);
                }

                string[] columns = null;
                logRequestName = logName + "PaginationRequest";
                switch ((LogTableHelper.LoggingTables)result)
                {
                    case LogTableHelper.LoggingTables.EventLog:
                        {
                            columns = LogTableHelper.EventLogColumns;
                            break;
                        }
                    case LogTableHelper.LoggingTables.ChangeLog:
                        {
                            columns = LogTableHelper.ChangeLogColumns;
                            break;
                        }
                    case LogTableHelper.LoggingTables.LogMessages:
                        {
                            columns = LogTableHelper.LogMessageColumns;
                            break;
                        }
                    case LogTableHelper.LoggingTables.LabelStatus:
                        {
                            columns = LabelStatusHelper.LabelStatusColumns.ToArray();
                            break;
                        }
                    case LogTableHelper.LoggingTables.BaseStationStatus:
                        {
                            columns = BaseStationTableHelper.BaseStationColumns;
                            break;
                        }
                    case LogTableHelper.LoggingTables.Images:
                        {
                            columns = ImageTableHelper.ImagesColumns;
                            break;
                        }
                    case LogTableHelper.LoggingTables.EslKeys:
                        {
                            columns = LogTableHelper.EslKeysLogColumns;
                            break;
                        }
                }

                if (columns == null)
                {
                    paginationModel = new PaginationModel(new PaginationRequestModel(null, 0, 0, true, -1, "", paginationController, "DefaultPaginationRequest", "", ""));
                }
                else
                {
                    paginationModel = new PaginationModel(columns, new PaginationRequestModel(null, 0, 0, true, -1, "", paginationController, logRequestName, "", ""));
                }

                // Log tables with an ID column are sorted descending by default
                if (columns != null && columns.Contains("ID") &&
                    logName.Contains("log", StringComparison.InvariantCultureIgnoreCase))
                {
                    // For example, EventLog and ChangeLog start descending when they have an ID
                    // column. LabelStatus has no "log" in its name and stays ascending.
                    paginationModel.SortAscending = false;
                }
            }
            else
            {
                paginationModel = new PaginationModel(new PaginationRequestModel(null, 0, 0, true, -1, "", paginationController, logRequestName, "", ""));
            }

            return PartialView("Pagination/_PaginationWrapper", paginationModel);
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EventLogPaginationRequest([FromBody] PaginationRequestModel request)
        {
            // Each log has its own endpoint named as GetPagination builds it. All of them delegate
            // to GetRequestedLog with the table name.
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.EventLog));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ChangeLogPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.ChangeLog));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult LogMessagesPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.LogMessages));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult LabelStatusPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.LabelStatus));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult BaseStationStatusPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.BaseStationStatus));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ImagesPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.Images));
        }

        [Permissions(Permission.AccessLogging)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EslKeysPaginationRequest([FromBody] PaginationRequestModel request)
        {
            return GetRequestedLog(request, nameof(LogTableHelper.LoggingTables.EslKeys));
        }

        private IActionResult GetRequestedLog(PaginationRequestModel request, string logName)
        {
            // Hidden logs answer 404. A name that doesn't parse leaves loggingTable at the enum's
            // default value and is still passed to GetLog.
            if (Enum.TryParse(logName, true, out LogTableHelper.LoggingTables loggingTable) && !LogTableHelper.IsLogTableVisible(loggingTable))
            {
                return NotFound();
            }

            //Load the requested page; this does most of the lifting
            if (request != null)
            {
                var newCurrentPage = request.CurrentPage;
                var newItemsPerPage = request.ItemsPerPage;
                // ChangeLog gets 1 as the second argument. ChangeLog, LabelStatus and
                // BaseStationStatus get true as the third. GetLog can adjust the page and page
                // size through the ref arguments.
                var tableData = LogTableHelper.GetLog(
                        logName,
                        loggingTable == LogTableHelper.LoggingTables.ChangeLog ? 1 : 0,
                        loggingTable is LogTableHelper.LoggingTables.ChangeLog or LogTableHelper.LoggingTables.LabelStatus or LogTableHelper.LoggingTables.BaseStationStatus,
                        ref newCurrentPage,
                        ref newItemsPerPage,
                        out var nItems,
                        out var nPages,
                        request.SearchTerm,
                        request.SearchColumn,
                        request.SortColumn,
                        request.SortAscending);

                var data = new List<object[]>();
                if (tableData != null)
                {
                    foreach (DataRow row in tableData.Rows)
                    {
                        data.Add(row.ItemArray);
                    }
                }

                //These are needed because they may have changed if there were no records to display.
                request.CurrentPage = newCurrentPage;
                request.ItemsPerPage = newItemsPerPage;

                // Column names are null when GetLog returned no table, and the row list is then
                // empty.
                var model = new PaginationModel(request, tableData?.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray(), data, nItems, nPages);

                return PartialView("Pagination/_PaginationTableContents", model);
            }

            // A body that fails to bind arrives as null and gets a 400 naming the log.
            return BadRequest("A request for log " + logName + " came in without parameters.");
        }

        [Permissions(Permission.AccessLogSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SaveLogSettings(bool logExceptions, bool logMessages, decimal maxLogRecords, bool deleteLogTables, bool deleteStatusTables)
        {
            // The exception and message logging flags are set in both Settings and Config.
            Settings.Default.LogExceptions = Config.LogExceptions = logExceptions;
            Settings.Default.LogMessages = Config.LogMessages = logMessages;
            Settings.Default.MaxLogRecords = maxLogRecords;
            Settings.Default.CleanUpOptions = 0;
            // The cleanup bits add up; for example, both boxes checked gives 1 + 2 = 3.
            Settings.Default.CleanUpOptions += (deleteLogTables) ? 1 : 0;
            Settings.Default.CleanUpOptions += (deleteStatusTables) ? 2 : 0;
            // Any cleanup choice schedules cleanup for the next startup. Clearing both boxes
            // leaves an earlier CleanUpOnNextStartup flag as it was.
            if (Settings.Default.CleanUpOptions != 0)
            {
                Settings.Default.CleanUpOnNextStartup = true;
            }

            SettingsManager.Save();

            return Json(Ok());
        }

        [HttpGet]
        [Permissions(Permission.ViewDatabaseSynchronization)]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public IActionResult GetSynchronizationDetails()
        {
            // A schedule counts only when one exists and the refresh method isn't Disabled.
            var refreshSchedule = DatabaseSettings.Default?.Settings?.Data;
            var schedule = refreshSchedule?.RefreshSchedule;

            var hasSchedule = schedule != null &&
                              refreshSchedule.RefreshMethod != DataRefreshMethod.Disabled;
            var nextUpdateTime = EslDatabaseWatcher.TimeToUpdate;

            // TimeToUpdate is in Unix seconds and is treated as unset when negative. For example,
            // a next update at 1000 with the time now at 940 gives 60. A past time gives a
            // negative value, which is reported as 0 remaining and as a sync in progress.
            var secondsUntilRefresh = nextUpdateTime >= 0
                ? nextUpdateTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                : 0;

            // Without an active schedule, every field except hasRefreshSchedule is null or false.
            return Json(new
            {
                hasRefreshSchedule = hasSchedule,
                refreshScheduleIntervalSeconds = hasSchedule ? schedule.Interval.TotalSeconds : (double?)null,
                nextDatabaseSynchronizationUtc = hasSchedule && nextUpdateTime >= 0 ? DateTimeOffset.FromUnixTimeSeconds(nextUpdateTime) : (DateTimeOffset?)null,
                timeUntilNextDatabaseSynchronizationSeconds = hasSchedule && nextUpdateTime >= 0 ? Math.Max(0, secondsUntilRefresh) : (long?)null,
                productDatabaseSyncInProgress = hasSchedule && (ProductTableHelper.Synchronizing || nextUpdateTime > -1 && secondsUntilRefresh < 0),
                databaseConnectionPaused = hasSchedule && DatabaseHelper.Paused
            });
        }

        [HttpPost]
        [Permissions(Permission.AccessServer)]
        [ValidateAntiForgeryToken]
        public IActionResult ReloadProductData()
        {
            try
            {
                // Runs one sync right away. For SFTP, a rejected import is reported with status
                // 200 and its message, while a failed connection returns 400 with the last error
                // or a generic hint.
                EslDatabaseWatcher.PerformSyncOnce();

                if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp &&
                    SftpHelper.LastImportRejected)
                {
                    return Ok(new
                    {
                        message = SftpHelper.LastImportError
                    });
                }

                if (DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Sftp &&
                    !ProductTableHelper.DataConnectionOK)
                {
                    var message = SftpHelper.LastImportError ??
                                "SFTP CSV sync did not complete. Check the SFTP connection and configured CSV path.";
                    Mivanix.EslControl.EslController.LogException("Manual product reload failed: " + message);
                    return BadRequest(message);
                }

                return Ok("Database synced");
            }
            catch (Exception e)
            {
                return BadRequest("Error occurred on reloading product data: " + e.Message);
            }
        }

        [HttpPost]
        [Permissions(Permission.AccessServer)]
        [ValidateAntiForgeryToken]
        public IActionResult ReloadConnection()
        {
            var issues = new List<string>();

            try
            {
                // Re-reads the saved settings file into Test. Any read or parse failure adds a
                // message and stops before Default is touched.
                using var reader = new System.IO.StreamReader(DatabaseSettings.FilePath);
                var settings = reader.ReadToEnd();

                try
                {
                    DatabaseSettings.Test = DatabaseSettings.FromJson(settings);
                }
                catch
                {
                    Mivanix.EslControl.EslController.LogException("Reload connection: could not parse existing JSON config file");
                    issues.Add("Could not parse existing JSON config file, falling back to current connection");
                }
            }
            catch (FileNotFoundException)
            {
                issues.Add("No config file found on disk");
            }
            catch (DirectoryNotFoundException)
            {
                issues.Add("No settings folder found on disk");
            }
            catch (IOException)
            {
                issues.Add("No access to file system");
            }
            catch (Exception)
            {
                issues.Add("Generic error during config file access");
            }

            if (issues.Count > 0)
            {
                return BadRequest("Reloading the connection from the config file failed: " + string.Join(", ", issues));
            }

            // Test and Default become the same object, and the connection is then reapplied the
            // same way as after a commit.
            DatabaseSettings.Default = DatabaseSettings.Test;

            return ReapplyConnection();
        }

        [HttpPost]
        [Permissions(Permission.AccessServer)]
        [ValidateAntiForgeryToken]
        public IActionResult ReapplyConnection()
        {
            bool permissionIssues = false;

            try
            {
                EslDatabaseWatcher.Pause();
                EslFileWatcher.Pause();

                // All currently known links are saved so GhostLinkRemoval can clear the labels
                // whose link disappears after the reload.
                var namesLinksBeforeSettingBecameKnown = LinkTableHelper.IndexedLinksByMac.Values.SelectMany(c => c).ToList();

                if (!ProductTableHelper.CheckDataConnection(out var error))
                {
                    return BadRequest("Connecting to product source failed: " + error);
                }

                // The logging connection is checked too, because status tables and logging
                // recovery below depend on it.
                if (!LogTableHelper.CheckLoggingConnection(out error))
                {
                    return BadRequest("Connecting to logging connection failed: " + error);
                }

                DatabaseHelper.ReadStatusTables();

                LogTableHelper.CompleteLoggingRecovery();

                // ReloadLinks runs here only when Option is exactly LoadOnlyLinked. If it returns
                // null, that flag is removed and a warning is returned.
                if (DatabaseSettings.Default.Settings.Data.Option == DataOption.LoadOnlyLinked && LinkTableHelper.ReloadLinks(true) is null)
                {
                    DatabaseSettings.Default.Settings.Data.Option &= ~DataOption.LoadOnlyLinked;
                    permissionIssues = true;
                }

                LinkTableHelper.ResetStagingAndTriggerCheck();
                ProductTableHelper.ResetStagingAndTriggerCheck();

                if (!DatabaseHelper.ReloadProductsAndLinks())
                {
                    if (DatabaseSettings.Default.Settings.Data.RefreshMethod != DataRefreshMethod.Disabled)
                    {
                        return BadRequest("Product data and links could not be reloaded.");
                    }
                }

                GhostLinkRemoval(namesLinksBeforeSettingBecameKnown);
            }
            finally
            {
                EslDatabaseWatcher.Resume(true);
                EslFileWatcher.Resume();
                // The session is cleared on every exit path, including errors, because the call
                // sits in finally.
                ClearSessionForDatabaseChange(false);
            }

            if (permissionIssues)
            {
                return BadRequest("Database connection restored, but read/write access to the link table on the system table connection was not allowed. Load Only Linked has been disabled to prevent an empty product table");
            }

            return Ok("Database connection restored, links and products have been reloaded. Please log in again.");
        }

        private void ClearSessionForDatabaseChange(bool cachingReEnabled = false)
        {
            // Clearing the session removes the stored user. The logout reason and the optional
            // caching warning are left for the next page to read.
            HttpContext.Session.Clear();
            HttpContext.Session.SetString("logoutReason", "databaseChanged");

            if (cachingReEnabled)
            {
                HttpContext.Session.SetString("databaseChangeWarning", "cachingReEnabled");
            }
        }

        [HttpGet]
        [Permissions(Permission.AccessServer)]
        public IActionResult StagingNTriggerStatus()
        {
            // The cached check results are reset first, so the view model reflects the current
            // state.
            LinkTableHelper.ResetStagingAndTriggerCheck();
            ProductTableHelper.ResetStagingAndTriggerCheck();

            return View(new StagingAndTriggerStatusModel(DatabaseSettings.Default));
        }

        [HttpGet]
        [Permissions(Permission.AccessServer)]
        public IActionResult SftpServersStatus()
        {
            return View("~/Views/Database/SftpServersStatusViews/SftpServersStatus.cshtml", new SftpServersStatusModel(DatabaseSettings.Default));
        }

        [HttpGet]
        [Permissions(Permission.AccessServer)]
        public IActionResult SpecificServerStatus(string source)
        {
            // Unknown sources return 400 naming the source.
            return source switch
            {
                "data" => PartialView("~/Views/Database/SftpServersStatusViews/_SftpDataServerStatus.cshtml", new DataSftpServerConnectionTest(DatabaseSettings.Default)),
                "template" => PartialView("~/Views/Database/SftpServersStatusViews/_SftpTemplateServerStatus.cshtml", new TemplateSftpServerConnectionTest(DatabaseSettings.Default.TemplateConnection)),
                "backup" => PartialView("~/Views/Database/SftpServersStatusViews/_SftpBackupServerStatus.cshtml", new BackupSftpServerConnectionTest(DatabaseSettings.Default.BackupConnection)),
                _ => (IActionResult)BadRequest("Unknown type " + source + " requested"),
            };
        }

        [HttpGet]
        [Permissions(Permission.AccessServer)]
        public IActionResult EditSftpCredentials(string source, bool keyFileMissing)
        {
            // Only the data, template and backup connections can be edited. Any other source
            // yields null and a 400.
            var connection = source switch
            {
                "data" => DatabaseSettings.Default.DataConnection,
                "template" => DatabaseSettings.Default.TemplateConnection,
                "backup" => DatabaseSettings.Default.BackupConnection,
                _ => null
            };

            if (connection == null)
            {
                return BadRequest("Unknown SFTP connection " + source + " requested");
            }

            ViewData["KeyFileMissing"] = keyFileMissing;
            ViewData["Source"] = source;

            return View("~/Views/Database/SftpServersStatusViews/EditSftpLogin.cshtml", connection);
        }

        [HttpPost]
        [Permissions(Permission.AccessServer)]
        [ValidateAntiForgeryToken]
        public IActionResult EditSftpCredentials(Connection connection, string source, bool keyFileMissing, bool passwordEdited)
        {
            // When host key verification is on, the fingerprint format is checked before anything
            // else.
            if (connection.Ssh?.VerifyHostKey == true && !SftpHelper.IsValidHostKeyFingerprint(connection.Ssh.HostKeyFingerprint))
            {
                return BadRequest(Strings.SftpHostKeyFingerprintInvalid);
            }

            var storedConnection = source switch
            {
                "data" => DatabaseSettings.Default.DataConnection,
                "template" => DatabaseSettings.Default.TemplateConnection,
                "backup" => DatabaseSettings.Default.BackupConnection,
                _ => null
            };

            if (storedConnection == null)
            {
                return BadRequest("Unknown SFTP connection " + source + " requested");
            }

            // Repairing a key file and changing the password in the same request is refused. With
            // bool operands, & acts as a logical and.
            if (keyFileMissing & passwordEdited)
            {
                return BadRequest("Request infers it intends to repair a missing keyfile AND override existing access security, instead of either.");
            }

            if (ModelState.IsValid)
            {
                // Test is replaced by an object holding only the posted connection, so the
                // credentials can be tested without touching Default. Any unfinished wizard state
                // in Test is lost.
                DatabaseSettings.Test = new() { DataConnection = connection };

                // User is either replacing his keyfile, perhaps repairing a lost one, or he is updating the password, the server, or the username.
                // Constellation of these influences keyfile for above said operations, as we can never trust the user has access to the original.
                // We can however trust what he embedded in his modelstate.

                if (keyFileMissing) // Repair a missing keyfile
                {
                    // A key repair keeps the stored key mode and both passwords, and takes only
                    // the new key file path from the form.
                    DatabaseSettings.Test.DataConnection.Ssh.UseKeyFile = storedConnection.Ssh.UseKeyFile;
                    DatabaseSettings.Test.DataConnection.Ssh.Password = storedConnection.Ssh.Password;
                    DatabaseSettings.Test.DataConnection.Ssh.KeyFilePassword = storedConnection.Ssh.KeyFilePassword;
                }

                if (!keyFileMissing && !passwordEdited) // Server or username was updated
                {
                    // Edits to the server or user name keep every stored secret, including the key
                    // file path.
                    DatabaseSettings.Test.DataConnection.Ssh.UseKeyFile = storedConnection.Ssh.UseKeyFile;
                    DatabaseSettings.Test.DataConnection.Ssh.Password = storedConnection.Ssh.Password;
                    DatabaseSettings.Test.DataConnection.Ssh.KeyFilePassword = storedConnection.Ssh.KeyFilePassword;
                    DatabaseSettings.Test.DataConnection.Ssh.KeyFilePath = storedConnection.Ssh.KeyFilePath;
                }

                try
                {
                    if (SftpHelper.TestConnection(DatabaseSettings.Test.DataConnection, out var error))
                    {
                        if (passwordEdited)
                        {
                            // A password change deletes the old key file, ignoring any errors.
                            if (!string.IsNullOrWhiteSpace(storedConnection.Ssh?.KeyFilePath))
                            {
                                try
                                {
                                    System.IO.File.Delete(storedConnection.Ssh.KeyFilePath);
                                }
                                catch (Exception) { }
                            }
                        }

                        switch (source)
                        {
                            case "data":
                                // The tested SSH settings replace the stored ones for this source.
                                // A new key file from a repair or password change is moved into
                                // the SSH folder under the output folder, and the path is updated.
                                DatabaseSettings.Default.DataConnection.Ssh = DatabaseSettings.Test.DataConnection.Ssh;

                                if (!string.IsNullOrWhiteSpace(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath) && (keyFileMissing | passwordEdited))
                                {
                                    try
                                    {
                                        var targetFolder = Path.Combine(Settings.Default.NormalizedOutputFolder, "SSH", "Data");
                                        var targetPath = Path.Combine(targetFolder, Path.GetFileName(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath));
                                        if (!Directory.Exists(targetFolder))
                                        {
                                            Directory.CreateDirectory(targetFolder);
                                        }

                                        System.IO.File.Move(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath, targetPath, true);

                                        DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath = targetPath;
                                    }
                                    catch (Exception e)
                                    {
                                        var message = "Moving the newly uploaded Data Connection keyfile to its end location failed, could not modify files on hard drive. Error: " + e.Message;
                                        Mivanix.EslControl.EslController.LogException(message);
                                        return BadRequest(message);
                                    }
                                }

                                break;
                            case "template":
                                DatabaseSettings.Default.TemplateConnection.Ssh = DatabaseSettings.Test.DataConnection.Ssh;

                                if (!string.IsNullOrWhiteSpace(DatabaseSettings.Default.TemplateConnection.Ssh.KeyFilePath) && (keyFileMissing | passwordEdited))
                                {
                                    try
                                    {
                                        var targetFolder = Path.Combine(Settings.Default.NormalizedOutputFolder, "SSH", "Templates");
                                        var targetPath = Path.Combine(targetFolder, Path.GetFileName(DatabaseSettings.Default.TemplateConnection.Ssh.KeyFilePath));
                                        if (!Directory.Exists(targetFolder))
                                        {
                                            Directory.CreateDirectory(targetFolder);
                                        }

                                        System.IO.File.Move(DatabaseSettings.Default.TemplateConnection.Ssh.KeyFilePath, targetPath, true);

                                        DatabaseSettings.Default.TemplateConnection.Ssh.KeyFilePath = targetPath;
                                    }
                                    catch (Exception e)
                                    {
                                        var message = "Moving the newly uploaded Templates Connection keyfile to its end location failed, could not modify files on hard drive. Error: " + e.Message;
                                        Mivanix.EslControl.EslController.LogException(message);
                                        return BadRequest(message);
                                    }
                                }

                                break;
                            case "backup":
                                DatabaseSettings.Default.BackupConnection.Ssh = DatabaseSettings.Test.DataConnection.Ssh;

                                if (!string.IsNullOrWhiteSpace(DatabaseSettings.Default.BackupConnection.Ssh.KeyFilePath) && (keyFileMissing | passwordEdited))
                                {
                                    try
                                    {
                                        var targetFolder = Path.Combine(Settings.Default.NormalizedOutputFolder, "SSH", "Templates");
                                        var targetPath = Path.Combine(targetFolder, Path.GetFileName(DatabaseSettings.Default.BackupConnection.Ssh.KeyFilePath));
                                        if (!Directory.Exists(targetFolder))
                                        {
                                            Directory.CreateDirectory(targetFolder);
                                        }

                                        System.IO.File.Move(DatabaseSettings.Default.BackupConnection.Ssh.KeyFilePath, targetPath, true);

                                        DatabaseSettings.Default.BackupConnection.Ssh.KeyFilePath = targetPath;
                                    }
                                    catch (Exception e)
                                    {
                                        var message = "Moving the newly uploaded Backup Connection keyfile to its end location failed, could not modify files on hard drive. Error: " + e.Message;
                                        Mivanix.EslControl.EslController.LogException(message);
                                        return BadRequest(message);
                                    }
                                }
                                break;
                            default:
                                Mivanix.EslControl.EslController.LogException("EditSftpCredentials; reached default in switch");
                                return BadRequest("Something went wrong on the server. Reached 'default' in switch statement while repairing broken SFTP connection");
                        }

                        // Both the database settings file and the general settings are saved.
                        ImportExportHelper.SaveDatabaseSettingsToFile();
                        SettingsManager.Save();

                        if (source.Equals("data"))
                        {
                            // The data connection answers 202 and the others answer 200.
                            return Accepted();
                        }

                        return Ok();
                    }

                    // After a failed test, a newly uploaded key file (one whose path differs from
                    // the stored one) is deleted, ignoring errors.
                    if (!string.IsNullOrWhiteSpace(DatabaseSettings.Test.DataConnection.Ssh.KeyFilePath) &&
                        DatabaseSettings.Test.DataConnection.Ssh.KeyFilePath != storedConnection.Ssh?.KeyFilePath)
                    {
                        try
                        {
                            System.IO.File.Delete(DatabaseSettings.Test.DataConnection.Ssh.KeyFilePath);
                        }
                        catch (Exception) { }
                    }

                    return BadRequest(error);
                }
                catch (Exception ex)
                {
                    // Exceptions from the test or from saving become a 400 with their message.
                    return BadRequest(ex.Message);
                }
            }

            return BadRequest();
        }

        /// <summary>
        /// Without SSH, the SSH part is reset to a fresh object. The schema is filled with the
        /// provider default when the format requires one and it is blank, and cleared when the
        /// format has no schemas.
        /// </summary>
        private static void CleanUpDbSettingGhosts(Connection model)
        {
            if (model.Sql.ConnectionMethod == ConnectionMethod.NoSSH)
            {
                model.Ssh = new Ssh();
            }

            if (DatabaseHelper.RequiresSchema(model.Sql.SqlFormat) && String.IsNullOrWhiteSpace(model.Sql.Schema))
            {
                model.Sql.Schema = DatabaseHelper.DefaultSchema(model);
            }
            else if (!DatabaseHelper.RequiresSchema(model.Sql.SqlFormat))
            {
                model.Sql.Schema = null;
            }
        }

        /// <summary>
        /// For each link known before a change whose MAC is no longer in the reloaded index, the
        /// label's ghost entry is removed from the image updater list. It must run after the links
        /// are reloaded, or every old link would still be found.
        /// </summary>
        private static void GhostLinkRemoval(List<EslLink> BackupOfKnownLinks)
        {
            foreach (var link in BackupOfKnownLinks)
            {
                if (!LinkTableHelper.IndexedLinksByMac.ContainsKey(link.MAC.Int64))
                {
                    Mivanix.EslControl.EslImageUpdater.EslList.RemoveGhost(link.MAC);
                }
            }
        }
    }
}
