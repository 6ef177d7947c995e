using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Centralized permission checks. Use this endpoint instead of hard-coded role lists.
    /// Only returns permissions that the client requests.
    /// </summary>
    [Route("api/Accounts")]
    [Route("api/v{version:apiVersion}/Accounts")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class AccountsV1Controller : ControllerBase
    {
        /// <summary>
        /// GET /api/Accounts/has-permissions?permission=UserManagement&amp;permission=SettingsManagement&amp;permission=TaskManagement&amp;permission=LabelManagement&amp;permission=TemplateManagement
        /// Returns only the requested permissions: { "UserManagement": true, "SettingsManagement": false, ... }
        /// Caching: client may cache for 60s (Cache-Control).
        /// </summary>
        [HttpGet("has-permissions")]
        public IActionResult HasPermissions([FromQuery] Permission[] permission)
        {
            if (!Request.Headers.TryGetValue("x-api-key", out var apiKeyString))
                return Unauthorized("No API key provided.");

            DataRow apiUserDr;
            // apiUserDr is read only after the user name check passes.
            var apiUserName = DatabaseHelper.RetrieveApiUserName(apiKeyString, out apiUserDr);
            if (string.IsNullOrEmpty(apiUserName))
                return Unauthorized("API key not valid.");

            var role = apiUserDr["ROLE"]?.ToString();
            if (string.IsNullOrEmpty(role))
                return Unauthorized("No role on API user.");

            // Duplicate query values are removed first, since ToDictionary throws on a repeated
            // key. No permission parameters gives an empty array and an empty result object, not
            // an error.
            var requestedPermissions = (permission ?? Array.Empty<Permission>()).Distinct().ToArray();
            // A HashSet per permission keeps each role lookup constant-time; the role string is
            // compared case-sensitively.
            var allowedByPermission = requestedPermissions.ToDictionary(p => p, p => new HashSet<string>(Authorization.GetRoles(p)));

            // Keys are the enum names, so ?permission=UserManagement yields { "UserManagement":
            // true } when the role is listed.
            var result = requestedPermissions.ToDictionary(p => p.ToString(), p => allowedByPermission[p].Contains(role));

            // "private" keeps shared caches from storing an answer that depends on the caller's
            // API key.
            Response.Headers["Cache-Control"] = "private, max-age=60";
            return Ok(new { value = result });
        }
    }
}
