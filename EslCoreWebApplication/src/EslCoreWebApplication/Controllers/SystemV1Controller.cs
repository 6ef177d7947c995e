using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Provides endpoints for checking/modifying the state of the machine hosting the ESL API
    /// </summary>
    [Route("api/System")]
    [Route("api/v{version:apiVersion}/System")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class SystemV1Controller : ControllerBase
    {
        /// <summary>Gets the human ESL API user behind the request, if any.</summary>
        private static string? ApiUser => ApiClientHelper.SessionUser;

        #region POST

        /// <summary>
        /// Reboots the ESL Controller hardware (if possible)
        /// </summary>
        /// <returns>A response whether the command was received or not</returns>
        [ApiKey(Permission.EditSystem)]
        [HttpPost("hardwarereboot")]
        public IActionResult Reboot()
        {
            // Both actions run only on the EBS-50 host; every other host gets a 400 response.
            if (SystemHelper.HostedOnEBS50)
            {
                // The request is logged before the script runs, because a reboot may cut off
                // anything logged later.
                EslController.LogUserAction(ApiUser, "API hardware reboot requested");
                SystemHelper.ExecuteBashCommand("reboot.sh");
                // The response comes right after the script starts; it says only that the command
                // was received, not that the reboot finished.
                return Ok("Rebooting EBS-50, this will take roughly one minute.");
            }
            else
            {
                return BadRequest("Hardware rebooting only supported on EBS-50");
            }
        }

        /// <summary>
        /// Restarts the ESL Controller software (if possible)
        /// </summary>
        /// <returns>A response whether the command was received or not</returns>
        [ApiKey(Permission.EditSystem)]
        [HttpPost("softwarerestart")]
        public IActionResult Restart()
        {
            if (SystemHelper.HostedOnEBS50)
            {
                // The restart is logged before the script runs, as with the reboot, since the
                // process may stop right after.
                EslController.LogUserAction(ApiUser, "API software restart requested");
                SystemHelper.ExecuteBashCommand("restart_application.sh");
                return Ok("Restarting ESL Web Server, this will take roughly 30 seconds.");
            }
            else
            {
                return BadRequest("Application restarting only supported on EBS-50");
            }
        }

        #endregion POST
    }
}
