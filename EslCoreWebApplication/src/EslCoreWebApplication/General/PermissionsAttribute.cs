using System.Data;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Mivanix.EslControl;
using Mivanix.EslSecurity;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// Lets an action run only when the signed-in user's role holds the permissions (all of them,
    /// or one with AnyOf); no permissions means any signed-in user. Pages are sent to
    /// Account/NoPermission, script and API calls get 403.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class PermissionsAttribute : Attribute, IAuthorizationFilter
    {
        private readonly Permission[] _permissions;

        public bool AnyOf { get; set; }

        public PermissionsAttribute(params Permission[] permissions)
        {
            _permissions = permissions;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!UserHasPermissions(context.HttpContext, _permissions, AnyOf))
            {
                context.Result = Deny(context.HttpContext, _permissions);
            }
        }

        public static bool HasPermission(HttpContext context, Permission permission)
        {
            return UserHasPermissions(context, new[] { permission }, false);
        }

        /// <summary>
        /// Null when the user holds the permission, else the denial to return.
        /// </summary>
        public static IActionResult CheckPermissions(ControllerContext context, Permission permission)
        {
            return HasPermission(context.HttpContext, permission) ? null : Deny(context.HttpContext, new[] { permission });
        }

        /// <summary>
        /// A deployment administrator holds everything; so does an on-premise session while there
        /// are no accounts to check (users table empty or disconnected), as GetPermissions answers.
        /// </summary>
        internal static bool UserHasPermissions(HttpContext context, Permission[] permissions, bool anyOf)
        {
            if (DeploymentAdminAuthentication.IsDeploymentAdminSession(context))
            {
                return true;
            }
            string username = context.Session.GetString("user");
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }
            DataTable users = TableHelper.Users;
            if (!DeploymentProfile.IsCloud && (DeploymentAdminAuthentication.IsDisconnectedUsersTable(users) || users.Rows.Count == 0))
            {
                return true;
            }
            DataRow role = PermissionHelper.GetUserRole(username);
            return anyOf && permissions.Length > 0
                ? permissions.Any(p => PermissionHelper.HasPermissions(role, p))
                : permissions.All(p => PermissionHelper.HasPermissions(role, p));
        }

        private static IActionResult Deny(HttpContext context, Permission[] permissions)
        {
            bool isPage = !context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(context.Request.Headers.XRequestedWith, "XMLHttpRequest", StringComparison.OrdinalIgnoreCase);
            if (isPage)
            {
                context.Session.SetString("PermissionDenialMessage", Mivanix.EslControl.Languages.Strings.NoPermissionAction + " (" + string.Join(", ", permissions) + ")");
                return new RedirectToActionResult("NoPermission", "Account", null);
            }
            return new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = Mivanix.EslControl.Languages.Strings.NoPermissionAction };
        }
    }
}
