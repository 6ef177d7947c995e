/*
 * Serves the advanced administration actions: license activation, editing application settings,
 * ESL status thresholds, the firmware auto-download and midnight-check toggles, and firmware
 * update checks. Each action is gated by a Permissions attribute. Settings changes are written
 * onto Settings.Default and then persisted with SettingsManager.Save. CheckForUpdate and
 * DownloadUpdate share GetFirmwareUpdateStatus, which builds the caller's permissions from the
 * session user, looks for a verified local firmware version, runs a remote version check, and maps
 * the outcome to status codes 200, 201, 202 or 204.
 */
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;
using Mivanix.EslSecurity;
using EslControl = Mivanix.EslControl;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;

namespace EslCoreWebApplication.Controllers
{
	public class AdvancedController : Controller
	{
		/// <summary>
		/// In cloud deployments this page returns 404, as ActivateLicense and FetchLicenseKey do.
		/// </summary>
		[Permissions(EslControl.Permission.Administration_LicenseActivation)]
		public IActionResult License()
		{
			if (DeploymentProfile.IsCloud)
			{
				return NotFound();
			}

			return View("License", new LicenseViewModel());
		}

		[Permissions(Permission.Settings_Dashboard)]
        [HttpGet]
		public IActionResult ApplicationSettings()
		{
			return View("ApplicationSettings", EslControl.Properties.Settings.Default);
		}

		[Permissions(Permission.Settings_Dashboard)]
        [HttpGet]
		public IActionResult DashboardSettings()
		{
			return View("DashboardSettings");
		}

		[Permissions()]
        [HttpGet]
		public IActionResult FirmwareStatus()
		{
			SystemPermissions systemSettingsPermissions = new SystemPermissions();

			// The session stores the user name as bytes, decoded here with Encoding.Default;
			// without a user the permissions object stays default-constructed.
			HttpContext.Session.TryGetValue("user", out byte[] userArray);
			if (userArray != null && userArray.Length > 0)
			{
				string user = System.Text.Encoding.Default.GetString(userArray);
				SystemHelper.GetSystemSettingsPermissionsForCurrentUser(user, systemSettingsPermissions);
			}

			return View("FirmwareStatus", systemSettingsPermissions);
		}

		[Permissions(Permission.Settings_Application)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult SetESLsStatusSensitivity(int? warningThreshold, int? errorThreshold)
		{
			// A null threshold leaves its stored value unchanged, but Save still runs.
			if (warningThreshold.HasValue)
			{
				Settings.Default.WarnStatusLinkedProblemsPercentage = Convert.ToInt32(warningThreshold);
			}

			if (errorThreshold.HasValue)
			{
				Settings.Default.ErrStatusLinkedProblemsPercentage = Convert.ToInt32(errorThreshold);
			}

			SettingsManager.Save();

			return Json(Ok());
		}

		[Permissions(Permission.System_ImportExportBackup)]
		[HttpGet]
		public IActionResult ImportExportBackup()
		{
			// Change tab from filesystem to backuptofile
			return RedirectToAction("Index", "Backup", new { tab = "backupToFileTab" });
		}

		[Permissions(Permission.Settings_Application)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult ApplicationSettings(Dictionary<string, string[]> lists)
		{
			// Posted form keys are matched by name, through reflection, to properties of
			// Settings.Default.
			foreach (var setting in lists)
			{
				// Keys that match no Settings property, or a hidden one, are skipped silently.
				var settingsProperty = Settings.Default.GetType().GetProperty(setting.Key);

				if (settingsProperty != null && !SettingsManager.HiddenSettings.Contains(setting.Key))
				{
					// Non-collection properties take only the first submitted value, converted to
					// the property type by StringCaster.Cast; a key posted with ["5","7"] sets 5.
					// Collection properties receive every value as a new StringCollection.
					if (settingsProperty.PropertyType.GetInterface("ICollection") == null)
					{
						settingsProperty.SetValue(Mivanix.EslControl.Properties.Settings.Default, StringCaster.Cast(setting.Value[0], settingsProperty.PropertyType));
					}
					else
					{
						StringCollection strings = new StringCollection();
						foreach(var str in setting.Value)
						{
							strings.Add(str);
						}
						settingsProperty.SetValue(Mivanix.EslControl.Properties.Settings.Default, strings);
					}
				}
			}

			SettingsManager.Save();

			// Outside the cloud, Reload rereads the stored values before rendering, so the view
			// shows what was saved.
			if (!DeploymentProfile.IsCloud)
			{
				Settings.Default.Reload();
			}

			return View("ApplicationSettings", Settings.Default);
		}

		[Permissions(Permission.Settings_LicenseActivation)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult ActivateLicense(string activationCode)
		{
			if (DeploymentProfile.IsCloud)
			{
				return NotFound();
			}

			// Accepts null as invalid, otherwise exactly 11 or 22 characters from a set that omits
			// l, I, O and 0.
			if (activationCode == null || (!Regex.IsMatch(activationCode, "^[a-km-zA-HJ-NP-Z1-9]{11}$") && !Regex.IsMatch(activationCode, "^[a-km-zA-HJ-NP-Z1-9]{22}$")))
			{
				return BadRequest(Strings.ActivationCodeInvalidChars);
			}

			// CheckLicense runs before LicenseString is read, so the success message shows the
			// refreshed license.
			if (LicenseController.ActivateLicense(activationCode))
			{
				LicenseController.CheckLicense();
				return Ok(string.Format(Strings.LicenseSuccess, LicenseController.LicenseString));
			}
			return BadRequest(Strings.InvalidActivationKey);
		}

		[Permissions(Permission.Administration_LicenseActivation)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public async Task<IActionResult> FetchLicenseKey()
		{
			if (DeploymentProfile.IsCloud)
			{
				return NotFound();
			}

			// The awaited result is returned as JSON of the form { success: true|false }.
			var result = await LicenseController.SyncWithLicenseFromRegistrationTool();
			return Json(new { success = result });
		}

		[Permissions(Permission.Settings_Application)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult SetMidnightCheck(bool setting)
		{
			// A failure while setting or saving becomes a 400 carrying the exception message.
			try
			{
				Settings.Default.SoftwareVersionMidnightCheckEnabled = setting;
				SettingsManager.Save();
				return Ok();
			}
			catch (Exception ex)
			{
				return BadRequest("Could not store setting: " + ex.Message);
			}
		}

		/// <summary>
		/// Lists two permissions, either of which this attribute is given for the toggle.
		/// </summary>
		[Permissions(Permission.Software_AutomaticDownload_Enable_Disable, Permission.Software_EnableDisableAutomaticDownload)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult SetSoftwareAutoDownload(bool setting)
		{
			try
			{
				Settings.Default.SoftwareAutomaticDownloadEnabled = setting;
				SettingsManager.Save();
				return Ok();
			}
			catch (Exception ex)
			{
				return BadRequest("Could not store setting: " + ex.Message);
			}
		}

		[Permissions()]
		[HttpGet]
		public IActionResult CheckForUpdate(bool automatic = false)
		{
			// Passes false for downloadUpdate, so a check never starts a download.
			return GetFirmwareUpdateStatus(false, automatic);
		}

		[Permissions()]
		[HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult DownloadUpdate(bool automatic = false)
		{
			// Outside HostedOnEBS50 hosts the download path returns 404.
			if (!SystemHelper.HostedOnEBS50) // Not supported on Linux now
			{
				return NotFound();
			}

			return GetFirmwareUpdateStatus(true, automatic);
        }

        /// <summary>
        /// Shared by CheckForUpdate and DownloadUpdate. Returns 201 for download-in-progress or
        /// started, 202 for an available update not yet local or a check-failure text, 200 for a
        /// ready local version, and 204 when nothing newer was found.
        /// </summary>
        private IActionResult GetFirmwareUpdateStatus(bool downloadUpdate, bool automatic = false)
		{
			SystemPermissions systemSettingsPermissions = new SystemPermissions();

			HttpContext.Session.TryGetValue("user", out byte[] userArray);
			if (userArray != null && userArray.Length > 0)
			{
				string user = System.Text.Encoding.Default.GetString(userArray);
				SystemHelper.GetSystemSettingsPermissionsForCurrentUser(user, systemSettingsPermissions);
			}

			// The firmware permission is required only on HostedOnEBS50 hosts; elsewhere any
			// caller passing the attribute continues.
			if (!systemSettingsPermissions.FirmwareUpdatePermission && SystemHelper.HostedOnEBS50)
			{
				return Forbid();
			}

			// While a download runs, the caller gets 201 and no version check is made.
			if (SystemUpdateHelper.FirmwareDownloadInProgress)
			{
				var result = new ContentResult();
				result.Content = "Update is being downloaded. Check back later!";
				result.ContentType = "text/plain";
				result.StatusCode = 201;
				return result;
			}

			string UpdateCheckedAndKnownVersion = null;

			// A local version file counts only if VerifyMenderFileIntegrity confirms it; the call
			// blocks on the async check. Automatic callers stop here with 200 once a verified
			// version exists.
			if (SystemHelper.HostedOnEBS50 && System.IO.File.Exists(SystemUpdateHelper.FirmwareVersionPath) && !SystemUpdateHelper.FirmwareDownloadInProgress)
			{
				var latestLocalMenderBootVersion = System.IO.File.ReadAllText(SystemUpdateHelper.FirmwareVersionPath).Trim();
				var hashValid = SystemUpdateHelper.VerifyMenderFileIntegrity(latestLocalMenderBootVersion).GetAwaiter().GetResult();
				if (hashValid)
				{
					UpdateCheckedAndKnownVersion = latestLocalMenderBootVersion;
					if (automatic)
					{
						return Content("Update is ready for installation (Version: " + UpdateCheckedAndKnownVersion + ").", "text/plain");
					}
				}
			}

			(bool doVersionCheck, bool success, string updateVersion) = SystemUpdateHelper.PerformVersionCheck();
			// An update is found only when the check ran and succeeded; when doVersionCheck is
			// false, updateVersion holds a message text that is reported instead of a version.
			bool updateFound = doVersionCheck && success;

			if (SystemHelper.HostedOnEBS50)
			{
				string nextMenderVersion = updateVersion;
				// A remote version counts as newer when nothing verified is local, or when
				// IsNewerMenderVersion ranks it above the local one.
				bool newerMenderAvailable = updateFound && (UpdateCheckedAndKnownVersion == null || SystemUpdateHelper.IsNewerMenderVersion(nextMenderVersion, UpdateCheckedAndKnownVersion));

				if (newerMenderAvailable)
				{
					if (downloadUpdate)
					{
						// Manual downloads always start; automatic ones only when
						// SoftwareAutomaticDownloadEnabled is set, otherwise control falls through
						// to the header.
						if (!automatic || Settings.Default.SoftwareAutomaticDownloadEnabled)
						{
							// A false return means another download or install holds the slot,
							// reported as 201.
							bool started = SystemUpdateHelper.TryStartMenderDownload(nextMenderVersion);
							if (!started)
							{
								var busy = new ContentResult();
								busy.Content = "A firmware download or installation is already in progress. Check back later!";
								busy.ContentType = "text/plain";
								busy.StatusCode = 201;
								return busy;
							}

							var result = new ContentResult();
							result.Content = "An update is available (" + nextMenderVersion + ") and will be downloaded in the background. (Please check again in a few minutes for installation)";
							result.ContentType = "text/plain";
							result.StatusCode = 201;
							return result;
						}
					}

					// Using a header to indicate that it is available for download
					Response.Headers["X-Firmware-Download-Available"] = "true";

					// With nothing local, the caller gets 202 naming the remote version; with a
					// local version, the combined message below is used.
					if (UpdateCheckedAndKnownVersion == null)
					{
						var result = new ContentResult();
						result.Content = "An update is available (" + nextMenderVersion + ").";
						result.ContentType = "text/plain";
						result.StatusCode = 202;
						return result;
					}
				}

				// Returns 200 combining the ready version with the check outcome, such as "Update
				// is ready for installation (Version: V). No newer update available."
				if (UpdateCheckedAndKnownVersion != null)
				{
					string message = "No newer update available.";
					if (!doVersionCheck)
					{
						message = updateVersion;
					}
					else if (newerMenderAvailable)
					{
						message = "A newer update is available (" + nextMenderVersion + ").";
					}

					return Content("Update is ready for installation (Version: " + UpdateCheckedAndKnownVersion + "). " + message, "text/plain");
				}
			}
			else
			{
				// On other hosts an available update is only reported, as 202 with the runtime
				// identifier; nothing is downloaded.
				if (updateFound)
				{
					var result = new ContentResult();
					result.Content = "Update is available for Linux. You can request the latest build for Linux from Mivanix. Your platform is " + RuntimeInformation.RuntimeIdentifier + ".";
					result.ContentType = "text/plain";
					result.StatusCode = 202;
					return result;
				}
			}

			// A completed check with no update gives 204; a check that did not run returns its
			// message text as 202.
			if (doVersionCheck)
			{
				return NoContent();
			}
			else
			{
				var result = new ContentResult();
				result.Content = updateVersion;
				result.ContentType = "text/plain";
				result.StatusCode = 202;
				return result;
			}
		}
	}
}
