using EslCoreWebApplication.General;
using EslCoreWebApplication.Security.ApiKey;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Lets an API action run only for a caller whose role holds the permission: the owner of the
    /// x-api-key header, or else the signed-in user of the session. 401 without a valid caller,
    /// 403 without the permission.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class ApiKeyAttribute : Attribute, IAuthorizationFilter
    {
        private readonly Permission _permission;

        public ApiKeyAttribute(Permission permission)
        {
            _permission = permission;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            context.Result = CheckPermissions(context.HttpContext, _permission);
        }

        /// <summary>
        /// Null when the caller holds the permission, else the denial to return.
        /// </summary>
        public static ActionResult CheckPermissions(HttpContext context, Permission permission)
        {
            bool allowed;
            if (context.Request.Headers.TryGetValue(ApiKeyHeader.Name, out var apiKey))
            {
                string username = DatabaseHelper.RetrieveApiUserName(apiKey, out _);
                if (username == null)
                {
                    return new UnauthorizedObjectResult("API key not valid.");
                }
                allowed = PermissionHelper.HasPermissions(PermissionHelper.GetUserRole(username), permission);
            }
            else if (string.IsNullOrEmpty(context.Session.GetString("user")))
            {
                return new UnauthorizedObjectResult("No API key provided.");
            }
            else
            {
                allowed = PermissionsAttribute.UserHasPermissions(context, new[] { permission }, false);
            }
            return allowed ? null : new ObjectResult(Mivanix.EslControl.Languages.Strings.NoPermissionAction) { StatusCode = StatusCodes.Status403Forbidden };
        }
    }
}
