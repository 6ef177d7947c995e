/*
 * Manages user accounts, roles, permissions and API keys on top of the users and roles DataTables
 * from TableHelper, and returns MVC action results. The mutating methods follow one order: resolve
 * the role name against the stored roles, check the requesting user's rights, check the admin
 * guard, then write through AccountTableHelper. The Has…Authorization methods combine role
 * permissions with IsLowerRoleThanCurrentUser, where a larger HIERARCHY value means a lower rank.
 * GetAdmins keeps at least one admin user in place during removals and role changes, and
 * GetUserManagerModel builds the user manager rows from the same checks.
 */
using Mivanix.EslControl;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl.Languages;

namespace EslCoreWebApplication.Services
{
  /// <summary>
  /// Has no instance fields. Each method reads the tables again from TableHelper, so results
  /// reflect the tables at the time of the call.
  /// </summary>
  public class AccountService
    {
        /// <summary>
        /// Returned by Register when the users table is flagged as disconnected. It is internal, so
        /// it can be shared inside the assembly.
        /// </summary>
        internal const string RegistrationUnavailableMessage =
            "User accounts are temporarily unavailable. Please wait for the database connection to recover and sign in again.";

        /// <summary>
        /// The checks run in this order: disconnected table, known role, requester rights,
        /// duplicate name, password policy, first-user-is-admin. Only then is the account created.
        /// The first account gets a redirect to the login page and every later one gets 200 OK.
        /// </summary>
        public IActionResult Register(string username, string password, string passwordConfirm, string role, Models.User requestingUser)
        {
            DataTable Dt_users = TableHelper.Users;

            // This runs first because an empty users table later skips all permission checks. A
            // table flagged as disconnected must not reach that point.
            if (General.DeploymentAdminAuthentication.IsDisconnectedUsersTable(Dt_users))
            {
                return new BadRequestObjectResult(RegistrationUnavailableMessage);
            }

            DataTable Dt_roles = TableHelper.Roles;
            // Maps the name case-insensitively to the stored spelling, so "admin" becomes "Admin"
            // if that row exists. It returns null for blank or unknown names.
            role = ResolveKnownRole(role);
            if (role == null) return new BadRequestObjectResult("Unknown role name");
            bool NoUsersExist = Dt_users.Rows.Count == 0;
            //if there are no users in the database, allow account request to skip permissions checks
            //if there are users, check the permissions of the requesting user to make sure they have the right permissions to register a new user
            if (NoUsersExist == false && requestingUser == null)
            {
                throw new ArgumentNullException(nameof(requestingUser));
            }

            if (!NoUsersExist)
            {
                // Rows.Find looks up by the roles table's primary key and returns null when no row
                // matches.
                DataRow Dr_reqUserRole = Dt_roles.Rows.Find(requestingUser.Role);
                // Creating an account with the requester's own role needs only
                // CreateNewAccountEqual.
                bool Bl_canAddEqualPublicRole = requestingUser.Role == role &&
                                              PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.CreateNewAccountEqual);

                // A different role needs CreateNewAccountLower, and the target must rank lower,
                // meaning a larger HIERARCHY value. IsLowerRoleThanCurrentUser also returns true
                // when the requester is an admin.
                bool Bl_canAddHigherPublicRole = requestingUser.Role != role &&
                    PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.CreateNewAccountLower) &&
                    IsLowerRoleThanCurrentUser(role, requestingUser);

                if (!(Bl_canAddHigherPublicRole | Bl_canAddEqualPublicRole))
                {
                    return new ContentResult { StatusCode = 403, Content = Strings.NoPermissionToRegister };
                }
            }

            // Usernames are compared ignoring case, so an existing "Bob" blocks a new "bob".
            bool account_exists = Enumerable.Cast<DataRow>(Dt_users.Rows).Any(p => ((string)p["USER"]).Equals(username, StringComparison.OrdinalIgnoreCase));
            if (account_exists) return new BadRequestObjectResult(Strings.UserExists);

            // Describe returns null when the password passes the policy, and an error message
            // otherwise.
            string Str_policyError = General.PasswordPolicy.Describe(username, password);
            if (Str_policyError != null) return new BadRequestObjectResult(Str_policyError);
            // The bootstrap account must hold an admin role, because no one else could grant
            // rights later.
            if (NoUsersExist && !PermissionHelper.RoleIsAdmin(role))
            {
                return new BadRequestObjectResult(Strings.FirstUserMustBeAdmin);
            }

            // Only admin roles get the Admin flag. The enum is narrowed to ushort for storage.
            PermissionFlags perm = PermissionHelper.RoleIsAdmin(role) ? PermissionFlags.Admin : PermissionFlags.None;

            AccountTableHelper.CreateUser(username, password, (ushort)perm, role);
            if (NoUsersExist)
            {
                return new RedirectResult("/Account/Login");
            }
            return new OkResult();
        }

        /// <summary>
        /// Authorization is checked before the admin guard, so callers without rights always get
        /// 403, never the 400 admin error.
        /// </summary>
        public IActionResult RemoveUser(Models.User affectedUser, Models.User requestingUser)
        {
            bool bl_hasAuthorization = HasAccountRemovalAuthorization(affectedUser, requestingUser);
            // True unless the target holds an admin role and is the only admin user. For example,
            // the single admin deleting their own account gets NoAdminLeftError.
            bool bl_adminLeft = !PermissionHelper.RoleIsAdmin(affectedUser.Role) || GetAdmins().Count > 1;

            if (!bl_hasAuthorization)
            {
                return new ContentResult
                {
                    //403 Forbidden
                    StatusCode = 403,
                    Content = Strings.NoPermissionAction
                };
            }
            else
            {
                if (!bl_adminLeft)
                {
                    return new BadRequestObjectResult(Strings.NoAdminLeftError);
                }

                AccountTableHelper.DeleteUser(affectedUser.Username);
                
                return new OkResult();
            }
        }

        /// <summary>
        /// HasFullRoleChangeAuthorization checks both the user's current role and the target role
        /// against the requester.
        /// </summary>
        public IActionResult SetRole(Models.User affectedUser, string role, Models.User requestingUser)
        {
            string sanitizedRole = ResolveKnownRole(role);
            if (sanitizedRole == null)
            {
                return new BadRequestObjectResult("Unknown role name");
            }

            bool bl_hasAuthorization = HasFullRoleChangeAuthorization(affectedUser, requestingUser, sanitizedRole);
            
            //admin is left if you are a non-admin or there are multiple admins
            bool bl_adminLeft = !PermissionHelper.RoleIsAdmin(affectedUser.Role) || GetAdmins().Count > 1 || PermissionHelper.RoleIsAdmin(sanitizedRole);

            if (!bl_hasAuthorization)
            {
                return new ContentResult
                {
                    //403 Forbidden
                    StatusCode = 403,
                    Content = Strings.NoPermissionAction
                };
            }
            else
            {
                if (!bl_adminLeft)
                {
                    return new BadRequestObjectResult(Strings.NoAdminLeftError);
                }

                AccountTableHelper.ChangeUser(username: affectedUser.Username, role: sanitizedRole);
                
                return new OkResult();
            }
        }

        /// <summary>
        /// The array must be a permutation of the stored role names, compared case-sensitively.
        /// Each name's index becomes its HIERARCHY, so index 0 is the highest rank.
        /// </summary>
        public IActionResult SetRolesHierarchy(string[] roles)
        {
            if (roles == null || roles.Length == 0) return new BadRequestObjectResult("No roles provided");
            if (roles.Length != TableHelper.Roles.Rows.Count) return new BadRequestObjectResult("Number of roles provided does not match database");
            // The length check plus SetEquals also rejects duplicates. With duplicates, the
            // distinct set is smaller than the stored set.
            if (!new HashSet<string>(roles).SetEquals(GetOrderedRoles())) return new BadRequestObjectResult("Role names provided do not match database (note: case sensitive)");
            string firstUserRole = null;
            // Enforces that every admin role comes before every non-admin role. For [AdminA, User,
            // AdminB], reaching AdminB with a non-admin already seen fails.
            foreach (string str in roles)
            {
                if (!PermissionHelper.RoleIsAdmin(str))
                {
                    // Holds the most recent non-admin role seen. Any non-null value is enough to
                    // reject a later admin role.
                    firstUserRole = str;
                }
                else if (firstUserRole != null) return new BadRequestObjectResult($"Admin role {str} cannot be below non-admin role {firstUserRole}");
            }

            for (int i = 0; i < roles.Length; i++)
            {
                AccountTableHelper.UpdateRole(roles[i], hierarchy: i);
            }

            return new OkResult();
        }

        /// <summary>
        /// Removes a role but leaves its users assigned to it. The response reports how many users
        /// are still assigned.
        /// </summary>
        public IActionResult RemoveRole(string role)
        {
            if (String.IsNullOrEmpty(role))
            {
                return new BadRequestObjectResult("No role provided");
            }

            // Resolves the name case-insensitively to the stored spelling.
            string sanitizedRole = GetOrderedRoles().Where(w => w.Equals(role, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (String.IsNullOrWhiteSpace(sanitizedRole))
            {
                return new BadRequestObjectResult("Unknown role name");
            }

            // Removing an admin role is allowed only if some admin user holds a different admin
            // role. If every admin user is in "Admin", removing "Admin" is refused.
            if (!PermissionHelper.RoleIsAdmin(sanitizedRole) || GetAdmins().Any(r => r.Value != sanitizedRole))
            {
                DataTable Dt_users = TableHelper.Users;

                //check number of users with that role
                int usersWithRole = 0;
                foreach (DataRow user in Dt_users.Rows)
                {
                    if (Convert.ToString(user["ROLE"]) == sanitizedRole)
                    {
                        usersWithRole++;
                    }
                }

                // Calling UpdateRole with null permissions and null hierarchy is the removal step.
                // The rename path of SetPermissions uses the same call.
                AccountTableHelper.UpdateRole(sanitizedRole, null, null);

                // Returns 200 with a count message when users remain on the removed role,
                // otherwise 204 No Content.
                return usersWithRole != 0 ? new OkObjectResult($"{usersWithRole} users still assigned to removed role") : new NoContentResult();
            }
            else
            {
                return new BadRequestObjectResult(Strings.NoAdminLeftError);
            }
        }

        /// <summary>
        /// Works in three modes: update permissions (newRoleName null or equal to role), create a
        /// role (role null), or rename a role. The admin guard runs before any name validation.
        /// </summary>
        public IActionResult SetPermissions(string role, string newRoleName, Dictionary<Permission, bool> permissions)
        {
            //see if admin not left, if fails with fail, if passes, go on
            bool adminLeft = !(PermissionHelper.RoleIsAdmin(role) &&
                              (GetAdmins().Values.Distinct().Count() <= 1 && GetAdmins().Values.FirstOrDefault() == role &&
                               permissions.Where(x => x.Key == Permission.Admin).FirstOrDefault().Value == false));
            if (!adminLeft) return new BadRequestObjectResult(Strings.NoAdminLeftError);
            DataTable Dt_users = TableHelper.Users;
            DataTable Dt_roles = TableHelper.Roles;

            //no name for new role
            if (String.IsNullOrWhiteSpace(role) && String.IsNullOrWhiteSpace(newRoleName)) return new BadRequestObjectResult("New role needs a name");

            //no change to role name
            if (role == newRoleName || newRoleName == null)
            {
                // Existence is checked ignoring case, but UpdateRole receives role as given.
                if (!GetOrderedRoles().Contains(role, StringComparer.OrdinalIgnoreCase)) return new BadRequestObjectResult("Role is unknown");
                AccountTableHelper.UpdateRole(role, permissions);
            }
            else
            {
                //create new role
                if (role == null)
                {
                    // A new role name must not collide with any stored name, ignoring case.
                    if (GetOrderedRoles().Contains(newRoleName, StringComparer.OrdinalIgnoreCase)) return new BadRequestObjectResult("Role name already exists");
                    
                    AccountTableHelper.UpdateRole(newRoleName, permissions);
                    
                    // Users whose ROLE already matches the new name ignoring case, such as ones
                    // left on a removed "ops", are rewritten to the exact new spelling "Ops".
                    IEnumerable<DataRow> usersToUpdate = Dt_users.Rows.Cast<DataRow>()
                                                                        .Where(r => Convert.ToString(r["ROLE"]).Equals(newRoleName, StringComparison.OrdinalIgnoreCase));

                    foreach (DataRow user in usersToUpdate)
                    {
                        AccountTableHelper.ChangeUser(Convert.ToString(user["USER"]), role:newRoleName);
                    }
                }
                //change role name
                else
                {
                    if (GetOrderedRoles().Contains(newRoleName, StringComparer.OrdinalIgnoreCase)) return new BadRequestObjectResult("Role name already exists");

                    // The rename first copies the old permissions and HIERARCHY to the new name.
                    // It then applies the submitted permissions, deletes the old role and moves
                    // its users, so the new role keeps the old rank.
                    AccountTableHelper.UpdateRole(newRoleName, GetPermissions(role), Convert.ToInt32(Dt_roles.Rows.Find(role)["HIERARCHY"]));

                    AccountTableHelper.UpdateRole(newRoleName, permissions);

                    AccountTableHelper.UpdateRole(role, null, null);

                    // Dt_users was read before these writes, so this selects users by their role
                    // name from before the rename, ignoring case.
                    IEnumerable<DataRow> usersToUpdate = Dt_users.Rows.Cast<DataRow>()
                                                                        .Where(r => Convert.ToString(r["ROLE"]).Equals(role, StringComparison.OrdinalIgnoreCase));
                    
                    foreach (DataRow user in usersToUpdate)
                    {

                        AccountTableHelper.ChangeUser(Convert.ToString(user["USER"]), role: newRoleName);
                    }
                }
                return new OkResult();
            }
            return new OkResult();
        }

        public IActionResult GetUniqueRandomApiKey()
        {
            // The helper signals failure by returning Guid.Empty and filling errorMessage, which
            // is returned as a 500.
            Guid key = AccountTableHelper.GenerateRandomUniqueApiKey(out string errorMessage);
            if (key.Equals(Guid.Empty))
            {
                return new ObjectResult(errorMessage) { StatusCode = 500 };
            }
            else
            {
                // Format "D" gives the 36-character hyphenated form, upper-cased here.
                return new ObjectResult(key.ToString("D").ToUpperInvariant()) { StatusCode = 200 };
            }
        }

        public IActionResult ChangeApiKey(string username, string newKey)
        {
            //validate GUID
            if (!Guid.TryParse(newKey, out Guid validatedKey))
            {
                return new BadRequestObjectResult("ERROR: Submitted API key is not a valid GUID");
            }

            if (!AccountTableHelper.StoreApiKeyForUser(username, validatedKey, out string errorMessage))
            {
                return new ObjectResult(errorMessage) { StatusCode = 500 };
            }

            return new OkResult();
        }

        /// <summary>
        /// Returns the stored spelling of a role that matches ignoring case. It returns null for
        /// blank input, an unknown name, or a missing roles table.
        /// </summary>
        private string ResolveKnownRole(string role)
        {
            if (string.IsNullOrWhiteSpace(role))
            {
                return null;
            }

            IEnumerable<string> roles = GetOrderedRoles();
            return roles?.FirstOrDefault(knownRole => string.Equals(knownRole, role, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true when role ranks below the current user, meaning a strictly larger HIERARCHY
        /// value. With requester HIERARCHY 1, a role at 3 gives true and a role at 1 gives false.
        /// Empty users table, roles not in the table and admin requesters short-circuit to true.
        /// </summary>
        public bool IsLowerRoleThanCurrentUser(string role, Models.User currentUser)
        {
            if (TableHelper.Users.Rows.Count == 0) return true; //if there are no users yet, the role is the lowest by default
            
            DataTable Dt_roles = TableHelper.Roles;

            if (!Dt_roles.Rows.Contains(role)) return true; //if it doesn't exist, return true so that you can delete it
            if (String.IsNullOrEmpty(role)) return false; //if the role is null, return false (back compatibility with tags and disconnected users)

            if (currentUser != null)
            {
                if (PermissionHelper.RoleIsAdmin(currentUser.Role)) return true;
            }

            // If the current user's role row is missing, Find returns null and the indexer throws.
            // The exception is logged and the method returns false.
            try
            {
                int curhierarchy = Convert.ToInt32(Dt_roles.Rows.Find(currentUser?.Role)["HIERARCHY"]);

                int hierarchy = Convert.ToInt32(Dt_roles.Rows.Find(role)["HIERARCHY"]);

                return hierarchy > curhierarchy;

            }
            catch (Exception ex)
            {
                EslController.LogFatalException("Account controller could not check EqualOrLowerRole. Exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Grants the change through any of three routes: own password, another user with the same
        /// role, or a lower-ranked user. Each route needs its matching permission. Usernames and
        /// roles are compared case-sensitively here, unlike in Register.
        /// </summary>
        public bool HasPasswordChangeAuthorization(Models.User affectedUser, Models.User requestingUser)
        {
            ArgumentNullException.ThrowIfNull(affectedUser, nameof(affectedUser));
            ArgumentNullException.ThrowIfNull(requestingUser, nameof(requestingUser));

            DataRow Dr_reqUserRole = TableHelper.Roles.Rows.Find(requestingUser.Role);

            bool Bl_selfChangePermission = affectedUser.Username.Equals(requestingUser.Username) &&
                                        PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeOwnPasswordEqual);

            bool Bl_changeEqualsPlsPermission = !affectedUser.Username.Equals(requestingUser.Username) &&
                                            requestingUser.Role.Equals(affectedUser.Role) &&
                                            PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeEqualPasswordEqual);

            bool Bl_changeLowerPlsPermission =  IsLowerRoleThanCurrentUser(affectedUser.Role, requestingUser) &&
                                        PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeLowerPasswordEqual);

            return Bl_selfChangePermission || Bl_changeEqualsPlsPermission || Bl_changeLowerPlsPermission;
        }

        /// <summary>
        /// Uses the same three routes as password changes, checked against the account removal
        /// permissions.
        /// </summary>
        public bool HasAccountRemovalAuthorization(Models.User affectedUser, Models.User requestingUser)
        {
            ArgumentNullException.ThrowIfNull(affectedUser, nameof(affectedUser));
            ArgumentNullException.ThrowIfNull(requestingUser, nameof(requestingUser));

            DataRow Dr_reqUserRole = TableHelper.Roles.Rows.Find(requestingUser.Role);

            bool Bl_selfRemovePermission = affectedUser.Username.Equals(requestingUser.Username) &&
                                        PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.RemoveOwnAccountEqual);

            bool Bl_removeEqualsPlsPermission = !affectedUser.Username.Equals(requestingUser.Username) &&
                                            requestingUser.Role.Equals(affectedUser.Role) &&
                                            PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.RemoveEqualAccountEqual);

            bool Bl_removeLowerPlsPermission = IsLowerRoleThanCurrentUser(affectedUser.Role, requestingUser) &&
                                        PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.RemoveLowerAccountEqual);

            return Bl_selfRemovePermission || Bl_removeEqualsPlsPermission || Bl_removeLowerPlsPermission;
        }

        /// <summary>
        /// Looks only at the affected user's current role. GetUserManagerModel uses it to decide
        /// whether the role control is editable before a target role is chosen.
        /// </summary>
        public bool HasInitialRoleChangeAuthorization(Models.User affectedUser, Models.User requestingUser)
        {
            ArgumentNullException.ThrowIfNull(affectedUser, nameof(affectedUser));
            ArgumentNullException.ThrowIfNull(requestingUser, nameof(requestingUser));

            DataRow Dr_reqUserRole = TableHelper.Roles.Rows.Find(requestingUser.Role);
            
            bool Bl_changeEqualsPlsPermission = requestingUser.Role.Equals(affectedUser.Role) &&
                                PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeEqualAccountRoleEqual);

            bool Bl_changeLowerPlsPermission = IsLowerRoleThanCurrentUser(affectedUser.Role, requestingUser) &&
                                PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeLowerAccountRoleEqual);

            return Bl_changeEqualsPlsPermission || Bl_changeLowerPlsPermission;
        }

        /// <summary>
        /// Both ends must pass. For example, a requester with only ChangeLowerAccountRoleEqual can
        /// move a lower user to another lower role. It cannot move that user into the requester's
        /// own role, which needs ChangeEqualAccountRoleEqual.
        /// </summary>
        public bool HasFullRoleChangeAuthorization(Models.User affectedUser, Models.User requestingUser, string endRole)
        {
            ArgumentNullException.ThrowIfNull(affectedUser, nameof(affectedUser));
            ArgumentNullException.ThrowIfNull(requestingUser, nameof(requestingUser));

            DataRow Dr_reqUserRole = TableHelper.Roles.Rows.Find(requestingUser.Role);

            bool Bl_affectedEqualsReq = requestingUser.Role.Equals(affectedUser.Role);
            bool Bl_affectedIsLower = IsLowerRoleThanCurrentUser(affectedUser.Role, requestingUser);

            bool Bl_changeEndRoleEqualsReq = requestingUser.Role.Equals(endRole);
            bool Bl_endRoleIsLower = IsLowerRoleThanCurrentUser(endRole, requestingUser);

            bool Bl_changeEqualsPlsPermission = PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeEqualAccountRoleEqual);
            bool Bl_changeLowerPlsPermission = PermissionHelper.HasPermissions(Dr_reqUserRole, Permission.ChangeLowerAccountRoleEqual);

            bool Bl_hasInitialPlsPermission =   Bl_affectedEqualsReq && Bl_changeEqualsPlsPermission ||
                                                Bl_affectedIsLower && Bl_changeLowerPlsPermission;
            bool Bl_hasEndChangePlsPermission = Bl_changeEndRoleEqualsReq && Bl_changeEqualsPlsPermission ||
                                                Bl_endRoleIsLower && Bl_changeLowerPlsPermission;

            return Bl_hasInitialPlsPermission && Bl_hasEndChangePlsPermission;
        }

        /// <summary>
        /// Null database values become "" for ROLE and APIKEYHASH and null for IMG. USER is cast
        /// directly.
        /// </summary>
        public List<Models.User> GetUsers()
        {
            List<Models.User> users = new List<Models.User>();

            DataTable dTable = TableHelper.Users;

            DataColumnCollection dColumnCollection = dTable.Columns;

            foreach (DataRow row in dTable.Rows)
            {
                object image = row[dColumnCollection.IndexOf("IMG")];
                object role = row[dColumnCollection.IndexOf("ROLE")];
                object apiKeyHash = row[dColumnCollection.IndexOf("APIKEYHASH")];
                Models.User user = new Models.User()
                {
                    Username = (string)row[dColumnCollection.IndexOf("USER")],
                    Role = (role is DBNull) ? "" : (string)role,
                    Image = (image is DBNull) ? null : (byte[])image,
                    ApiKeyHash = apiKeyHash is DBNull ? "" : (string)apiKeyHash
                };

                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// Maps each username to its role for users whose role is an admin role. The comparison is
        /// an exact object match on the ROLE values.
        /// </summary>
        public Dictionary<string, string> GetAdmins()
        {
            IEnumerable<object> adminRoles = TableHelper.Roles.Rows.Cast<DataRow>().Where(p => PermissionHelper.RoleIsAdmin((string)p["ROLE"])).Select(k => k["ROLE"]);
            return TableHelper.Users.Rows.Cast<DataRow>().Where(m => adminRoles.Contains(m["ROLE"])).ToDictionary(k => (string)k["USER"], k => (string)k["ROLE"]);
        }

        /// <summary>
        /// Sorted by ascending HIERARCHY, so the highest rank comes first. The query is deferred
        /// and reads the rows when enumerated.
        /// </summary>
        public IEnumerable<string> GetOrderedRoles()
        {
            DataTable Dt_roles = TableHelper.Roles;

            if (Dt_roles == null) return null;

            return Dt_roles.Rows.Cast<DataRow>().OrderBy(p => p["HIERARCHY"]).Select(m => Convert.ToString(m["ROLE"]));
        }

        /// <summary>
        /// Builds one entry per roles-table column whose name parses as a Permission. An unknown
        /// role yields an empty map.
        /// </summary>
        public Dictionary<Permission, bool> GetPermissions(string role)
        {
            Dictionary<Permission, bool> permissions = new Dictionary<Permission, bool>();

            DataTable Dt_roles = TableHelper.Roles;

            if (Dt_roles == null || Dt_roles.Rows.Count == 0) return permissions;
            DataRow permissionRow = Dt_roles.Rows.Find(role);
            if (permissionRow != null)
            {
                foreach (DataColumn column in Dt_roles.Columns)
                {
                    object value = permissionRow[column];

                    //this is done for parameter safety not for practicality (only permissions saved in the database should be used)

                    if (Enum.TryParse(column.ColumnName, out Permission currentPermission))
                    {
                        // A null cell falls back to the role's Admin permission, so admin roles
                        // default to granted for permissions not yet stored.
                        permissions.Add(currentPermission, (value is DBNull) ? PermissionHelper.HasPermissions(permissionRow, Permission.Admin) : DatabaseHelper.ReadDatabaseBool(value));
                    }
                }
            }

            // Re-sorts the entries by enum value so callers see a stable order.
            permissions = permissions.OrderBy(k => k.Key).ToDictionary(k => k.Key, v => v.Value);

            return permissions;
        }
    

        /// <summary>
        /// A static dictionary shared across all instances and threads. ConcurrentDictionary allows
        /// concurrent updates per key.
        /// </summary>
        public static ConcurrentDictionary<string, Stopwatch> LastUserRequestReceived { get; } = new();

      
        /// <summary>
        /// Produces rows grouped by role in hierarchy order and sorted by username within each
        /// role. Users whose role matches no stored role, including an empty role, are appended at
        /// the end with RoleExists false. requestingUser must not be null.
        /// </summary>
        public List<Models.UserManagerViewModel> GetUserManagerModel(Models.User requestingUser)
        {
            List<Models.User> users = GetUsers().OrderBy(ob => ob.Username).ToList();

            IEnumerable<string> roles = GetOrderedRoles();

            List<Models.UserManagerViewModel> users_vm = new List<Models.UserManagerViewModel>();

            foreach (string role in roles ?? Array.Empty<string>())
            {
                // Role matching here is exact. Each match is removed after it is added, which ends
                // the loop and leaves only the unmatched users in the list.
                while (users.Any(u => u.Role == role))
                {
                    int ind = users.FindIndex(u => u.Role == role);

                    users_vm.Add(new Models.UserManagerViewModel()
                    {
                        Username = users[ind].Username,
                        IsCurrentUser = users[ind].Username.Equals(requestingUser.Username, StringComparison.OrdinalIgnoreCase),
                        
                        RoleName = role,
                        RoleExists = true,
                        
                        HasApiKey = !string.IsNullOrWhiteSpace(users[ind].ApiKeyHash),
                        
                        CurrentUserCanDeleteAccount = HasAccountRemovalAuthorization(users[ind], requestingUser),
                        
                        CurrentUserCanEditRole = HasInitialRoleChangeAuthorization(users[ind], requestingUser),
                        
                        CurrentUserCanEditPassword = HasPasswordChangeAuthorization(users[ind], requestingUser),

                        Image = users[ind].Image
                    });
                    users.RemoveAt(ind);
                }
            }

            //still users left that don't have a role anymore, but the admin may still want to delete those users
            if (users.Count > 0)
            {
                foreach (Models.User user in users)
                {
                    users_vm.Add(new Models.UserManagerViewModel()
                    {
                        Username = user.Username,
                        IsCurrentUser = user.Username.Equals(requestingUser.Username, StringComparison.OrdinalIgnoreCase),

                        RoleName = user.Role,
                        RoleExists = false,

                        HasApiKey = !string.IsNullOrWhiteSpace(user.ApiKeyHash),
                        
                        CurrentUserCanDeleteAccount = HasAccountRemovalAuthorization(user, requestingUser),
                        
                        CurrentUserCanEditRole = HasInitialRoleChangeAuthorization(user, requestingUser),
                        
                        CurrentUserCanEditPassword = HasPasswordChangeAuthorization(user, requestingUser),
                        
                        Image = user.Image
                    });
                }
            }

            return users_vm;
        }
    }
}
