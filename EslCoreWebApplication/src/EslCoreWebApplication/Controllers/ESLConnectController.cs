using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Languages;
using Mivanix.EslSecurity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BaseStationVariant = Mivanix.EslControl.EslBaseStationVariant;

namespace EslCoreWebApplication.Controllers
{
    // ESLConnect page for this server. The controller stays thin: it validates browser-facing form
    // input and delegates API-key, role, and user mutations to the shared account/table helpers.
    public class ESLConnectController : UserController
    {
        private readonly AccountService _accountService;

        // The constructor injects the application-wide account service, so the ESLConnect actions
        // share one account-write path.
        public ESLConnectController(AccountService accountService)
        {
            _accountService = accountService;
        }

        [Permissions(Permission.EslConnectViewSettings)]
        [HttpGet]
        // Index requests the ESLConnect page. It returns 404 because the page only exists when the
        // server runs BLE-only.
        public IActionResult Index()
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            // The view model only reads state, and every probe in it falls back to a default when
            // it fails.
            return View(nameof(Index), CreateViewModel());
        }

        [Permissions(Permission.EslConnectManageApiKey)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        // SaveApiKey accepts and persists only the workspace API key.
        public async Task<IActionResult> SaveApiKey(string apiKey)
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            if (string.IsNullOrWhiteSpace(apiKey))
                return BadRequest("Workspace API key cannot be empty.");

            // The trimmed key is the one that is validated, stored and masked. Surrounding
            // whitespace is never persisted.
            string trimmedApiKey = apiKey.Trim();

            try
            {
                // Verify the key before persisting it, so an unauthenticated key never replaces a
                // working one. Failures surface as a bad request rather than a server fault.
                await EslKeySyncHelper.ValidateWorkspaceApiKeyAsync(trimmedApiKey, HttpContext.RequestAborted);
            }
            catch (OperationCanceledException) when (HttpContext.RequestAborted.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }

            // This is reached only after validation succeeds, so a rejected key leaves the stored
            // setting untouched.
            Mivanix.EslControl.Properties.Settings.Default.DecryptedEslConnectApiKey = trimmedApiKey;
            Mivanix.EslControl.Properties.SettingsManager.Save();

            return Json(new { success = true, maskedApiKey = MaskApiKey(trimmedApiKey) });
        }

        [Permissions(Permission.EslConnectManageApiKey)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RemoveApiKey()
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            // This clears EslConnectApiKey, whereas SaveApiKey writes DecryptedEslConnectApiKey.
            Mivanix.EslControl.Properties.Settings.Default.EslConnectApiKey = string.Empty;
            Mivanix.EslControl.Properties.SettingsManager.Save();

            return Json(new { success = true });
        }

        [Permissions(Permission.EslConnectManageApiKey)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RefreshKeys()
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            // The sync needs the logging database. Without it the request is refused before any
            // remote call is made.
            if (!LogTableHelper.LoggingConnectionOK)
                return Conflict("Logging database connection is not available.");

            if (!EslKeySyncHelper.HasWorkspaceApiKeyConfigured)
                return Conflict("Workspace API key is not configured.");

            try
            {
                // This synchronous browser request reports the complete outcome.
                var result = await EslKeySyncHelper.SyncKnownBleEslKeysAsync(true);

                var response = new
                {
                    success = result.Success,
                    requestedCount = result.RequestedCount,
                    foundCount = result.FoundCount,
                    storedCount = result.StoredCount,
                    totalStoredCount = result.TotalStoredCount,
                    errors = result.Errors
                };

                // A sync that reports failure still returns its counts and errors, but with status
                // 502 so the browser can tell it apart from success.
                return result.Success ? Json(response) : StatusCode(502, response);
            }
            catch (Exception ex)
            {
                EslController.LogException("ESLConnect key refresh: " + ex.Message);
                return StatusCode(500, ex.Message);
            }
        }

        [Permissions(Permission.EslConnectManageApiKey, Permission.UpdateUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        // CreateApiUser creates a named machine-only API-key account for the requested profile.
        // The profile's role is first set to exactly the profile's permission set.
        public IActionResult CreateApiUser(string profileName)
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            var profile = EslConnectApiProfile.Find(profileName);
            if (profile == null)
                return BadRequest("Unknown ESLConnect API profile.");

            // A null user table counts as empty. This keeps a profile account from becoming the
            // first account on the server.
            if ((AccountTableHelper.UserTable?.Rows.Count ?? 0) == 0)
                return Conflict("Register an administrator first. The first account on this server cannot be an ESLConnect API user.");

            // An existing account gets a new key only under the role and credential rules of
            // RegenerateApiKey, so it goes there.
            if (GetUser(profile.Name) != null)
                return RegenerateApiKey(profileName);

            try
            {
                // The role is written before registration because Register is given profile.Name
                // as the role. Calling UpdateRole on every create also resets an existing role's
                // permissions to exactly the profile set.
                AccountTableHelper.UpdateRole(profile.Name, profile.ToPermissionMap());

                // If the account already exists, registration is skipped and only a new key is
                // issued, so calling Create again rotates the key instead of failing.
                if (AccountTableHelper.UserTable?.Rows.Find(profile.Name) == null)
                {
                    // API-key-only accounts never authenticate with this password. It is generated
                    // once and discarded so the password hash cannot serve as a second credential,
                    // while the shared registration path still validates and audits creation.
                    string unusedPassword = GenerateUnusedPassword();
                    var registration = _accountService.Register(profile.Name, unusedPassword, unusedPassword, profile.Name, GetUser());
                    if (registration is not OkResult)
                        return registration;
                }

                return IssueApiKey(profile);
            }
            catch (Exception ex)
            {
                EslController.LogException("ESLConnect profile creation: " + ex.Message);
                return StatusCode(500, ex.Message);
            }
        }

        [Permissions(Permission.EslConnectManageApiKey, Permission.UpdateUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        // RegenerateApiKey rotates the key of an existing profile account and resets the
        // account's role to the profile's own permission set. The browser receives
        // the cleartext key once; regeneration therefore doubles as the export path.
        public IActionResult RegenerateApiKey(string profileName)
        {
            if (!SystemHelper.IsBleOnly)
                return NotFound();

            var profile = EslConnectApiProfile.Find(profileName);
            if (profile == null)
                return BadRequest("Unknown ESLConnect API profile.");

            var user = GetUser(profile.Name);
            if (user == null)
                return Conflict("This ESLConnect account does not exist yet.");

            // The comparison ignores case. If the account has been moved to another role, the
            // profile role is not reset and no key is issued for it.
            if (!string.Equals(user.Role, profile.Name, StringComparison.OrdinalIgnoreCase))
                return Conflict($"'{profile.Name}' no longer uses its own role. Restore it in user management, or manage its key there.");

            // The caller must be allowed to change this account's credentials. The attribute
            // permissions alone are not enough.
            if (!_accountService.HasPasswordChangeAuthorization(user, GetUser()))
                return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Strings.NoPermissionAction };

            try
            {
                AccountTableHelper.UpdateRole(profile.Name, profile.ToPermissionMap());
                return IssueApiKey(profile);
            }
            catch (Exception ex)
            {
                EslController.LogException("ESLConnect key regeneration: " + ex.Message);
                return StatusCode(500, ex.Message);
            }
        }

        // IssueApiKey generates and stores a globally unique cleartext key for the profile account
        // through the account service.
        private IActionResult IssueApiKey(EslConnectApiProfile profile)
        {
            Guid apiKey = AccountTableHelper.GenerateRandomUniqueApiKey(out string errorMsg);
            // Guid.Empty is the failure signal, and errorMsg then carries the reason.
            if (apiKey.Equals(Guid.Empty))
                return StatusCode(500, errorMsg);

            // Format "D" gives 36 characters in 8-4-4-4-12 groups with hyphens, upper-cased here.
            // This cleartext is returned to the browser only in this response.
            string cleartextKey = apiKey.ToString("D").ToUpperInvariant();
            var result = _accountService.ChangeApiKey(profile.Name, cleartextKey);
            if (result is not OkResult)
                return result;

            return Json(new { success = true, profileName = profile.Name, cleartextKey });
        }

        private static string GenerateUnusedPassword()
        {
            // The 48 random bytes encode to 64 Base64 characters. The fixed "aA1!" suffix
            // guarantees an upper-case letter, a lower-case letter, a digit and a symbol, so the
            // password passes any complexity rule no matter what the random part happens to
            // contain.
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)) + "aA1!";
        }

        // CreateViewModel gathers only display state.
        private ESLConnectViewModel CreateViewModel()
        {
            // With no users yet, the setup link points to registration instead of user management.
            bool hasEwsUsers = GetEwsUserCount() > 0;

            return new ESLConnectViewModel
            {
                Endpoint = EslKeySyncHelper.Endpoint,
                ApiKeyPortalUrl = BuildApiKeyPortalUrl(),
                EwsServerConfigPortalUrl = BuildServerConfigPortalUrl(),
                EwsApiKeySetupUrl = hasEwsUsers ? Url.Action(nameof(AccountController.ManageUsers), "Account") : Url.Action(nameof(AccountController.Register), "Account"),
                HasEwsUsers = hasEwsUsers,
                EwsApiKeyConfigured = AccountTableHelper.HasUsersWithApiKey,
                WorkspaceApiKeyConfigured = EslKeySyncHelper.HasWorkspaceApiKeyConfigured,
                MaskedWorkspaceApiKey = MaskApiKey(Mivanix.EslControl.Properties.Settings.Default.DecryptedEslConnectApiKey),
                StoredKeyCount = GetStoredKeyCount(),
                HasConnectedBleGateway = GetHasConnectedBleGateway(),
                CanManageApiProfiles = CurrentUserHasPermissions(Permission.EslConnectManageApiKey, Permission.UpdateUser, Permission.CreateUser),
                ApiProfiles = DescribeProfiles()
            };
        }

        // DescribeProfiles enumerates the fixed profile catalog and reports each account's state,
        // flagging drift (role mismatch, added permissions, missing keys) so the operator sees divergence
        // from the profile. Role permissions are read only for users who may read roles.
        private List<ESLConnectApiProfileModel> DescribeProfiles()
        {
            bool canReadRoles = CurrentUserHasPermissions(Permission.RoleRead);
            // Role-read permission is checked once and shared by every profile, rather than being
            // checked per row.
            return EslConnectApiProfile.All.Select(profile => DescribeProfile(profile, canReadRoles)).ToList();
        }

        private ESLConnectApiProfileModel DescribeProfile(EslConnectApiProfile profile, bool canReadRoles)
        {
            var model = new ESLConnectApiProfileModel { Name = profile.Name, CanWrite = profile.CanWrite };
            try
            {
                var row = AccountTableHelper.UserTable?.Rows.Find(profile.Name);
                model.UserExists = row != null;
                // A key counts as present only when the APIKEYHASH column holds non-blank text. A
                // DBNull value reads as null here.
                model.HasApiKey = row != null && !string.IsNullOrWhiteSpace(row["APIKEYHASH"] as string);
                // RoleMismatch is false when the account does not exist. The comparison ignores
                // case, matching the check in RegenerateApiKey.
                model.RoleMismatch = row != null && !string.Equals(Convert.ToString(row["ROLE"]), profile.Name, StringComparison.OrdinalIgnoreCase);
                model.RoleExists = AccountTableHelper.RoleTable?.Rows.Find(profile.Name) != null;

                // Extra permissions are listed only when the role exists and the viewer may read
                // roles. Otherwise the list keeps its default.
                if (model.RoleExists && canReadRoles)
                    model.UnexpectedPermissions = GetUnexpectedPermissions(profile);
            }
            catch
            {
            }
            // When a lookup throws, the model is returned with the flags set before the failure
            // and the rest left at defaults, so one bad row does not break the page.
            return model;
        }

        private List<string> GetUnexpectedPermissions(EslConnectApiProfile profile)
        {
            // Named roles are least-privilege profiles. Any extra grant, including an operator's
            // manual edit, is reported.
            return _accountService.GetPermissions(profile.Name)
                .Where(entry => entry.Value && !profile.Permissions.Contains(entry.Key))
                .Select(entry => entry.Key.ToString())
                .ToList();
        }

        private bool CurrentUserHasPermissions(params Permission[] permissions)
        {
            try
            {
                // A deployment-admin session passes every permission check.
                if (DeploymentAdminAuthentication.IsDeploymentAdminSession(HttpContext))
                    return true;

                var users = TableHelper.Users;

                // On an on-premise server whose user table is still empty, only the "ADMIN"
                // session user is accepted. Cloud deployments skip this and require a user role.
                if (!DeploymentProfile.IsCloud && (users == null || users.Rows.Count == 0))
                    return GetSessionUsername()?.Equals("ADMIN", StringComparison.OrdinalIgnoreCase) == true;
                var currentUser = GetUser();
                // The current user's role must be one of the roles granting all the requested
                // permissions, as resolved by Authorization.GetRoles.
                return currentUser != null && Authorization.GetRoles(permissions).Contains(currentUser.Role);
            }
            catch
            {
                // Any failure during the check denies, so the page hides management controls
                // instead of erroring.
                return false;
            }
        }

        private string GetSessionUsername()
        {
            HttpContext.Session.TryGetValue("user", out var user);
            // Encoding.Default is UTF-8 on .NET 8. An absent or empty session value gives null.
            return user is { Length: > 0 } ? System.Text.Encoding.Default.GetString(user) : null;
        }

        private static string BuildApiKeyPortalUrl()
        {
            // Setting Query replaces any query string already on the Endpoint, so the portal link
            // always carries exactly this one parameter.
            var uri = new UriBuilder(EslKeySyncHelper.Endpoint)
            {
                Query = "open=eslconnect-api-key"
            };
            return uri.Uri.ToString();
        }

        private static string BuildServerConfigPortalUrl()
        {
            var uri = new UriBuilder(EslKeySyncHelper.Endpoint)
            {
                Query = "open=esl-server-config"
            };
            return uri.Uri.ToString();
        }

        private static string MaskApiKey(string apiKey)
        {
            // A null or blank key masks to an empty string, which the page uses when no workspace
            // key is stored.
            if (string.IsNullOrWhiteSpace(apiKey))
                return string.Empty;

            var trimmed = apiKey.Trim();
            // At most the first 12 characters are kept. For example, a 40-character key shows 12
            // characters followed by "...", and a 9-character key shows all 9 followed by "...".
            var prefixLength = Math.Min(trimmed.Length, 12);
            return trimmed.Substring(0, prefixLength) + "...";
        }

        private static int GetStoredKeyCount()
        {
            try
            {
                return EslKeysTableHelper.GetEslKeyCount();
            }
            catch
            {
                // A failed count shows as 0 so the page still renders.
                return 0;
            }
        }

        private static bool GetHasConnectedBleGateway()
        {
            try
            {
                // The gateway must be connected and carry the BleHpg flag. SG4_Argus is excluded
                // even when its variant includes that flag.
                return EslNetworkController.BaseStations.Any(ebs =>
                    ebs.Connected &&
                    (ebs.Variant & BaseStationVariant.BleHpg) != 0 &&
                    ebs.Variant != BaseStationVariant.SG4_Argus);
            }
            catch
            {
                return false;
            }
        }

        private static int GetEwsUserCount()
        {
            try
            {
                // A missing user table counts as zero users.
                return TableHelper.Users?.Rows.Count ?? 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
