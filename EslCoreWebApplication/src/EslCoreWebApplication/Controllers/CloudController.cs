/*
 * Serves the pages and browser calls that link this system to a cloud dashboard, keeping all link
 * state in Settings.Default. Actions that talk to the cloud first check that it can be reached
 * with CloudCommController.IsCloudOnline and return early if not. They then make a second
 * CloudCommController call and copy the returned name, keys and poll interval into Settings, which
 * SettingsManager.Save persists. API keys are stored only in encrypted form:
 * ToSecureString().EncryptString() on write and DecryptString().ToInsecureString() on read. Codes
 * 302, 308, 410 and 429 tell the browser that the cloud renamed the system, replaced its key, or
 * raised the poll interval; afterwards background communication is restarted or stopped to match
 * CloudActive.
 */
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using SkiaSharp;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Mivanix.EslControl.Properties;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Viewing the page needs CloudIntegrationAccess, while every action that changes or queries
    /// cloud settings needs CloudIntegrationConfigure.
    /// </summary>
    public class CloudController : Controller
    {
        [Permissions(Permission.CloudIntegrationAccess)]
        [HttpGet]
        public IActionResult Index()
        {
            // The page is rendered from a fresh CloudConfigViewModel; nothing from Settings is
            // passed in here.
            var model = new CloudConfigViewModel();
            return View("Index", model);
        }

        /// <summary>
        /// First-time setup: checks that the cloud is online, registers the system name, checks the
        /// poll interval against the server minimum, saves, then restarts communication.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SaveSettings(CloudConfigViewModel model)
        {
            if (ModelState.IsValid)
            {
                (bool succes, string responseMessage) =
                    await CloudCommController.IsCloudOnline(model.CloudDashboardEndpoint);
                if (!succes)
                {
                    return Conflict(responseMessage);
                }

                // Normalises the default key to upper-case GUID text. A valid GUID written in
                // lower case comes out upper case, and text that is not a GUID becomes an empty
                // string, which is then sent to RegisterName.
                model.CloudDashboardDefaultApiKey = Guid.TryParse(model.CloudDashboardDefaultApiKey, out var key)
                    ? key.ToString().ToUpper()
                    : string.Empty;

                var nameCheck = await CloudCommController.RegisterName(model.SystemName,
                    model.CloudDashboardEndpoint, model.CloudDashboardDefaultApiKey);

                // A 302 from RegisterName means the cloud accepted the system under a different
                // name. That name is in ContentStringTwo, and ContentStringOne still holds the
                // system key, so this case is treated as success.
                var renamedByCloud = nameCheck.ResponseCode == 302;
                if (!nameCheck.IsSuccesResponse && !renamedByCloud)
                {
                    return Conflict(nameCheck.ContentStringOne);
                }

                // The key returned by the cloud is stored encrypted. These assignments change only
                // the in-memory settings; SettingsManager.Save below is the first point at which
                // they are persisted.
                Settings.Default.CloudSystemApiKey = nameCheck.ContentStringOne.ToSecureString().EncryptString();
                Settings.Default.CloudEndpoint = model.CloudDashboardEndpoint;
                Settings.Default.CloudDefaultApiKey = model.CloudDashboardDefaultApiKey.ToSecureString().EncryptString();
                Settings.Default.CloudSystemName =
                    renamedByCloud ? nameCheck.ContentStringTwo : model.SystemName;

                // Asks the cloud for the smallest poll interval it allows.
                var sillyLabelBadForNamingSoAmGonnaKeepIt = await CloudCommController.GetMinimumPollSpeed();

                var response = sillyLabelBadForNamingSoAmGonnaKeepIt;

                // A 404 means the cloud has no minimum, so the interval from the form is taken
                // unchanged.
                var cloudDoesntKnowPollTime = response.ResponseCode == 404;

                var cloudAnsweredWithSpeed = false;
                if (response.IsSuccesResponse)
                {
                    if (TimeSpan.TryParse(response.ContentStringOne, out var minServerSpeed))
                    {
                        // The effective interval is the larger of the requested value and the
                        // server minimum. For example, a request of 00:00:30 against a minimum of
                        // 00:01:00 stores 00:01:00 and flags the change, which later returns 429.
                        if (model.TimeUntilNextPoll < minServerSpeed)
                        {
                            Settings.Default.CloudPushInterval = minServerSpeed;
                            cloudAnsweredWithSpeed = true;
                        }
                        else
                        {
                            Settings.Default.CloudPushInterval = model.TimeUntilNextPoll;
                        }
                    }
                    else
                    {
                        return Conflict(
                            "Could not check if the poll interval was allowed by the Cloud Dashboard, its answer was unreadable. This should not happen. Contact support@mivanix.com.");
                    }
                }
                else if (cloudDoesntKnowPollTime)
                {
                    Settings.Default.CloudPushInterval = model.TimeUntilNextPoll;
                }
                else if (!response.IsSuccesResponse)
                {
                    return Conflict(response.ContentStringOne);
                }

                Settings.Default.CloudActive = model.Active;
                SettingsManager.Save();

                // Stop runs before RunCloudComm so that any running session ends before one starts
                // with the values just saved.
                CloudCommController.Stop();
                CloudCommController.RunCloudComm();


                // A rename takes priority over the interval notice: 302 carries the name the cloud
                // chose, and 429 tells the browser that the poll interval was raised to the server
                // minimum.
                if (renamedByCloud)
                {
                    return new ContentResult { StatusCode = 302, Content = nameCheck.ContentStringTwo };
                }
                else if (cloudAnsweredWithSpeed)
                {
                    return new ContentResult { StatusCode = 429 };
                }

                return Json(Ok());
            }

            return BadRequest("Model invalid");
        }

        /// <summary>
        /// Edits existing settings. The cloud is contacted again only when something that affects
        /// registration has changed, and the poll interval is checked only when it differs from the
        /// stored one. Special outcomes are collected in result, and a later one can replace an
        /// earlier one.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateSettings(CloudConfigViewModel model)
        {
            IActionResult result = null;
            if (ModelState.IsValid)
            {
                // Triggers the online check and key validation when cloud use is being switched
                // on, or when the endpoint or the default key differs from the stored value
                // (ignoring case).
                if ((!Settings.Default.CloudActive && model.Active) || !Settings.Default.CloudEndpoint.Equals(model.CloudDashboardEndpoint, StringComparison.InvariantCultureIgnoreCase) || !Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString().Equals(model.CloudDashboardDefaultApiKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    (bool isOnline, string responseMessage) = await CloudCommController.IsCloudOnline(model.CloudDashboardEndpoint);
                    if (!isOnline)
                    {
                        return Conflict(responseMessage);
                    }

                    // The endpoint is saved before the key check, which takes no endpoint
                    // argument.
                    Settings.Default.CloudEndpoint = model.CloudDashboardEndpoint;
                    SettingsManager.Save();

                    model.CloudDashboardDefaultApiKey = Guid.TryParse(model.CloudDashboardDefaultApiKey, out var key) ? key.ToString().ToUpper() : string.Empty;
                    // Passing null as the second argument leaves that value for
                    // CheckNameAndKeyAndFingerprintValid to determine.
                    var nameCheck = await CloudCommController.CheckNameAndKeyAndFingerprintValid(model.CloudDashboardDefaultApiKey, null);
                    if (!nameCheck.IsSuccesResponse)
                    {
                        switch (nameCheck.ResponseCode)
                        {
                            // 302: the cloud supplied a new name and key. A non-blank
                            // ContentStringThree turns the reply into a bare 308; otherwise the
                            // browser receives the new name as a JSON array with status 302.
                            case 302:
                                {
                                    Settings.Default.CloudSystemName = nameCheck.ContentStringTwo;
                                    Settings.Default.CloudSystemApiKey = nameCheck.ContentStringOne.ToSecureString().EncryptString();
                                    if (!string.IsNullOrWhiteSpace(nameCheck.ContentStringThree))
                                    {
                                        result = new ContentResult { StatusCode = 308 };
                                    }
                                    else
                                    {
                                        result = new JsonResult(new string[] { nameCheck.ContentStringTwo })
                                        { StatusCode = 302 };
                                    }
                                    break;
                                }
                            // 308 only replaces the system key, and result stays null, so this
                            // case alone ends in a normal Ok.
                            case 308:
                                Settings.Default.CloudSystemApiKey = nameCheck.ContentStringOne.ToSecureString().EncryptString();
                                break;
                            // 410 replaces both name and key like 302, and returns the new name
                            // with status 410.
                            case 410:
                                {
                                    Settings.Default.CloudSystemName = nameCheck.ContentStringTwo;
                                    Settings.Default.CloudSystemApiKey = nameCheck.ContentStringOne.ToSecureString().EncryptString();
                                    result = new JsonResult(new string[] { nameCheck.ContentStringTwo })
                                    { StatusCode = 410 };
                                    break;
                                }
                            default:
                                return Conflict(nameCheck.ContentStringOne);
                        }
                    }

                    // Reached on success and on codes 302, 308 and 410. Any other code has already
                    // returned 409, before the default key or the active flag was changed.
                    Settings.Default.CloudDefaultApiKey = model.CloudDashboardDefaultApiKey.ToSecureString().EncryptString();
                    Settings.Default.CloudActive = model.Active;
                    SettingsManager.Save();
                }
                else if (Settings.Default.CloudActive && !model.Active)
                {
                    Settings.Default.CloudActive = model.Active;
                    SettingsManager.Save();
                    CloudCommController.SingleSend();
                }

                // Runs whether or not the block above ran, so a change to the interval alone still
                // goes through the server minimum check.
                if (Settings.Default.CloudPushInterval != model.TimeUntilNextPoll)
                {
                    var minimumPollSpeedResult = await CloudCommController.GetMinimumPollSpeed();
                    if (!minimumPollSpeedResult.IsSuccesResponse)
                    {
                        if (minimumPollSpeedResult.ResponseCode == 404)
                        {
                            Settings.Default.CloudPushInterval = model.TimeUntilNextPoll;
                            SettingsManager.Save();
                        }
                        else
                        {
                            return Conflict(minimumPollSpeedResult.ContentStringOne);
                        }
                    }
                    else
                    {
                        if (TimeSpan.TryParse(minimumPollSpeedResult.ContentStringOne, out var minServerSpeed))
                        {
                            if (model.TimeUntilNextPoll < minServerSpeed)
                            {
                                Settings.Default.CloudPushInterval = minServerSpeed;
                                // This replaces any 302, 308 or 410 result set above, so the
                                // browser then sees only the 429.
                                result = new ContentResult { StatusCode = 429 };
                            }
                            else
                            {
                                Settings.Default.CloudPushInterval = model.TimeUntilNextPoll;
                            }
                            SettingsManager.Save();
                        }
                        else
                        {
                            return Conflict("Could not check if the changed poll interval was allowed by the Cloud Dashboard, its answer was unreadable. This should not happen. Contact support@mivanix.com.");
                        }
                    }
                }

                // Start is used here instead of the RunCloudComm call made by SaveSettings. An
                // inactive model leaves communication stopped.
                if (model.Active)
                {
                    CloudCommController.Stop();
                    CloudCommController.Start();
                }
                else
                {
                    CloudCommController.Stop();
                }

                return result ?? Json(Ok());
            }

            return BadRequest("Model invalid");
        }

        /// <summary>
        /// Reachability probe. A GET only checks the endpoint, while a POST also stores the
        /// endpoint when it is new and online. A blank argument tests the stored endpoint.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpGet]
        [HttpPost]
        [AutoValidateAntiforgeryToken]
        public async Task<bool> IsAlive(string cloudEndpoint = null)
        {
            cloudEndpoint = string.IsNullOrWhiteSpace(cloudEndpoint) ? Settings.Default.CloudEndpoint : cloudEndpoint;

            (bool isOnline, string responseMessage) = await CloudCommController.IsCloudOnline(cloudEndpoint);

            // All three conditions must hold. The non-short-circuit & evaluates every operand, and
            // the result is the same as with &&.
            if (
                    !cloudEndpoint.Equals(Settings.Default.CloudEndpoint, StringComparison.InvariantCultureIgnoreCase) &
                    isOnline &
                    HttpMethods.IsPost(Request.Method)
                )
            {
                Settings.Default.CloudEndpoint = cloudEndpoint;
                SettingsManager.Save();
            }

            return isOnline;
        }

        /// <summary>
        /// Checks with the cloud that a name is registered under a default key, falling back to the
        /// stored name and the decrypted stored key when arguments are blank. An offline cloud
        /// gives 409.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpGet]
        public async Task<IActionResult> CheckIfNameExists(string name = null, string defaultApiKey = null)
        {
            {
                (bool isOnline, string errorMessage) = await CloudCommController.IsCloudOnline(null);
                if (!isOnline)
                {
                    return Conflict(errorMessage);
                }
            }

            var nameToTest = string.IsNullOrWhiteSpace(name) ? Settings.Default.CloudSystemName : name;
            var defaultApiKeyToTest = string.IsNullOrWhiteSpace(defaultApiKey) ? Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString() : defaultApiKey;
            (bool nameExists, string responseMessage) = await CloudCommController.CheckIfNameExists(nameToTest, defaultApiKeyToTest);

            if (!nameExists)
            {
                // The failure kind is read from the start of the message text. A message beginning
                // "404" maps to NotFound, "401" maps to Unauthorized, and anything else maps to
                // BadRequest with the message.
                if (responseMessage.StartsWith("404"))
                {
                    return NotFound();
                }
                else if (responseMessage.StartsWith("401"))
                {
                    return Unauthorized();
                }

                return BadRequest(responseMessage);
            }

            // A supplied key replaces the stored one only after the cloud has confirmed it and
            // only if it differs. This comparison is case-sensitive, unlike the ones in
            // UpdateSettings.
            if (!string.IsNullOrWhiteSpace(defaultApiKey) && !defaultApiKeyToTest.Equals(Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString()))
            {
                // This assignment changes Settings.Default only; this action does not call
                // SettingsManager.Save.
                Settings.Default.CloudDefaultApiKey = defaultApiKey.ToSecureString().EncryptString();
            }

            return Json(Ok());
        }


        /// <summary>
        /// Asks the cloud whether a name is still free. Blank names are refused before any network
        /// call, and an offline cloud gives 400 here rather than 409.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpGet]
        public async Task<IActionResult> CheckIfNameUnique(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return Conflict("Name can not be empty");
            }

            {
                (bool isOnline, string errorMessage) = await CloudCommController.IsCloudOnline(null);
                if (!isOnline)
                {
                    return BadRequest(errorMessage);
                }
            }

            (bool nameExists, string responseMessage) = await CloudCommController.CheckIfNameUnique(name);

            if (!nameExists)
            {
                // A message starting with "409" means the name is taken and is returned as 409. A
                // "401" prefix maps to Unauthorized, and anything else maps to BadRequest.
                if (responseMessage.StartsWith("409"))
                {
                    return Conflict(responseMessage);
                }
                else if (responseMessage.StartsWith("401"))
                {
                    return Unauthorized();
                }

                return BadRequest(responseMessage);
            }

            return Json(Ok());
        }


        /// <summary>
        /// Rechecks the stored system key and fingerprint with the cloud, and stores any
        /// replacement name or key the cloud sends back.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpGet]
        public async Task<IActionResult> CheckSystemApiKeyAndFingerprint()
        {
            {
                (bool isOnline, string errorMessage) = await CloudCommController.IsCloudOnline(null);
                if (!isOnline)
                {
                    return Conflict(errorMessage);
                }
            }

            var nameCheckResult = await CloudCommController.CheckNameAndKeyAndFingerprintValid(null, null);
            if (!nameCheckResult.IsSuccesResponse)
            {
                switch (nameCheckResult.ResponseCode)
                {
                    // 302 and 410 are handled alike: key and name are stored, then the same status
                    // and the new name are returned.
                    case 302:
                    case 410:
                        {
                            Settings.Default.CloudSystemApiKey = nameCheckResult.ContentStringOne.ToSecureString().EncryptString();
                            Settings.Default.CloudSystemName = nameCheckResult.ContentStringTwo;
                            SettingsManager.Save();
                            return new ContentResult
                            { StatusCode = nameCheckResult.ResponseCode, Content = nameCheckResult.ContentStringTwo };
                        }
                    // 308 brings only a new key, so after storing it the browser sees plain
                    // success.
                    case 308:
                        {
                            Settings.Default.CloudSystemApiKey =
                                nameCheckResult.ContentStringOne.ToSecureString().EncryptString();
                            SettingsManager.Save();
                            return Json(Ok());
                        }
                    // Any other failure is passed back with the cloud's own status code and
                    // message.
                    default:
                        return new ContentResult
                        { StatusCode = nameCheckResult.ResponseCode, Content = nameCheckResult.ContentStringOne };
                }
            }

            return Json(Ok());
        }


        /// <summary>
        /// Renames the system in the cloud. On success responseMessage2 holds the system key, which
        /// is stored encrypted together with the new name.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpPatch]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RenameSystem(string newName)
        {
            {
                (bool isOnline, string responseMessage) = await CloudCommController.IsCloudOnline(null);
                if (!isOnline)
                {
                    return Conflict(responseMessage);
                }
            }

            (bool isOk, string responseMessage2) = await CloudCommController.RenameSystem(newName, Settings.Default.CloudSystemName);
            if (!isOk)
            {
                return Conflict(responseMessage2);
            }

            Settings.Default.CloudSystemApiKey = responseMessage2.ToSecureString().EncryptString();
            Settings.Default.CloudSystemName = newName;
            SettingsManager.Save();

            return Json(Ok());
        }
        /// <summary>
        /// Unregisters the system from the cloud first. Local settings are cleared only if that
        /// succeeds.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpDelete]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CloudRemoveSystemFromCloud()
        {
            {
                (bool isOnline, string responseMessage) = await CloudCommController.IsCloudOnline(null);
                if (!isOnline)
                {
                    return Conflict(responseMessage);
                }
            }

            (bool isOk, string responseMessage2) = await CloudCommController.RemoveSystem();
            if (!isOk)
            {
                return Conflict(responseMessage2);
            }

            // CloudActive is false before CloudRemoveSystemNameAndKey runs, so that call skips its
            // SingleSend and only stops communication and clears the name and key. A direct method
            // call like this does not re-run the action's attributes.
            Settings.Default.CloudActive = false;
            SettingsManager.Save();
            CloudCommController.Stop();

            return CloudRemoveSystemNameAndKey();
        }

        /// <summary>
        /// Clears only the system key and deactivates cloud use. Name, endpoint and default key are
        /// kept. Any exception is logged and reported as 404.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpDelete]
        [ValidateAntiForgeryToken]
        public IActionResult CloudRemoveSystemKey()
        {
            try
            {
                Settings.Default.CloudActive = false;
                Settings.Default.CloudSystemApiKey = string.Empty;
                SettingsManager.Save();
                CloudCommController.Stop();

                return Json(Ok());
            }
            catch (Exception e)
            {
                EslController.LogException("Clearing CloudSystemApiKey failed: " + e.Message);
                return NotFound();
            }
        }

        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpDelete]
        [ValidateAntiForgeryToken]
        public IActionResult CloudRemoveSystemNameAndKey()
        {
            try
            {
                // Communication is stopped first, so the single send below is the only one that
                // runs.
                CloudCommController.Stop();

                // SingleSend runs only if cloud use was active. It runs after the flag is set
                // false and before the name and key are cleared.
                if (Settings.Default.CloudActive)
                {
                    Settings.Default.CloudActive = false;
                    CloudCommController.SingleSend();
                }

                Settings.Default.CloudSystemName = string.Empty;
                Settings.Default.CloudSystemApiKey = string.Empty;
                SettingsManager.Save();

                return Json(Ok());
            }
            catch (Exception e)
            {
                EslController.LogException("Clearing CloudSystemNameAndApiKey failed: " + e.Message);
            }

            // Reached only after a caught exception, since success returns inside the try.
            return NotFound();
        }

        /// <summary>
        /// Same sequence as CloudRemoveSystemNameAndKey, but it also clears the endpoint and
        /// default key, leaving no cloud settings behind.
        /// </summary>
        [Permissions(Permission.CloudIntegrationConfigure)]
        [HttpDelete]
        [ValidateAntiForgeryToken]
        public IActionResult CloudRemoveAllSettings()
        {
            try
            {
                CloudCommController.Stop();

                if (Settings.Default.CloudActive)
                {
                    Settings.Default.CloudActive = false;
                    CloudCommController.SingleSend();
                }

                Settings.Default.CloudEndpoint = string.Empty;
                Settings.Default.CloudDefaultApiKey = string.Empty;
                Settings.Default.CloudSystemName = string.Empty;
                Settings.Default.CloudSystemApiKey = string.Empty;
                SettingsManager.Save();

                return Json(Ok());
            }

            catch (Exception e)
            {
                EslController.LogException("Clearing CloudSystemNameAndApiKey failed: " + e.Message);
            }

            return NotFound();
        }
    }
}
