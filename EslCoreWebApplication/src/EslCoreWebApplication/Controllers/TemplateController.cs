/*
 * Serves the pages and JSON endpoints for managing display templates. It lists and previews
 * templates per display type, uploads template files, and edits their conditions, order and
 * enabled state. It also changes template-wide settings and imports or exports templates as zip
 * archives. An SFTP wizard spans several requests: ConnectSFTP tests a connection and parks it in
 * the static DatabaseSettings.Test slot, and SftpRequestFolder browses folders through that slot.
 * CompleteSFTPSetup then copies the slot into DatabaseSettings.Default, saves it and starts the
 * auto-fetch timer, so these calls must come in that order. Most write actions answer Json(Ok())
 * on success and BadRequest with a message on failure.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Antiforgery;
using Mivanix.EslControl;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.General;
using static Mivanix.EslControl.TemplateHelper;
using Renci.SshNet.Sftp;
using static Mivanix.EslControl.SftpHelper;
using System.Data;
using Mivanix.EslControl.Properties;
using Properties = Mivanix.EslControl.Properties;
using System.IO.Compression;

namespace EslCoreWebApplication.Controllers
{
	public class TemplateController : Controller
	{
		[Permissions(Permission.DisplayTemplates)]
		public IActionResult Index()
		{
            // Check for permissions
            HttpContext.Session.TryGetValue("user", out byte[] user);
			// Edit permission starts false, so a request without a session user gets a read-only
			// page. The currency, unlinked id and default-image values are filled only when a user
			// is present; otherwise they keep their defaults.
			TemplateSettings settings = new() { HasTemplateSettingsEditPermissions = false };

			if (user != null && user.Length > 0)
			{
				// The session holds the username as bytes, decoded here with the platform default
				// encoding, which must match the encoding used when it was stored.
				string username = System.Text.Encoding.Default.GetString(user);
				DataRow row = PermissionHelper.GetUserRole(username);
				settings.HasTemplateSettingsEditPermissions = PermissionHelper.HasPermissions(row, Permission.EditTemplatesSettings);
				settings.CurrencySymbol = Properties.Settings.Default.CurrencySymbol;
				settings.UnlinkedId = Properties.Settings.Default.UnlinkedId;
				settings.ShowDefaultImageAfterUnlink = Properties.Settings.Default.DefaultImageOnUnlink;
			}

			return View("index", settings);
		}
		#region TemplateSettings
		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult SaveTemplateSettings(string currencySymbol, string unlinkedId, bool showDefaultImageOnUnlink)
		{
			// Only a changed currency symbol or unlinked id sets this flag and so triggers the
			// link refresh below; changing just the default-image option saves without one.
			bool templatesChanged = false;
			if (Properties.Settings.Default.CurrencySymbol != currencySymbol)
			{
				Properties.Settings.Default.CurrencySymbol = currencySymbol;
				templatesChanged = true;
			}

			// A missing form value arrives as null; turning it into "" lets it compare equal to a
			// stored empty id instead of counting as a change.
			unlinkedId ??= "";
			if (Properties.Settings.Default.UnlinkedId != unlinkedId)
			{
				Properties.Settings.Default.UnlinkedId = unlinkedId;
				templatesChanged = true;
			}

            Properties.Settings.Default.DefaultImageOnUnlink = showDefaultImageOnUnlink;

            SettingsManager.Save();
			if (templatesChanged)
			{
				// Runs after SettingsManager.Save, so the refresh works from the new values.
				LinkTableHelper.UpdateLinks(true);
			}
			return Json(Ok());
		}
		#endregion
		#region ImportExportTemplates
		[Permissions(Permission.ImportExportTemplates)]
        [HttpGet]
		public IActionResult ImportExportTemplates()
		{
			return View("ImportExportTemplates");
		}

		[Permissions(Permission.ImportExportTemplates)]
        [HttpGet]
		public IActionResult SetSFTPConnection()
		{
			// On first visit an empty connection with an Ssh object is created so the form can
			// bind the nested SSH fields; it is kept in DatabaseSettings.Default for later
			// requests.
			if (DatabaseSettings.Default.TemplateConnection == null)
			{
				DatabaseSettings.Default.TemplateConnection = new Mivanix.EslControl.Connection();
				DatabaseSettings.Default.TemplateConnection.Ssh = new Ssh();
			}
			return View("SFTPConn", DatabaseSettings.Default.TemplateConnection);
		}
		#endregion
		#region Preview

		[Permissions(Permission.DisplayTemplates)]
        [HttpGet]
		public IActionResult GetTypeGroups()
		{
			return new JsonResult(DisplayVariant.VariantList());
		}

		[Permissions(Permission.DisplayTemplates)]
        [HttpGet]
		public IActionResult Preview(string type)
		{
			// An anonymous type cannot be named, so a one-element array fixes the list's element
			// type (image bytes, enabled flag, template) and Clear empties it again.
			var images = new[] { new { Image = Array.Empty<byte>(), Enabled = false, Template = new EslTemplate() } }.ToList();
			images.Clear();

			// The type string is looked up by its position in VariantList, so VariantList and List
			// must hold the variants in the same order.
			DisplayVariant displayVariant = DisplayVariant.List.ElementAt(DisplayVariant.VariantList().IndexOf(type));

			foreach ((EslTemplate template, bool enabled) in Mivanix.EslControl.Template.InitTemplateSelector())
			{

				// Each panel of a template comes on its own; its first variant letter decides whether
				// it belongs to the requested display type, and only its layouts for one page are drawn.
				EslTemplate defined = template;
				try
				{
					List<EslTemplate> templates = EslImgLayout.ParseTemplateFile(Path.Combine(Properties.Settings.Default.NormalizedTemplateFolder, defined.FileName))
						.Where(t => t.Variant == defined.Variant).ToList();
					// Index 0 always matches its own page and is never removed, so it stays a
					// stable reference; for pages 1, 1, 2 the first two remain.
					templates.RemoveAll(t => t.Page != templates[0].Page);
					// Only the first character of the variant string decides the display type.
					EslVariant variant = new EslVariant(defined.Variant[0]);
					if (variant.DisplayType == displayVariant)
					{
						images.Add(new { Image = Mivanix.EslControl.Template.Preview(templates, null, null), Enabled = enabled, Template = defined });
					}
				}
				catch {
					// A template that fails to parse or render is left out of the preview instead
					// of failing the whole response.
					continue;
				}
			}



			return new JsonResult(images);

		}

		[Permissions(Permission.DisplayTemplates)]
        [HttpGet]
		public IActionResult GetDimensions(string type)
		{
			try
			{
				// An unknown type gives IndexOf -1; ElementAt then throws, and the catch turns
				// that into a 400.
				DisplayVariant displayVariant = DisplayVariant.List.ElementAt(DisplayVariant.VariantList().IndexOf(type));
				return new JsonResult(new { displayVariant.Width, displayVariant.Height });
			}
			catch
			{
				return BadRequest("Invalid ESL type");
			}

		}
		#endregion
		#region Upload

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> Upload(string type, IFormFileCollection files)
		{
			string dir;
			try
			{
				// The helper stores the posted files in a directory and returns its path; an
				// ArgumentException from it becomes a 400 carrying its message.
				dir = await UploadFile.Upload(files);
			}
			catch (ArgumentException ex)
			{
				return BadRequest(ex.Message);

			}

			// Files are handled one at a time: the first one that cannot be read or saved ends the
			// request with a 400, while files before it stay saved.
			foreach (string file in Directory.GetFiles(dir))
			{
				EslImgLayout esl;
				string uploadedFileName;
				try
				{
					esl = new EslImgLayout(file);
					uploadedFileName = Path.GetFileName(file);
				}
				catch (Exception ex)
				{
					return BadRequest(Languages.Strings.InvalidFile + " (" + ex.Message + ")");
				}

				try
				{
					string filePath = Path.Combine(Properties.Settings.Default.NormalizedTemplateFolder, uploadedFileName);
					EslImgLayout.SaveTemplates(filePath, esl.Templates);
				}
				catch (Exception ex)
				{
					return BadRequest(Languages.Strings.CouldNotCreateTemplate + " (" + ex.Message + ")");

				}
			}

			return Json(Ok());
		}
		#endregion
		#region DisplayType
		[Permissions(Permission.ImportExportTemplates)]
        [ValidateAntiForgeryToken]
		public IActionResult ConnectSFTP(Connection connection)
		{
			// check model state
			if (ModelState.IsValid)
			{
				SftpConnectionModel sftpConnectionModel = new SftpConnectionModel(connection);

				// validate connect
				DatabaseSettings.Test = new DatabaseSettings();
				DatabaseSettings.Test.TemplateConnection = connection;
				try
				{
					if (SftpHelper.TestConnection(DatabaseSettings.Test.TemplateConnection, out string message))
					{
						// On success the directory-selector step is rendered from a model built
						// out of the same posted connection.
						return PartialView("_SFTPDirectorySelector", sftpConnectionModel);
					}
					else
					{
						return BadRequest(message);
					}
				}
				catch (Exception ex)
				{
					return BadRequest(ex.Message);
				}
			}
			else
			{
				return BadRequest();
			}
		}

		private List<ISftpFile> GetSFTPDirectories(SftpConnectionModel sftpConnectionModel)
		{
			if (sftpConnectionModel.Path == null)
				sftpConnectionModel.Path = "";
			string password = sftpConnectionModel.Password.DecryptString().ToInsecureString();
			// The client is built from the connection stored by ConnectSFTP, not from the posted
			// model. ToList materialises the listing before the using block disposes the client.
			using (var client = SftpHelper.GetSftpClient(DatabaseSettings.Test.TemplateConnection, true))
			{
				client.Connect();
				return client.ListDirectory(sftpConnectionModel.Path).Where(p => p.IsDirectory).OrderBy(p => p.Name).ToList();
			}

		}

		[Permissions(Permission.ImportExportTemplates)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult SftpRequestFolder([FromBody] SftpConnectionModel sftpConnectionModel)
		{
			List<ISftpFile> sftpFiles;
			try
			{
				sftpFiles = GetSFTPDirectories(sftpConnectionModel);
			}
			catch (Exception ex)
			{
				return BadRequest(ex.Message);
			}

			return PartialView("~/Views/Shared/_SFTPTreeView.cshtml", sftpFiles);
		}

		[Permissions(Permission.ImportExportTemplates)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult RequestSFTPIntervalSelector([FromBody] SftpConnectionModel sftpConnectionModel)
		{
			// Only renders the interval step for the posted model; nothing is stored.
			return PartialView("_SFTPIntervalSelector", sftpConnectionModel);
		}
        [Permissions(Permission.ImportExportTemplates)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult CompleteSFTPSetup([FromBody] SftpConnectionModel sftpConnectionModel)
		{
			// IntervalValue.Value throws when no interval was posted. By then the folder is
			// already set in memory, but nothing has been saved yet.
			Properties.Settings.Default.TemplatesSFTPFolder = sftpConnectionModel.Path;
			Properties.Settings.Default.TemplatesSFTPIntervalValue = sftpConnectionModel.IntervalValue.Value;
			Properties.Settings.Default.TemplatesSFTPIntervalUnit = sftpConnectionModel.IntervalUnit.ToString();
			Properties.Settings.Default.TemplatesSFTPAutoFetchEnabled = true;

			// Remove the old SSH keyfile that has been stored on the hard drive
			try
			{
				// The key file of the currently active connection is deleted first; a failure here
				// is only logged and the wizard carries on.
				string currentKeyFilePath = DatabaseSettings.Default.TemplateConnection.Ssh.KeyFilePath;
				if (!string.IsNullOrEmpty(currentKeyFilePath) && System.IO.File.Exists(currentKeyFilePath))
				{
					System.IO.File.Delete(currentKeyFilePath);
				}
			}
			catch (Exception ex)
			{
				EslController.LogException($"Removing old SSH keyfile failed. Template/CompleteSFTPSetup. Error {ex.Message}");
			}

			// Store the new SSH keyfile to the sshkeys folder
			if (!string.IsNullOrWhiteSpace(DatabaseSettings.Test.TemplateConnection.Ssh.KeyFilePath))
			{
				try
				{
					// The new key file is moved into SSH/Templates under the output folder,
					// replacing a file of the same name. The trial connection is then pointed at
					// the new path before it is promoted.
					string sshKeyfilesFolder = Path.Combine(Properties.Settings.Default.NormalizedOutputFolder, "SSH", "Templates");
					string newKeyFilePath = Path.Combine(sshKeyfilesFolder, Path.GetFileName(DatabaseSettings.Test.TemplateConnection.Ssh.KeyFilePath));

					if (!Directory.Exists(sshKeyfilesFolder))
					{
						Directory.CreateDirectory(sshKeyfilesFolder);
					}

					System.IO.File.Move(DatabaseSettings.Test.TemplateConnection.Ssh.KeyFilePath, newKeyFilePath, true);
					DatabaseSettings.Test.TemplateConnection.Ssh.KeyFilePath = newKeyFilePath;
				}
				catch (Exception ex)
				{
					string msg = "Finishing the Template SFTP wizard failed, could not store keyfile on hard drive. Error: " + ex.Message;
					Mivanix.EslControl.EslController.LogException(msg);
					// This return happens before the trial connection is promoted or any setting
					// is saved.
					return BadRequest(msg);
				}
			}

			// Store database settings
			Mivanix.EslControl.DatabaseSettings.Default.TemplateConnection = Mivanix.EslControl.DatabaseSettings.Test.TemplateConnection;
            // Database settings and application settings are saved separately, then the timer is
            // restarted with the new interval.
            ImportExportHelper.SaveDatabaseSettingsToFile();
			Properties.SettingsManager.Save();

            TemplateHelper.InitAutoFetchTimer(sftpConnectionModel.IntervalValue.Value, sftpConnectionModel.IntervalUnit.Value);
            // The reply echoes the connection details for the page; the password is not part of
            // it.
            return Json(new
			{
				Host = sftpConnectionModel.Hostname,
				Port = sftpConnectionModel.Port,
				Username = sftpConnectionModel.Username,
				Path = sftpConnectionModel.Path,
				IntervalValue = sftpConnectionModel.IntervalValue.Value,
				IntervalUnit = sftpConnectionModel.IntervalUnit.ToString().ToLower()
			});
		}

		[Permissions(Permission.ImportExportTemplates)]
		[HttpPost]
		[ValidateAntiForgeryToken]
		public void SetSFTPAutoFetch(bool SFTPAutoFetchEnabled)
		{
			Properties.Settings.Default.TemplatesSFTPAutoFetchEnabled = SFTPAutoFetchEnabled;
			if (SFTPAutoFetchEnabled)
			{
				// Enabling starts the timer only when a positive interval and a parsable unit name
				// are stored; otherwise only the flag changes. Disabling disposes the timer.
				if (Properties.Settings.Default.TemplatesSFTPIntervalValue > 0 && Enum.TryParse(typeof(IntervalUnits), Properties.Settings.Default.TemplatesSFTPIntervalUnit, out object unit))
				{
					TemplateHelper.InitAutoFetchTimer(Properties.Settings.Default.TemplatesSFTPIntervalValue, (IntervalUnits)unit);
				}
			}
			else
			{
				TemplateHelper.DisposeAutoFetchTimer();
			}
			// The flag is saved in either case; as a void action it gives the client an empty
			// success response.
			Properties.SettingsManager.Save();
		}

		#endregion
		#region Setup

		[Permissions(Permission.DisplayTemplates)]
        [HttpGet]
		public IActionResult GetConditionalOptions(bool isCalendar)
		{
			return new JsonResult(Condition.GetColumns(isCalendar));
		}

		[Permissions(Permission.DisplayTemplates)]
        [HttpGet]
		public IActionResult GetSelected(string condition)
		{
			List<dynamic> result = new List<dynamic>();
			// Each selection tuple is copied into an anonymous object so the JSON carries the
			// names index, name, opIndex, op and inIndex.
			foreach ((int index, string name, int opIndex, string op, int inIndex) in Condition.GetSelectionsList(condition))
			{
				result.Add(new { index, name, opIndex, op, inIndex });
			}

			return new JsonResult(result);
		}

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult Save(
			string fileName,
			int page,
			bool or,
			bool _default,
			bool unlinked,
			ICollection<string[]> conditions
		)
		{
			try
			{
				List<(bool lPar, string left, bool not, string operand, int right)> _conditions = Condition.ParseConditions(conditions);
				// Default wins over unlinked: with both set the condition is null. Unlinked alone
				// gives the fixed %ID%=%UNLINKED% condition; otherwise the parsed rows are
				// combined using the or flag.
				string? condition = _default ? null :
				                    unlinked ? "%ID%=%UNLINKED%" :
				                               Condition.GetCondition(or, _conditions);
				try
				{
					// The inner catch takes every exception from saving, so the outer
					// ArgumentException handler only sees errors from parsing or building the
					// condition.
					Mivanix.EslControl.Template.SaveTemplates(fileName, page, condition);
				}
				catch (Exception)
				{
					return BadRequest(Languages.Strings.FileNotFound);
				}
			}
			catch (ArgumentException)
			{
				return BadRequest(Languages.Strings.InvalidInput);
			}

			return Json(Ok());
		}

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult Apply()
		{
			// Rebuilds links from the saved templates with the same call SaveTemplateSettings
			// makes when the currency or unlinked id changes.
			Mivanix.EslControl.LinkTableHelper.UpdateLinks(true);
			return Json(Ok());
		}

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult SaveOrder(string[] fileNames)
		{
			Mivanix.EslControl.Template.SaveTemplates(fileNames);
			return Json(Ok());
		}

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult Toggle(string fileName, bool enabled)
		{
			Mivanix.EslControl.Template.SaveTemplates(fileName, enabled);
			return Json(Ok());
		}

		[Permissions(Permission.EditTemplatesSettings)]
        [HttpDelete]
		[ValidateAntiForgeryToken]
		public IActionResult Delete(string fileName)
		{
			Mivanix.EslControl.Template.Delete(fileName);
			return Json(Ok());
		}
		#endregion
		#region Check Permission
		[Permissions(Permission.ImportExportTemplates)]
        [HttpGet]
		public IActionResult UserHasExportTemplatesRights()
		{
			// The body makes no check of its own; whether the caller may export is left to the
			// Permissions attribute.
			return Json("Yes");
		}
		#endregion
		#region Import
		[Permissions(Permission.ImportExportTemplates)]
        [HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult ImportTemplatesFromZip(IFormFile file)
		{
			try
			{
				// Both watchers are paused while the archive is extracted and imported. The
				// finally block resumes them on every path, including early returns and
				// exceptions.
				Mivanix.EslControl.EslFileWatcher.Pause();
				Mivanix.EslControl.EslDatabaseWatcher.Pause();

				// A random folder name under the temp path gives each import its own extraction
				// folder.
				string extractPath = Path.Combine(Properties.Settings.GetTempPath(), Path.GetRandomFileName());
				using (var archive = new System.IO.Compression.ZipArchive(file.OpenReadStream(), System.IO.Compression.ZipArchiveMode.Read))
				{
					archive.ExtractToDirectory(extractPath);
				}

				bool imported = ImportExportHelper.ImportTemplates(extractPath, out string message);

				if (Directory.Exists(extractPath))
				{
					Directory.Delete(extractPath, true);
				}

				// A non-empty message is reported as an error even when imported is true.
				if (!string.IsNullOrEmpty(message))
				{
					return BadRequest(message);
				}

				return Json(new { imported });
			}
			catch (Exception ex)
			{
				return BadRequest(ex.Message);
			}
			finally
			{
				Mivanix.EslControl.EslFileWatcher.Resume();
				Mivanix.EslControl.EslDatabaseWatcher.Resume(false);
			}
		}

		[Permissions(Permission.ImportExportTemplates)]
		[HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult RestartApplication()
		{
			// The status code and message from the shared restart routine are passed straight
			// through.
			var (statusCode, message) = SystemController.RestartApplication(HttpContext);
			return StatusCode(statusCode, message);
		}
		#endregion
		#region Export
		[Permissions(Permission.ImportExportTemplates)]
		[HttpGet]
		public IActionResult ExportTemplates()
		{
			try
			{
				// A fixed folder name is used as the work area and removed before the response is
				// sent, so the returned archive must already hold its contents.
				string exportDirectoryPath = Path.Combine(Properties.Settings.GetTempPath(), "exported_templates");
				var zipMemory = ImportExportHelper.ExportTemplates(exportDirectoryPath);

				if (Directory.Exists(exportDirectoryPath))
				{
					Directory.Delete(exportDirectoryPath, true);
				}

				return File(zipMemory, "application/octet-stream");
			}
			catch (Exception exc)
			{
				return BadRequest(exc.Message + "Error creating achrive");
			}
		}
		#endregion
	}

}
