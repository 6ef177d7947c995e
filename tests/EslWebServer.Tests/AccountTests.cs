/*
 * Integration tests for accounts, roles, API keys and per-user settings in the web server. Each
 * test builds its own AppFactory host and drives it through HTTP clients that sign in with form
 * posts. Each test then checks both the HTTP answers and the rows written to the users, roles and
 * log tables through TableHelper and DatabaseHelper. Most tests start from FirstAdminAsync, whose
 * administrator admin1 signs and confirms with the Password constant, as the role and password
 * tests below show.
 */
using System.Data;
using System.Net;
using System.Text.Json;
using Mivanix.EslControl;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel; these need that because they change
    /// process-wide statics such as Settings.Default, environment variables and the shared tables.
    /// </summary>
    [Collection("Statics")]
    public class AccountTests
    {
        /// <summary>
        /// Used for every account the tests create; it passes the registration rule that turns down
        /// "short".
        /// </summary>
        private const string Password = "Secret-123";

        /// <summary>
        /// Form, imported statically from AppFactory, builds the form body from the name/value
        /// pairs. The response is returned unchecked so each test asserts its own status.
        /// </summary>
        private static async Task<HttpResponseMessage> Post(HttpClient client, string url, params (string, string)[] fields)
        {
            return await client.PostAsync(url, Form(fields));
        }

        /// <summary>
        /// Password and confirmation always match here, so a refusal comes from the name or the
        /// role.
        /// </summary>
        private static Task<HttpResponseMessage> Register(HttpClient admin, string username, string role)
        {
            return Post(admin, "/Account/Register", ("username", username), ("password", Password), ("passwordConfirm", Password), ("role", role));
        }

        [Fact]
        public async Task FirstAdministratorIsRegisteredOnAnEmptySystem()
        {
            using AppFactory factory = new();
            HttpClient setup = await factory.CreateBrowserAsync();
            // With no accounts yet, the login page mentions ADMIN, and admin/admin signs in only
            // to be sent to registration.
            Assert.Contains("ADMIN", await setup.GetStringAsync("/Account/Login"));

            // Authenticate answers with the next URL as the plain body rather than a redirect.
            HttpResponseMessage login = await Post(setup, "/Account/Authenticate", ("Username", "admin"), ("Password", "admin"));
            Assert.Equal("/Account/Register", await login.Content.ReadAsStringAsync());
            Assert.Contains("GetRoles", await setup.GetStringAsync("/Account/Register"));
            Assert.Contains("User", await setup.GetStringAsync("/Account/GetRoles"));

            // The first account becomes an administrator whatever role was asked for.
            HttpResponseMessage registered = await Register(setup, "Alice", "User");
            // The reply flags the first user and sends the browser back to the login page with
            // firstUserCreated set.
            JsonElement reply = JsonDocument.Parse(await registered.Content.ReadAsStringAsync()).RootElement;
            Assert.True(reply.GetProperty("isFirstUser").GetBoolean());
            Assert.Equal("/Account/Login?firstUserCreated=True", reply.GetProperty("nextUrl").GetString());
            // The row registered as "Alice" is found by the key "alice".
            Assert.True(PermissionHelper.RoleIsAdmin((string)TableHelper.Users.Rows.Find("alice")["ROLE"]));
            // Once a real account exists, the built-in sign-in is refused, tried here with
            // upper-case credentials.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(setup, "/Account/Authenticate", ("Username", "ADMIN"), ("Password", "ADMIN"))).StatusCode);
        }

        [Fact]
        public async Task SignInLandsOnTheFirstPermittedPageAndSignOutEndsTheSession()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Account")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Register(admin, "bob", "User")).StatusCode);

            HttpClient bob = await factory.CreateBrowserAsync();
            // refController and refAction name the page first asked for; Authenticate answers with
            // the path built from them.
            HttpResponseMessage login = await Post(bob, "/Account/Authenticate", ("Username", "bob"), ("Password", Password), ("refController", "Account"), ("refAction", "ManageUsers"));
            Assert.Equal("/Account/ManageUsers", await login.Content.ReadAsStringAsync());
            Assert.Equal("bob", JsonDocument.Parse(await bob.GetStringAsync("/Account/GetCurrentUser")).RootElement.GetProperty("username").GetString());
            Assert.Contains("bob (User)", await bob.GetStringAsync("/Account/GetUserView?timezone=UTC"));

            await bob.GetAsync("/Account/Logout");
            // Without X-Requested-With the request counts as a page load, so a missing session
            // gives a redirect to sign-in instead of an error status.
            bob.DefaultRequestHeaders.Remove("X-Requested-With");
            HttpResponseMessage page = await bob.GetAsync("/Account");
            // The redirect carries the page asked for (Account/Index) so that signing in can
            // return there.
            Assert.Equal("/Account/Login?refController=Account&refAction=Index", page.Headers.Location?.OriginalString);
        }

        [Fact]
        public async Task WrongPasswordsLockTheSignInForAWhile()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync("carol");
            HttpClient client = await factory.CreateBrowserAsync();
            // Stops one short of MaxFailures: each of these wrong passwords is still a plain 400.
            for (int i = 1; i < EslCoreWebApplication.General.LoginAttemptTracker.MaxFailures; i++)
            {
                HttpResponseMessage wrong = await Post(client, "/Account/Authenticate", ("Username", "carol"), ("Password", "wrong"));
                Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            }
            // The failure that reaches MaxFailures locks the sign-in: 429 with Retry-After in
            // whole seconds, which the test only requires to exceed 200.
            HttpResponseMessage locked = await Post(client, "/Account/Authenticate", ("Username", "carol"), ("Password", "wrong"));
            Assert.Equal(HttpStatusCode.TooManyRequests, locked.StatusCode);
            Assert.True(int.Parse(locked.Headers.GetValues("Retry-After").Single()) > 200);
            // While the lock lasts, even the right password gets 429.
            HttpResponseMessage right = await Post(client, "/Account/Authenticate", ("Username", "carol"), ("Password", Password));
            Assert.Equal(HttpStatusCode.TooManyRequests, right.StatusCode);
        }

        [Fact]
        public async Task AUserIsAddedAndDeletedWithTheAdministratorsPassword()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // The role is accepted in lower case ("user"). A later account's reply carries only
            // isFirstUser false, with no next URL.
            HttpResponseMessage added = await Register(admin, "bob", "user");
            Assert.Equal("{\"isFirstUser\":false}", await added.Content.ReadAsStringAsync());
            // Names are unique regardless of case: "BOB" is refused while "bob" exists.
            Assert.Equal(HttpStatusCode.BadRequest, (await Register(admin, "BOB", "User")).StatusCode);
            // "short" fails the password rule even though both fields match.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/Register", ("username", "eve"), ("password", "short"), ("passwordConfirm", "short"), ("role", "User"))).StatusCode);
            Assert.Contains("bob", await admin.GetStringAsync("/Account/ManageUsers"));

            // DeleteUser checks the posted password; a wrong one answers 400 and leaves the
            // account in place.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/DeleteUser", ("username", "bob"), ("password", "wrong"))).StatusCode);
            HttpResponseMessage deleted = await Post(admin, "/Account/DeleteUser", ("username", "bob"), ("password", Password));
            Assert.Equal("{\"statusCode\":200}", await deleted.Content.ReadAsStringAsync());
            // Rows.Find returning null shows that the row also left the in-memory Users table.
            Assert.Null(TableHelper.Users.Rows.Find("bob"));

            // An administrator who deletes their own account is signed out.
            await Register(admin, "dave", "Admin");
            HttpClient dave = await factory.SignInAsync("dave", Password);
            Assert.Equal("{\"statusCode\":200}", await (await Post(dave, "/Account/DeleteUser", ("username", "dave"), ("password", Password))).Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, (await dave.GetAsync("/Account/GetCurrentUser")).StatusCode);
        }

        [Fact]
        public async Task RolesAndPasswordsChangeButTheLastAdministratorStays()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // While admin1 is the only administrator, both demoting and deleting it answer 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/SetRoles", ("password", Password), ("username", "admin1"), ("role", "User"))).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/DeleteUser", ("username", "admin1"), ("password", Password))).StatusCode);

            await Register(admin, "bob", "User");
            // With a second administrator (the role posted as lower-case "admin"), admin1 can now
            // be demoted.
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/SetRoles", ("password", Password), ("username", "bob"), ("role", "admin"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/SetRoles", ("password", Password), ("username", "admin1"), ("role", "User"))).StatusCode);
            Assert.Equal("User", TableHelper.Users.Rows.Find("admin1")["ROLE"]);

            HttpClient bob = await factory.SignInAsync("bob", Password);
            // The two calls differ only in the new password, so this 400 comes from "admin1-x"
            // being turned down; "Other-456" is accepted. An administrator may change another
            // account's password given its old one.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(bob, "/Account/ChangePassword", ("username", "admin1"), ("oldPassword", Password), ("newPassword", "admin1-x"), ("passwordConfirm", "admin1-x"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Post(bob, "/Account/ChangePassword", ("username", "admin1"), ("oldPassword", Password), ("newPassword", "Other-456"), ("passwordConfirm", "Other-456"))).StatusCode);
            // Signing in with the new password is the last check that the change took effect.
            await factory.SignInAsync("admin1", "Other-456");
        }

        [Fact]
        public async Task RolesAreCreatedRenamedOrderedAndRemoved()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // With no role field, newRoleName creates a role. Each permissions[i] pair sets one
            // permission by name, here granting ViewProducts and leaving Admin off.
            HttpResponseMessage created = await Post(admin, "/Account/SetPermissions", ("newRoleName", "Clerk"),
                ("permissions[0].Name", "ViewProducts"), ("permissions[0].On", "true"), ("permissions[1].Name", "Admin"), ("permissions[1].On", "false"));
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            // With a role given, newRoleName renames it, turning Clerk into Cashier.
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/SetPermissions", ("role", "Clerk"), ("newRoleName", "Cashier"))).StatusCode);
            // The new role is listed after the built-in Admin and User.
            Assert.Equal(new[] { "Admin", "User", "Cashier" }, JsonSerializer.Deserialize<string[]>(await admin.GetStringAsync("/Account/GetRoles")));
            // Cashier must be among the roles holding ViewProducts, asked with and without FIND.
            // Except drops the built-in roles and also duplicates, so a role returned by both
            // calls counts once.
            Assert.Equal(new[] { "Cashier" }, EslCoreWebApplication.Authorization.GetRoles(Permission.ViewProducts, Permission.FIND).Concat(EslCoreWebApplication.Authorization.GetRoles(Permission.ViewProducts)).Except(new[] { "Admin", "User" }));

            // A hierarchy that puts another role above Admin is refused; the next one, with Admin
            // first, is accepted.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/SetRolesHierarchy", ("roles[0]", "Cashier"), ("roles[1]", "Admin"), ("roles[2]", "User"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/SetRolesHierarchy", ("roles[0]", "Admin"), ("roles[1]", "Cashier"), ("roles[2]", "User"))).StatusCode);
            Assert.Contains("SetRolesHierarchy", await admin.GetStringAsync("/Account/RoleHierarchy"));
            string editor = await admin.GetStringAsync("/Account/GetPermissionsChecked?role=Cashier");
            // The editor for Cashier renders the ViewProducts box checked and still shows an Admin
            // box.
            Assert.Matches("checked=\"checked\" [^>]*name=\"\\[ViewProducts\\].On\"", editor);
            Assert.Contains("name=\"[Admin].On\"", editor);

            await Register(admin, "bob", "Cashier");
            // Removal matches the role name regardless of case and succeeds while an account still
            // holds the role. The notification for admin1 then names the role as posted,
            // "cashier".
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/RemoveRole", ("role", "cashier"))).StatusCode);
            Assert.Equal(new[] { "Admin", "User" }, JsonSerializer.Deserialize<string[]>(await admin.GetStringAsync("/Account/GetRoles")));
            Assert.Contains(NotificationsHandler.GetNotifications("admin1"), n => n.Message.Contains("cashier"));
            // Admin itself can never be removed.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/RemoveRole", ("role", "Admin"))).StatusCode);
        }

        [Fact]
        public async Task AnApiKeyIsIssuedStoredHashedAndOpensTheApi()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // GetRandomApiKey answers a JSON string, so its quotes are trimmed to get the bare
            // key.
            string key = (await admin.GetStringAsync("/Account/GetRandomApiKey?username=admin1")).Trim('"');
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/StoreApiKey", ("username", "admin1"), ("userapikey", key))).StatusCode);
            // The stored APIKEYHASH differs from the key, so the key itself is not what is kept.
            Assert.NotEqual(key, TableHelper.Users.Rows.Find("admin1")["APIKEYHASH"]);

            HttpClient api = factory.CreatePlainClient();
            // Without x-api-key the API answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await api.GetAsync("/api/Accounts/has-permissions?permission=AddUser")).StatusCode);
            // The key is sent lower-cased and still accepted, so matching ignores case; the
            // versioned route /api/v1.0 reaches the same action as /api.
            api.DefaultRequestHeaders.Add("x-api-key", key.ToLowerInvariant());
            HttpResponseMessage answer = await api.GetAsync("/api/v1.0/Accounts/has-permissions?permission=AddUser&permission=TestRF");
            // Repeated permission parameters give a map of each name to true or false, wrapped in
            // "value".
            Assert.Equal("{\"value\":{\"AddUser\":true,\"TestRF\":true}}", await answer.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/RevokeApiKey", ("username", "admin1"))).StatusCode);
            // After revocation the same key gets 401 from a fresh client.
            Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreatePlainClient().SendAsync(new HttpRequestMessage(HttpMethod.Get, "/api/Accounts/has-permissions") { Headers = { { "x-api-key", key } } })).StatusCode);
        }

        [Fact]
        public async Task APermissionIsDeniedOnAPageAndOnTheApi()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            await Register(admin, "bob", "User");
            HttpClient bob = await factory.SignInAsync("bob", Password);
            // A forbidden page answers 403 to a request sent with X-Requested-With, and redirects
            // to NoPermission when loaded as a page.
            Assert.Equal(HttpStatusCode.Forbidden, (await bob.GetAsync("/Account/ManageUsers")).StatusCode);
            bob.DefaultRequestHeaders.Remove("X-Requested-With");
            Assert.Equal("/Account/NoPermission", (await bob.GetAsync("/Account/ManageUsers")).Headers.Location?.OriginalString);
            Assert.Contains("AddUser", await bob.GetStringAsync("/Account/NoPermission"));

            // CheckPermissions is called directly on a bare HttpContext that holds only the key
            // header. Null means allowed; a denial comes back as an ObjectResult with status 403.
            var context = new Microsoft.AspNetCore.Http.DefaultHttpContext();
            Guid key = AccountTableHelper.GenerateRandomUniqueApiKey(out _);
            AccountTableHelper.StoreApiKeyForUser("bob", key, out _);
            context.Request.Headers["x-api-key"] = key.ToString();
            Assert.Null(EslCoreWebApplication.Controllers.ApiKeyAttribute.CheckPermissions(context, Permission.ViewProducts));
            var denied = (Microsoft.AspNetCore.Mvc.ObjectResult)EslCoreWebApplication.Controllers.ApiKeyAttribute.CheckPermissions(context, Permission.EditSystem);
            Assert.Equal(403, denied.StatusCode);
        }

        [Fact]
        public async Task TheChosenLanguageAndPreferencesAreKeptForTheUser()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // SetLanguage echoes the culture, sets the ASP.NET Core culture cookie (c= and uic=,
            // URL-encoded) and stores the choice in the user's LANGUAGE column.
            HttpResponseMessage response = await Post(admin, "/Account/SetLanguage", ("culture", "nl"));
            Assert.Equal("nl", await response.Content.ReadAsStringAsync());
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Culture=c%3Dnl%7Cuic%3Dnl"));
            Assert.Equal("nl", TableHelper.Users.Rows.Find("admin1")["LANGUAGE"]);
            string page = await admin.GetStringAsync("/Account/ManageUsers");
            // Pages now render in Dutch; these exact strings tie the test to the Dutch resources.
            Assert.Contains(">Gebruikersnaam<", page);
            // the menu follows the language too, and leads to the log and data-source pages under their permissions
            Assert.Contains(">Basisstations</a>", page);
            // data-perm holds the permissions that gate a menu entry; several are separated by
            // spaces.
            Assert.Contains("data-perm=\"AccessLogging\"><a class=\"nav-link\" href=\"/Database/Logging\">Logboeken</a>", page);
            Assert.Contains("data-perm=\"ChangeDatebaseSettings AccessServer\" href=\"/Database/NewConnectionWizard\"", page);
            Assert.Equal("true", await (await Post(admin, "/Account/Colorblind", ("Colorblind", "true"))).Content.ReadAsStringAsync());
            // The flag is stored as 1 in a 64-bit column, hence 1L.
            Assert.Equal(1L, TableHelper.Users.Rows.Find("admin1")["COLORBLIND"]);
        }

        [Fact]
        public async Task AnIdleSessionTimesOut()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // IdleTimeoutSeconds is process-wide, so the old value is restored in finally even if
            // the assertion fails.
            int saved = Mivanix.EslControl.Properties.Settings.Default.IdleTimeoutSeconds;
            try
            {
                Mivanix.EslControl.Properties.Settings.Default.IdleTimeoutSeconds = 1;
                // 1.1 s of inactivity passes the 1-second limit, so the session must be gone on
                // the next request.
                await Task.Delay(1100);
                Assert.Equal(HttpStatusCode.Unauthorized, (await admin.GetAsync("/Account/GetCurrentUser")).StatusCode);
            }
            finally
            {
                Mivanix.EslControl.Properties.Settings.Default.IdleTimeoutSeconds = saved;
            }
        }

        [Fact]
        public async Task TheRowsPerPageChoiceIsRemembered()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // The posted size 7 is stored in the cookie as 10; the cookie name joins the
            // controller and action it applies to.
            HttpResponseMessage response = await Post(admin, "/Account/ItemsPerPagePaginator", ("itemsPerPage", "7"), ("paginationController", "Products"), ("paginationAction", "Index"));
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("ItemsPerPage_Products_Index=10"));

            // The table opens with the size stored for it.
            await Post(admin, "/Account/ItemsPerPagePaginator", ("itemsPerPage", "25"), ("paginationController", "Link"), ("paginationAction", "PaginationRequest"));
            // The pager for Link/PaginationRequest opens with the stored size 25 preselected.
            Assert.Contains("<option value=\"25\" selected=\"selected\">", await admin.GetStringAsync("/Link/GetPagination"));
        }

        [Fact]
        public async Task TheCloudRecoveryAdministratorFirstSetsItsOwnPassword()
        {
            // Set before the factory is built and cleared in finally, so that other tests in the
            // collection do not start in the cloud profile.
            Environment.SetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE", "cloud");
            try
            {
                using AppFactory factory = new();
                // In the cloud profile the admin account signs in against the hash stored in this
                // file under the data root.
                string hashFile = Path.Combine(factory.DataRoot, "secrets", "recovery-admin.hash");
                Directory.CreateDirectory(Path.GetDirectoryName(hashFile));
                File.WriteAllText(hashFile, Mivanix.EslSecurity.PasswordHasher.Hash("provisioned-pass-1"));
                HttpClient admin = await factory.SignInAsync("admin", "provisioned-pass-1");
                // Until it sets its own password, this account is refused other pages with 403.
                Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("/Account/GetRoles")).StatusCode);
                // "too-short" (9 characters) is refused here, while "a-long-recovery-pass" is
                // accepted and leads to /Home.
                Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "/Account/SetRecoveryPassword", ("password", "too-short"), ("passwordConfirm", "too-short"))).StatusCode);
                HttpResponseMessage set = await Post(admin, "/Account/SetRecoveryPassword", ("password", "a-long-recovery-pass"), ("passwordConfirm", "a-long-recovery-pass"));
                Assert.Equal("/Home", await set.Content.ReadAsStringAsync());
                // The new password's hash replaces the old one in the same file.
                Assert.True(Mivanix.EslSecurity.PasswordHasher.Verify("a-long-recovery-pass", File.ReadAllText(hashFile)));
                Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Account/GetRoles")).StatusCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE", null);
            }
        }

        [Fact]
        public async Task NotificationsAreShownAndDismissedPerUser()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // SignalR negotiation on userHub needs a signed-in user; a client without a session
            // gets 401.
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/userHub/negotiate?negotiateVersion=1", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreatePlainClient().PostAsync("/userHub/negotiate?negotiateVersion=1", null)).StatusCode);

            NotificationsHandler.AddNotification("Disk almost full", NotificationsHandler.NotificationType.Warning);
            // The notification is not tied to a user; the last one admin1 sees is taken as the one
            // just added.
            int id = NotificationsHandler.GetNotifications("admin1").Last().Id;
            Assert.Contains("Disk almost full", await admin.GetStringAsync("/Account"));
            Assert.Equal(HttpStatusCode.OK, (await Post(admin, "/Account/RemoveNotification", ("notificationId", id.ToString()))).StatusCode);
            // Dismissing hides it only for admin1: another user name still gets the same id.
            Assert.DoesNotContain(NotificationsHandler.GetNotifications("admin1"), n => n.Id == id);
            Assert.Contains(NotificationsHandler.GetNotifications("someone else"), n => n.Id == id);
        }

        [Fact]
        public async Task UserActionsAndExceptionsAreLoggedInTheDatabase()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Written directly through EslController without any request, then read back from the
            // EVENTLOG and LOGMESSAGES tables.
            EslController.LogUserAction("bob", "relinked a label");
            EslController.LogException("disk full");
            Assert.Equal("relinked a label", DatabaseHelper.Query("SELECT ACTION FROM EVENTLOG WHERE USER = @p0", "bob").Rows[0][0]);
            Assert.Equal(1, DatabaseHelper.Query("SELECT * FROM LOGMESSAGES WHERE TYPE = 'EXCEPTION' AND MESSAGE = @p0", "disk full").Rows.Count);

            // A failing request (a column index past the product table) answers the error page and is logged.
            admin.DefaultRequestHeaders.Remove("X-Requested-With");
            HttpResponseMessage page = await admin.GetAsync("/Products/GetMinimalColumnIndicesAfterToggle?searchColumn=-1&sortColumn=999");
            Assert.Equal(HttpStatusCode.InternalServerError, page.StatusCode);
            Assert.Contains("<title>Error", await page.Content.ReadAsStringAsync());
            // The logged exception names the controller and action that threw.
            Assert.Contains(DatabaseHelper.Query("SELECT MESSAGE FROM LOGMESSAGES WHERE TYPE = 'EXCEPTION'").Rows.Cast<System.Data.DataRow>(),
                r => (r[0] as string)?.Contains("ProductsController.GetMinimalColumnIndicesAfterToggle") == true);
        }

        [Fact]
        public async Task SystemTableRowsAreReadAndWrittenByKey()
        {
            using AppFactory factory = new();
            // Only the database is used, so the test waits for boot without signing anyone in.
            await factory.WaitForBootAsync();
            Connection logging = DatabaseSettings.Default.LoggingConnection;
            Assert.True(DatabaseHelper.TableExists("users", logging));
            Assert.False(DatabaseHelper.TableExists("nothing", logging));
            // ROLES holds one column per distinct Permission value plus two more; Distinct
            // collapses enum names that share a value.
            Assert.Equal(2 + Enum.GetValues<Permission>().Distinct().Count(), DatabaseHelper.Query("SELECT * FROM ROLES").Columns.Count);
            DataTable roles = DatabaseHelper.GetSqlTable("ROLES", "ROLE, HIERARCHY", null, -1, logging);
            // ROLE is made the key of the in-memory table, so the row can be renamed and deleted
            // by it.
            roles.PrimaryKey = new[] { roles.Columns["ROLE"] };
            DataRow row = roles.Rows.Add("Guest", 5L);
            DatabaseHelper.UpdateData("ROLES", row, DataRowState.Added);
            // AcceptChanges marks the row Unchanged after each write, so the next change starts
            // from what was just stored.
            row.AcceptChanges();
            row["ROLE"] = "Visitor";
            DatabaseHelper.UpdateData("ROLES", row, DataRowState.Modified);
            // The row with HIERARCHY 5 now reads "Visitor", so the rename changed the existing
            // row.
            Assert.Equal("Visitor", DatabaseHelper.GetSqlTable("ROLES", "ROLE", "HIERARCHY = 5", 1, logging).Rows[0][0]);
            row.AcceptChanges();
            DatabaseHelper.UpdateData("ROLES", row, DataRowState.Deleted);
            // After the delete only the two built-in roles are left, so no row was added by the
            // rename.
            Assert.Equal(2, DatabaseHelper.GetSqlTable("ROLES", "*", null, -1, logging).Rows.Count);
        }

        [Fact]
        public void AnUnsetPermissionFollowsTheRolesAdminRight()
        {
            var roles = new DataTable();
            roles.Columns.Add("Admin", typeof(long));
            roles.Columns.Add("TestRF", typeof(long));
            // Admin set to 1 with TestRF left null, beside a non-admin row with TestRF null too.
            DataRow admin = roles.Rows.Add(1L, DBNull.Value);
            DataRow user = roles.Rows.Add(0L, DBNull.Value);
            // A null permission falls back to the Admin flag, so the admin row has TestRF and also
            // EditSystem, which has no column here.
            Assert.True(PermissionHelper.HasPermissions(admin, Permission.TestRF));
            Assert.True(PermissionHelper.HasPermissions(admin, Permission.EditSystem));
            // The non-admin row gets nothing from a null permission, and a null row has no
            // permissions at all.
            Assert.False(PermissionHelper.HasPermissions(user, Permission.TestRF));
            Assert.False(PermissionHelper.HasPermissions(null, Permission.TestRF));
        }
    }
}
