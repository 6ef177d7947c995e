/*
 * Serves the account area of the web application: sign-in, the deployment administrator recovery
 * bootstrap, user and role management, API keys, profile images, notifications and per-user
 * display preferences. Most actions first check the caller's password or authorization. They then
 * hand the table work to AccountService or AccountTableHelper and turn the results into JSON,
 * views or status codes. Sign-in state lives in the session: "user" holds the signed-in name, and
 * Authenticate also sets or clears the fallback-users, deployment-admin and bootstrap markers that
 * later requests read. Language, auto-update and colorblind preferences are resolved with the same
 * precedence in each setter and written to both a cookie and the user record. Authenticate and
 * GetUserView call those setters to keep the two in step.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.Services;
using Mivanix.EslControl;
using Mivanix.EslSecurity;
using SkiaSharp;
using System.Data;
using System.Globalization;
using System.Text;
using EslCoreWebApplication.General;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Builds on UserController, whose GetUser overloads are called here with no argument for the
    /// acting user and with a name for a chosen target user.
    /// </summary>
    public class AccountController : UserController
    {
        /// <summary>
        /// Checked at the start of Authenticate; until it reports initialized, sign-in is answered
        /// with a link to the waiting page instead of checking credentials.
        /// </summary>
        private readonly EslControllerInitializerSingleton _initializer;
        private readonly AccountService _accountService;
        /// <summary>
        /// Deployment administrator sign-in and its first-run recovery password state; Login,
        /// Authenticate and SetRecoveryPassword all consult these two fields.
        /// </summary>
        private readonly DeploymentAdminAuthentication _deploymentAdmin;
        private readonly DeploymentAdminBootstrap _deploymentAdminBootstrap;

        public AccountController(EslControllerInitializerSingleton initializer, AccountService accountService, DeploymentAdminAuthentication deploymentAdmin = null, DeploymentAdminBootstrap deploymentAdminBootstrap = null)
        {
            _initializer = initializer;
            _accountService = accountService;
            // Both deployment administrator helpers are optional parameters; when none is supplied
            // a fresh instance is made, so the fields are never null.
            _deploymentAdmin = deploymentAdmin ?? new DeploymentAdminAuthentication();
            _deploymentAdminBootstrap = deploymentAdminBootstrap ?? new DeploymentAdminBootstrap();
        }

        /// <summary>
        /// The account landing page renders the Manage view directly.
        /// </summary>
        [Permissions(Permission.Account)]
        public IActionResult Index()
        {
            return View("Manage");
        }

        [AllowAnonymous]
        public IActionResult Login(bool timedOut = false, bool firstUserCreated = false, bool recoveryPasswordSet = false)
        {
            // The logout reason and database change markers are read before any session clear
            // below, so the login page can still show why the previous session ended.
            var databaseChanged = HttpContext.Session.GetString("logoutReason") == "databaseChanged";
            var databaseRestored = databaseChanged && HttpContext.Session.GetString("databaseChangeType") == "restored";
            var databaseCachingReEnabled = HttpContext.Session.GetString("databaseChangeWarning") == "cachingReEnabled";

            // A database change or a freshly created first user takes precedence over the time-out
            // notice; e.g. timedOut=true with firstUserCreated=true ends up as timedOut=false.
            if (firstUserCreated || databaseChanged)
                timedOut = false;

            // Any of these three cases discards the old session, so stale sign-in markers cannot
            // carry over into the next login.
            if (timedOut || firstUserCreated || databaseChanged)
                HttpContext.Session.Clear();

            var loginModel = new LoginViewModel(timedOut, firstUserCreated, databaseChanged) { RecoveryPasswordSet = recoveryPasswordSet, DatabaseRestored = databaseRestored, DatabaseCachingReEnabled = databaseCachingReEnabled };
            // The deployment administrator fields of the model stay at their defaults unless the
            // feature is enabled.
            if (_deploymentAdmin.IsEnabled)
            {
                var bootstrapState = _deploymentAdminBootstrap.State;
                loginModel.DeploymentAdminBootstrapPending = bootstrapState == DeploymentAdminBootstrapState.BootstrapPending;

                var usersTable = TableHelper.Users;
                var databaseAvailable = DeploymentAdminAuthentication.IsDatabaseAvailable(usersTable);
                var tableEmpty = DeploymentAdminAuthentication.IsConnectedUsersTableEmpty(usersTable);
                // Whether the deployment administrator sign-in is offered depends on the
                // EWS_DEPLOYMENT_PROFILE environment variable, the fixed account name admin,
                // database reachability and whether the connected users table is empty.
                loginModel.DeploymentAdminSignInRequired = DeploymentAdminPolicy.CanAuthenticate(Environment.GetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE"), "admin", databaseAvailable, tableEmpty);
                if (loginModel.DeploymentAdminSignInRequired)
                {
                    var credentialStatus = _deploymentAdmin.GetCredentialStatus(out var diagnostics);
                    // The credential counts as available only when its status is Available and the
                    // bootstrap also holds a usable credential; the status is reported either way.
                    loginModel.DeploymentAdminCredentialAvailable = credentialStatus == DeploymentAdminCredentialStatus.Available && _deploymentAdminBootstrap.HasUsableCredential;
                    _deploymentAdmin.ReportCredentialStatus(credentialStatus, diagnostics);
                }
            }
            return View("Login", loginModel);
        }

        /// <summary>
        /// Allows the user to log out of the application
        /// </summary>
        /// <returns>IActionResult</returns>
        [HttpGet]
        public IActionResult Logout()
        {
            // Clearing the whole session removes the user name together with every deployment
            // admin, bootstrap and fallback marker set at sign-in.
            HttpContext.Session.Clear();
            return Json(Ok());
        }

        public IActionResult NoPermission()
        {
            // The denial message is a one-shot value: it is removed after reading, so reloading
            // this page shows no stale text.
            var denialMessage = HttpContext.Session.GetString("PermissionDenialMessage");
            HttpContext.Session.Remove("PermissionDenialMessage");
            return View("NoPermission", denialMessage);
        }

        [Permissions(Permission.AddUser)]
        public IActionResult Register()
        {
            return View("Register");
        }

        [Permissions(Permission.ManageRoles)]
        public IActionResult ManageRoles()
        {
            return View("ManageRoles");
        }

        [Permissions(Permission.ManageRoles)]
        public IActionResult RoleHierarchy()
        {
            return View("RoleHierarchy");
        }

        [Permissions(Permission.AddUser)]
        public IActionResult ManageUsers()
        {
            var user = GetUser();
            // The ordered role list goes to the view alongside the model built for the acting
            // user.
            ViewData["RolesList"] = _accountService.GetOrderedRoles();
            return View(_accountService.GetUserManagerModel(user));
        }

        [Permissions(Permission.Account)]
        [HttpGet]
        public IActionResult GetCurrentUser()
        {
            var user = GetUser();
            // Without a resolved user the request gets 401 instead of an empty payload.
            return user is null ? (IActionResult)Unauthorized() : Json(new { username = user.Username, image = user.Image });
        }

        [Permissions(Permission.ManageRoles)]
        [HttpGet]
        public IActionResult GetRoles()
        {
            return new JsonResult(_accountService.GetOrderedRoles());
        }

        [Permissions(Permission.ManageRoles)]
        [HttpGet]
        public IActionResult GetPermissionsChecked(string role)
        {
            // An empty role name falls back to the first role in the ordered list, so the partial
            // always renders some role's permissions.
            if (string.IsNullOrEmpty(role))
                role = _accountService.GetOrderedRoles().First();
            return PartialView("_VerbosePermissionsPartial", new Authorization(_accountService.GetPermissions(role)).verbosePermissions);
        }

        [Permissions]
        [HttpGet]
        public IActionResult GetPermissions()
        {
            // A deployment admin session gets the full permission set without any users table
            // lookup.
            if (DeploymentAdminAuthentication.IsDeploymentAdminSession(HttpContext))
                return Json(PermissionHelper.GodMode);

            var user = GetUser();
            if (user == null)
            {
                // With no resolved user, the cloud profile refuses the request with 401, while
                // every other profile returns the full permission set.
                return Mivanix.EslSecurity.DeploymentProfile.IsCloud
                    ? (IActionResult)Unauthorized()
                    : Json(PermissionHelper.GodMode);
            }

            // Otherwise the permissions come from the user's role.
            return Json(_accountService.GetPermissions(user.Role));
        }

        /// <summary>
        /// Signs a user in and answers with the URL the client should open next as the body of a
        /// 200 response; bad credentials return 400 and a lockout returns 429 with a Retry-After
        /// header. Besides the loginlimit rate limiting policy, LoginAttemptTracker keys failures
        /// by remote address and user name.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [EnableRateLimiting("loginlimit")]
        [AllowAnonymous]
        public IActionResult Authenticate([FromForm] User userParam, string refController, string refAction)
        {
            // Before initialization finishes no credentials are checked; the client is sent to the
            // Home waiting page, which carries the original destination along.
            if (!_initializer.IsInitialized)
            {
                if (!string.IsNullOrEmpty(refController))
                {
                    // refAction is dropped when it is empty or index, so refController=ESL with
                    // refAction=Index yields a waiting URL with only refController, while
                    // refAction=Edit keeps both.
                    var actionResult = string.IsNullOrEmpty(refAction) || refAction.Equals("index", StringComparison.OrdinalIgnoreCase)
                        ? Url.Action("Waiting", "Home", new
                        {
                            refController
                        })
                        : Url.Action("Waiting", "Home", new
                        {
                            refController,
                            refAction
                        });
                    return Ok(actionResult);
                }
                else
                {
                    return Ok(Url.Action("Waiting", "Home"));
                }
            }

            // The remote address may be unknown, in which case null is passed to the tracker.
            var remoteIp = HttpContext.Connection.RemoteIpAddress?.ToString();
            // The lockout is checked before the password is looked at, so a locked address and
            // name pair gets 429 even with correct credentials.
            var retryAfter = LoginAttemptTracker.GetRetryAfter(remoteIp, userParam.Username);
            if (retryAfter is not null)
            {
                return TooManyLoginAttempts(retryAfter.Value);
            }

            var usersTable = TableHelper.Users;
            var cloudProfile = Mivanix.EslSecurity.DeploymentProfile.IsCloud;
            var databaseAvailable = DeploymentAdminAuthentication.IsDatabaseAvailable(usersTable);
            var deploymentAdminAuthenticated = false;
            // Deployment admin credentials are tried only on the cloud profile and only once the
            // bootstrap holds a usable credential; elsewhere the flag stays false.
            if (cloudProfile && _deploymentAdminBootstrap.HasUsableCredential)
            {
                deploymentAdminAuthenticated = _deploymentAdmin.TryAuthenticate(userParam.Username, userParam.Password, usersTable, databaseAvailable);
            }
            // Empty table + magic credentials.
            var firstTimeAdmin = !cloudProfile
                && usersTable.Rows.Count == 0
                && (userParam.Username?.Equals("ADMIN", StringComparison.OrdinalIgnoreCase) ?? false)
                && (userParam.Password?.Equals("ADMIN", StringComparison.OrdinalIgnoreCase) ?? false);
            // Regular accounts go through VerifyUser, which signals a bad name or password by
            // throwing; the deployment admin and first-time admin paths skip it.
            if (!deploymentAdminAuthenticated && !firstTimeAdmin)
            {
                try
                {
                    AccountTableHelper.VerifyUser(userParam.Username, userParam.Password);
                }
                catch
                {
                    // Recording the failure and then re-reading the lockout means the attempt that
                    // triggers the lockout already answers 429 rather than one more 400.
                    LoginAttemptTracker.RecordFailure(remoteIp, userParam.Username);
                    retryAfter = LoginAttemptTracker.GetRetryAfter(remoteIp, userParam.Username);
                    if (retryAfter is not null)
                    {
                        return TooManyLoginAttempts(retryAfter.Value);
                    }

                    return BadRequest(Languages.Strings.IncorrectCredentials);
                }
            }

            // From here on the sign-in has succeeded, and that is reported to the tracker for this
            // address and name.
            LoginAttemptTracker.RecordSuccess(remoteIp, userParam.Username);
            // The session user name stored here is what later requests and GetUserView read back.
            HttpContext.Session.SetString("user", userParam.Username);
            // The ewsFallbackUsers marker is set when a regular sign-in came from a disconnected
            // users table, or when the first-time admin signed in with no database; otherwise any
            // earlier marker is removed.
            if (!deploymentAdminAuthenticated && (DeploymentAdminAuthentication.IsDisconnectedUsersTable(usersTable) || (firstTimeAdmin && !databaseAvailable)))
                HttpContext.Session.SetString("ewsFallbackUsers", "1");
            else
                HttpContext.Session.Remove("ewsFallbackUsers");
            // Stamps this user's activity at the moment of sign-in for the session time-out
            // tracking.
            SessionTimeoutHelper.RecordActivity(userParam.Username);
            // The deployment admin and bootstrap markers are always written or cleared on this
            // path, so markers from a previous session never survive a new sign-in.
            if (deploymentAdminAuthenticated)
            {
                DeploymentAdminAuthentication.SetDeploymentAdminSession(HttpContext);
                if (_deploymentAdminBootstrap.State == DeploymentAdminBootstrapState.BootstrapPending)
                    DeploymentAdminBootstrap.SetBootstrapSession(HttpContext);
                else
                    DeploymentAdminBootstrap.ClearBootstrapSession(HttpContext);
            }
            else
            {
                DeploymentAdminAuthentication.ClearDeploymentAdminSession(HttpContext);
                DeploymentAdminBootstrap.ClearBootstrapSession(HttpContext);
            }

            // These run after the session user name is stored, so each preference's precedence
            // chain and its UserSettings write apply to the account that just signed in.
            SetLanguage();
            AutoUpdate();
            Colorblind();

            // A pending bootstrap sends the deployment admin straight to the recovery password
            // page, ahead of any other destination.
            if (deploymentAdminAuthenticated && DeploymentAdminBootstrap.IsBootstrapSession(HttpContext))
                return Ok(Url.Action("SetRecoveryPassword", "Account"));

            // The first-time admin is sent to Register to create the real first account when the
            // database is reachable, otherwise to Home.
            if (firstTimeAdmin)
                return Ok(databaseAvailable
                    ? Url.Action("Register", "Account")
                    : Url.Action("Index", "Home"));
            // A requested return target wins over the permission-based start page; refController
            // '/ESL' with an empty refAction becomes '~/ESL', while refAction 'Edit' builds the
            // Edit action URL for that controller.
            if (!string.IsNullOrEmpty(refController))
            {
                return string.IsNullOrEmpty(refAction) || refAction.ToLower() == "index"
                    ? Ok(Url.Content("~/" + refController.TrimStart('/', '\\')))
                    : Ok(Url.Action(refAction, refController));
            }

            // Deployment admins always start at Home, without the role lookup below.
            if (deploymentAdminAuthenticated)
            {
                return Ok(Url.Content("~/Home"));
            }

            // A session name with no matching user record also lands on Home.
            var startupUser = GetUser();
            if (startupUser == null)
            {
                return Ok(Url.Content("~/Home"));
            }

            // Candidate start pages, one per permission, added from Dashboard down to Templates;
            // the loop below stops at the first entry the user's role allows.
            Dictionary<Mivanix.EslControl.Permission, string> order = new(){
                {Mivanix.EslControl.Permission.Dashboard, "Home"},
                {Mivanix.EslControl.Permission.QuickLink, "Link/QuickLink"},
                {Mivanix.EslControl.Permission.ManageESL, "ESL"},
                {Mivanix.EslControl.Permission.Link, "Link"},
                {Mivanix.EslControl.Permission.ManageEBS, "EBS"},
                {Mivanix.EslControl.Permission.Products, "Products"},
                {Mivanix.EslControl.Permission.Account, "Account"},
                {Mivanix.EslControl.Permission.Templates, "Template"},

            };

            // If the role holds none of these permissions, start stays empty and the user is sent
            // to the application root '~/'.
            var start = "";

            foreach (var orderKV in order)
            {
                // The role row is found by key in the roles table; e.g. a role lacking Dashboard
                // but holding QuickLink starts at Link/QuickLink.
                if (Mivanix.EslControl.PermissionHelper.HasPermissions(Mivanix.EslControl.TableHelper.Roles.Rows.Find(startupUser.Role), orderKV.Key))
                {
                    start = orderKV.Value;
                    break;
                }
            }

            return Ok(Url.Content("~/" + start));
        }

        /// <summary>
        /// Builds the 429 answer: the wait is rounded up to whole seconds with a floor of one, so
        /// 2.3 s becomes 3 and 0.2 s or zero becomes 1, and the body reuses the incorrect
        /// credentials text.
        /// </summary>
        private IActionResult TooManyLoginAttempts(TimeSpan retryAfter)
        {
            var retryAfterSeconds = Math.Max(1, (int)Math.Ceiling(retryAfter.TotalSeconds));
            Response.Headers.RetryAfter = retryAfterSeconds.ToString(CultureInfo.InvariantCulture);
            return StatusCode(StatusCodes.Status429TooManyRequests, Languages.Strings.IncorrectCredentials);
        }

        [HttpGet]
        public IActionResult SetRecoveryPassword()
        {
            // The page is shown only while the session carries the bootstrap marker and the
            // bootstrap is still pending; otherwise the session is dropped and the user returns to
            // Login.
            if (!DeploymentAdminBootstrap.IsBootstrapSession(HttpContext) || _deploymentAdminBootstrap.State != DeploymentAdminBootstrapState.BootstrapPending)
            {
                HttpContext.Session.Clear();
                return RedirectToAction(nameof(Login));
            }

            return View("SetRecoveryPassword");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetRecoveryPassword(string password, string passwordConfirm)
        {
            // Same double guard as the GET action, answered with 401 for the posting client.
            if (!DeploymentAdminBootstrap.IsBootstrapSession(HttpContext) || _deploymentAdminBootstrap.State != DeploymentAdminBootstrapState.BootstrapPending)
            {
                HttpContext.Session.Clear();
                return Unauthorized();
            }

            // Checks run in order: both fields present, exact ordinal match, at least 15
            // characters, then different from the current credential; e.g. a 14-character password
            // that matches its confirmation still fails on length.
            if (string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(passwordConfirm))
                return BadRequest(Languages.Strings.FillAllFields);
            if (!string.Equals(password, passwordConfirm, StringComparison.Ordinal))
                return BadRequest(Languages.Strings.PasswordsDoNotMatch);
            if (password.Length < 15)
                return BadRequest(Languages.Strings.RecoveryPasswordMinimumLength);
            if (_deploymentAdminBootstrap.IsCurrentPassword(password))
                return BadRequest(Languages.Strings.RecoveryPasswordMustDiffer);

            try
            {
                // A non-empty LastError after a completed save is logged but does not fail the
                // request.
                _deploymentAdminBootstrap.SetRecoveryPassword(password);
                if (!string.IsNullOrWhiteSpace(_deploymentAdminBootstrap.LastError))
                    EslController.LogException("Deployment administrator bootstrap: " + _deploymentAdminBootstrap.LastError);

                // Removing the bootstrap marker ends the forced redirect and leaves a normal
                // deployment admin session.
                DeploymentAdminBootstrap.ClearBootstrapSession(HttpContext);
                return Ok(Url.Content("~/Home"));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
            {
                // Only file, access and invalid operation failures become a 500 with a localized
                // message; any other exception propagates.
                EslController.LogException("Saving deployment administrator recovery password: " + ex.Message);
                return StatusCode(StatusCodes.Status500InternalServerError, Languages.Strings.RecoveryPasswordSaveFailed);
            }
        }

        /// <summary>
        /// Controls the registration of users. 
        /// 
        /// The first person to regiter must have the Administrator role. 
        /// This first user is told used to admit other users if they are allowed to via their role.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="passwordConfirm">Confirm password</param>
        /// <param name="role">Assigned role</param>
        /// <returns>IActionResult</returns>
        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Register(string username, string password, string passwordConfirm, string role)
        {
            // Registration is refused while the users table is not backed by the database.
            if (!DeploymentAdminAuthentication.IsDatabaseAvailable(TableHelper.Users))
                return BadRequest("User accounts are temporarily unavailable. Please wait for the database connection to recover and sign in again.");
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(passwordConfirm))
                return BadRequest(Languages.Strings.FillAllFields);
            if (!password.Equals(passwordConfirm))
                return BadRequest(Languages.Strings.PasswordsDoNotMatch);
            // The very first account ignores the posted role and takes the first admin role from
            // the ordered list; if no role counts as admin, the request is rejected.
            if (TableHelper.Users.Rows.Count == 0)
            {
                role = _accountService.GetOrderedRoles()?.FirstOrDefault(PermissionHelper.RoleIsAdmin);
                if (string.IsNullOrEmpty(role))
                    return BadRequest(Languages.Strings.FirstUserMustBeAdmin);
            }
            // The service signals a first user by returning a RedirectResult and any other success
            // with OkResult; every other result is an error passed straight back.
            var registerResult = _accountService.Register(username, password, passwordConfirm, role, GetUser());

            if (registerResult is RedirectResult)
            {
                // After the first user is created the session is cleared, and the client is
                // pointed to Login with firstUserCreated set, so the login page shows that notice.
                HttpContext.Session.Clear();
                return Json(new { isFirstUser = true, nextUrl = Url.Action("Login", "Account", new { firstUserCreated = true }) });
            }
            else if (registerResult is OkResult)
                return Json(new { isFirstUser = false });
            else
                return registerResult;
        }

        [Permissions(Permission.EditRoles)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetPermissions(string role, List<VerbosePermission> permissions, string newRoleName = null)
        {
            // Builds the permission map from the posted list and skips any entry whose name is not
            // a Permission member; a repeated name makes Add throw, so the first value for it is
            // kept.
            Dictionary<Mivanix.EslControl.Permission, bool> userRightsDict = new();
            foreach (VerbosePermission perm in permissions)
            {
                try
                {
                    userRightsDict.Add((Mivanix.EslControl.Permission)Enum.Parse(typeof(Mivanix.EslControl.Permission), perm.Name), perm.On);
                }
                catch { }
            }
            var result = this._accountService.SetPermissions(role, newRoleName, userRightsDict);

            // Only an exact OkResult becomes the JSON success reply; any other result, errors
            // included, passes through unchanged.
            return result.GetType() == typeof(OkResult) ? Json(Ok()) : result;
        }

        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetRoles(string password, string username, string role)
        {
            try
            {
                // The acting user must retype their own password before another account's role
                // changes; any exception from the check yields 400.
                AccountTableHelper.VerifyUser(GetUser()?.Username, password);
            }
            catch
            {
                return BadRequest(Languages.Strings.PasswordIncorrect);
            }

            var userSelf = GetUser();
            // userSelected is the target found by name and userSelf the acting user; both go to
            // SetRole together with the requested role.
            var userSelected = GetUser(username);
            if (userSelected == null)
                return BadRequest("Username unknown");

            var result = this._accountService.SetRole(userSelected, role, userSelf);
            return result.GetType() == typeof(OkResult) ? Json(Ok()) : result;
        }

        [Permissions(Permission.EditRoles)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetRolesHierarchy(string[] roles)
        {
            // The posted role order goes to the service, and its result is returned as is.
            return this._accountService.SetRolesHierarchy(roles);
        }

        [Permissions(Permission.EditRoles)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RemoveRole(string role)
        {
            var result = this._accountService.RemoveRole(role);
            // RemoveRole reports success as OkObjectResult; on success a warning notification
            // formatted with the removed role's name is added before the JSON reply.
            if (result.GetType() == typeof(OkObjectResult))
            {
                NotificationsHandler.AddNotification(string.Format(Languages.Strings.UsersWithNonExistentRoles, role), NotificationsHandler.NotificationType.Warning);
                return Json(Ok());
            }
            return result;
        }

        /// <summary>
        /// Verifies the current user's password and sets the new password for the user.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="oldPassword">The current user's password</param>
        /// <param name="newPassword">The new password</param>
        /// <param name="passwordConfirm">Confirm password</param>
        /// <returns>IActionResult</returns>
        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ChangePassword(string username, string oldPassword, string newPassword, string passwordConfirm)
        {
            try
            {
                // The caller's own current password is checked first, before the target account or
                // the new password is looked at.
                Mivanix.EslControl.AccountTableHelper.VerifyUser(GetUser()?.Username, oldPassword);
            }
            catch
            {
                return BadRequest(Languages.Strings.PasswordIncorrect);
            }

            var user = GetUser(username);
            if (user == null)
                return BadRequest("Username unknown");
            // The service decides whether the acting user may change this account's credentials; a
            // refusal is a 403 with a localized message.
            if (!_accountService.HasPasswordChangeAuthorization(user, GetUser()))
            {
                return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Languages.Strings.NoPermissionAction };
            }

            if (newPassword != passwordConfirm)
                return BadRequest(Languages.Strings.PasswordsDoNotMatch);
            // Describe returns null when the new password satisfies the policy and an error text
            // otherwise.
            var passwordPolicyError = PasswordPolicy.Describe(username, newPassword);
            if (passwordPolicyError is not null)
                return BadRequest(passwordPolicyError);

            AccountTableHelper.ChangeUser(username: username, password: newPassword);
            // Changing one's own password clears the session, so the user must sign in again with
            // the new password.
            if (username.Equals(GetUser()?.Username))
                HttpContext.Session.Clear();
            return Json(Ok());
        }

        /// <summary>
        /// Generates a random API key for the user.
        /// </summary>
        /// <param name="username">User</param>
        /// <returns>IActionResult</returns>
        [Permissions(Permission.AddUser)]
        [HttpGet]
        [ValidateAntiForgeryToken]
        public IActionResult GetRandomApiKey(string username)
        {
            // The key comes from the service; StoreApiKey is the action that saves a key for the
            // user.
            var user = GetUser(username);
            if (user == null)
                return BadRequest("Username unknown");
            // API key actions are guarded by the same authorization rule as ChangePassword.
            if (!_accountService.HasPasswordChangeAuthorization(user, GetUser()))
            {
                return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Languages.Strings.NoPermissionAction };
            }

            return _accountService.GetUniqueRandomApiKey();
        }

        /// <summary>
        /// Verfies the new API key is unique and valid and then sets it.
        /// </summary>
        /// <param name="username">User</param>
        /// <param name="userapikey">User API Key</param>
        /// <returns>IActionResult</returns>
        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult StoreApiKey(string username, string userapikey)
        {
            var user = GetUser(username);
            if (user == null)
                return BadRequest("Username unknown");
            if (!_accountService.HasPasswordChangeAuthorization(user, GetUser()))
            {
                return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Languages.Strings.NoPermissionAction };
            }

            // The uniqueness and validity checks belong to ChangeApiKey; only an exact OkResult
            // becomes the JSON success reply.
            var result = _accountService.ChangeApiKey(username, userapikey);

            return result.GetType() == typeof(OkResult) ? Json(Ok()) : result;
        }

        /// <summary>
        /// Removes any API key of the user
        /// </summary>
        /// <param name="username">User</param>
        /// <returns>IActionResult</returns>
        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RevokeApiKey(string username)
        {
            var user = GetUser(username);
            if (user == null)
                return BadRequest("Username unknown");
            if (!_accountService.HasPasswordChangeAuthorization(user, GetUser()))
            {
                return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Languages.Strings.NoPermissionAction };
            }

            // RemoveApiKey reports success with the string OK in any letter case; any other string
            // is passed back as the error message.
            var result = AccountTableHelper.RemoveApiKey(username);
            if (result.Equals("OK", StringComparison.OrdinalIgnoreCase))
                return new OkObjectResult(Languages.Strings.LabelRevokeSuccess);
            return BadRequest(result);
        }

        [Permissions(Permission.AddUser)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DeleteUser(string username, string password)
        {
            try
            {
                // The acting user's password is required before any deletion.
                Mivanix.EslControl.AccountTableHelper.VerifyUser(GetUser()?.Username, password);
            }
            catch
            {
                return BadRequest(Languages.Strings.PasswordIncorrect);
            }

            User userSelected = GetUser(username);
            User userSelf = GetUser();
            // The service returns OkResult on success; any other result ends the request as is.
            var result = _accountService.RemoveUser(userSelected, userSelf);
            if (result.GetType() != typeof(OkResult))
                return result;

            // The user may delete themself; clear their session if that happens
            if (username.Equals(userSelf.Username))
                HttpContext.Session.Clear();

            return Json(Ok());
        }

        [Permissions(Permission.PreferenceForbid)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UploadProfile(IFormFile file)
        {
            try
            {
                string fileLocationServer;
                try
                {
                    // Upload rejects bad input with an ArgumentException, whose message becomes
                    // the 400 body; other failures fall to the outer catch.
                    fileLocationServer = await UploadFile.Upload(file);
                }
                catch (ArgumentException ex)
                {
                    return BadRequest(ex.Message);
                }

                // The uploaded file is loaded and then deleted once the scaled copy exists, so
                // only the encoded PNG in the user record remains.
                var image = Mivanix.EslControl.EslImgLayout.LoadImageFromFile(fileLocationServer);
                // Scale the image down to 200 pixels wide so that it does not take up too much space
                var info = new SKImageInfo(200, (int)(200d * (float)image.Height / (float)image.Width));
                // The height keeps the aspect ratio: an 800 x 600 upload becomes 200 x 150, and
                // the cast truncates, so 300 x 301 gives 200 x 200.
                SKBitmap scaledImage = image.Resize(info, new SKSamplingOptions(SKCubicResampler.Mitchell));
                ((SKNativeObject)image).Dispose();
                System.IO.File.Delete(fileLocationServer);

                using (MemoryStream imageStream = new MemoryStream())
                using (var wstream = new SKManagedWStream(imageStream))
                {
                    // The scaled bitmap is encoded as PNG into memory, and those bytes are saved
                    // as the acting user's image.
                    scaledImage.Encode((SKWStream)wstream, SKEncodedImageFormat.Png, 100);
                    var imageData = imageStream.ToArray();
                    AccountTableHelper.ChangeUser(username: GetUser()?.Username, image: imageData);
                }
                return Json(Ok());
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported with the file-not-found message.
                Mivanix.EslControl.EslController.LogException("UploadProfile: " + ex.Message);
                return BadRequest(Languages.Strings.FileNotFound);
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RemoveNotification(int notificationId)
        {
            // Notifications are removed for the acting user's name; a null name is passed when no
            // user resolves.
            NotificationsHandler.RemoveNotification(GetUser()?.Username, notificationId);
            return Json(Ok());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RemoveNotifications()
        {
            NotificationsHandler.RemoveNotifications(GetUser()?.Username);
            return Json(Ok());
        }

        /// <summary>
        /// Renders the layout partial for the current user; the browser's time zone and clock
        /// fields are passed in so the system time can be set if it never was.
        /// </summary>
        [HttpGet]
        public IActionResult GetUserView(
            string timezone,
            int second,
            int minute,
            int hour,
            int day,
            int month,
            int year)
        {
            var user = GetUser();
            if (user == null)
            {
                // With no resolved user, a placeholder is built from the raw session user name
                // bytes, decoded with Encoding.Default.
                HttpContext.Session.TryGetValue("user", out byte[] username);

                // NoUserExists is true only when the users table is empty; the preference setters
                // called here also rewrite their cookies and the user settings.
                user = new User()
                {
                    Username = username == null ? null : Encoding.Default.GetString(username),
                    Image = null,
                    NoUserExists = Mivanix.EslControl.TableHelper.Users.Rows.Count == 0,
                    Language = SetLanguage(),
                    AutoUpdate = AutoUpdate(),
                    Colorblind = Colorblind(),
                    Notifications = new List<NotificationModel>()
                };
            }
            
            // Only while the system time is unset is the client's reported time and zone applied.
            if (SystemHelper.TimeNotSet)
            {
                SystemHelper.SetTimeManually(true, timezone, second, minute, hour, day, month, year);
            }

            return PartialView("_LayoutPartial", user);
        }

        /// <summary>
        /// Precedence from lowest to highest: the application setting, the culture cookie, the
        /// stored user language, then the explicit culture argument.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public string SetLanguage(string culture = null)
        {
            string language = Mivanix.EslControl.Properties.Settings.Default.ApplicationLanguage;
            // The culture cookie has the form c=de-DE|uic=de-DE; splitting on c= and then on |
            // yields de-DE.
            language = this.Request.Cookies[CookieRequestCultureProvider.DefaultCookieName]?.Split("c=")[1].Split("|")[0] ?? language;
            language = GetUser()?.Language ?? language;
            language = culture ?? language;
            // The chosen language is written to the cookie, the user record and the culture used
            // for ESL images.
            SetLanguageCookie(language);
            UserSettings(language: language);
            Mivanix.EslControl.EslImageInfo.CultureInfo = new CultureInfo(language);
            return language;
        }

        private void SetLanguageCookie(string culture)
        {
            try
            {
                // The culture cookie lasts one year from now.
                Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
                new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1) });
            }
            catch
            {
                // Response can't be set after headers are sent (eg. when a view already executed Response.Flush()).
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public bool AutoUpdate(bool? AutoUpdate = null)
        {
            // A missing cookie value casts to null and defaults to true; the user's stored value
            // and then the argument override it in turn.
            bool autoUpdate = (bool?)StringCaster.Cast(this.HttpContext.Request.Cookies["AutoUpdate"], typeof(bool?)) ?? true;
            autoUpdate = GetUser()?.AutoUpdate ?? autoUpdate;
            autoUpdate = AutoUpdate ?? autoUpdate;
            SetCookie("AutoUpdate", autoUpdate);
            UserSettings(autoUpdate: autoUpdate);
            return autoUpdate;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public bool Colorblind(bool? Colorblind = null)
        {
            // Same precedence as AutoUpdate, but the default is false.
            bool colorblind = (bool?)StringCaster.Cast(this.HttpContext.Request.Cookies["Colorblind"], typeof(bool?)) ?? false;
            colorblind = GetUser()?.Colorblind ?? colorblind;
            colorblind = Colorblind ?? colorblind;
            SetCookie("Colorblind", colorblind);
            UserSettings(colorblind: colorblind);
            return colorblind;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ItemsPerPagePaginator(int itemsPerPage, string paginationController, string paginationAction)
        {
            // A page size outside the allowed options is replaced by 10, so a posted 37 is stored
            // as 10.
            if (!PaginationOptions.DefaultItemsPerPageOptions.Contains(itemsPerPage))
            {
                itemsPerPage = 10;
            }

            // The cookie key is derived from the controller and action names passed by the
            // paginated view.
            SetCookie(PaginationOptions.GetItemsPerPagePreferenceKey(paginationController, paginationAction), itemsPerPage);
            return NoContent();
        }

        /// <summary>
        /// A null value writes nothing and leaves any existing cookie untouched.
        /// </summary>
        private void SetCookie(string key, bool? value)
        {
            if (value.HasValue)
                HttpContext.Response.Cookies.Append(key, value.Value ? "true" : "false", GetPersistentCookieOptions());
        }

        private void SetCookie(string key, int value)
        {
            // The page-size cookie is marked essential, so cookie consent checks do not suppress
            // it.
            HttpContext.Response.Cookies.Append(key, value.ToString(), GetPersistentCookieOptions(isEssential: true));
        }

        /// <summary>
        /// Cookies last a year and are scoped to the application's base path, which is resolved
        /// from ~/.
        /// </summary>
        private CookieOptions GetPersistentCookieOptions(bool isEssential = false)
        {
            return new CookieOptions
            {
                Expires = DateTimeOffset.UtcNow.AddYears(1),
                Path = Url.Content("~/"),
                IsEssential = isEssential
            };
        }

        /// <summary>
        /// Only the given preference is passed on; the others, along with status and image, go as
        /// null. The JSON result is ignored by every caller in this class.
        /// </summary>
        private IActionResult UserSettings(string language = null, bool? autoUpdate = null, bool? colorblind = null)
        {
            Mivanix.EslControl.AccountTableHelper.ChangeUser(username: GetUser()?.Username, status: null, image: null, language: language, autoUpdate: autoUpdate, colorblind: colorblind);
            return Json(Ok());
        }
    }
}
