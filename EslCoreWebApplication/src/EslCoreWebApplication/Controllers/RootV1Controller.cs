/*
 * Reports process health in two forms: a plain version list for anyone, and a JSON health snapshot
 * for cloud monitoring. Both routes check the controller initializer first and answer 503 until
 * the ESL controller has finished initializing. The snapshot route checks key configuration, then
 * the caller's key, then initialization, before a policy fills in the gateway and ESL state.
 * CreateHealthResponse builds every snapshot, so all of its replies share one shape and the same
 * defaults.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Mivanix.EslControl;
using System;
using EslCoreWebApplication.Models;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Reflection;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Base API controller that exposes standard RESTful handlers for managing eslcontroller versions,
    /// as well as API server status, base station ip's and MAC's and database configuration
    /// </summary>
    [Route("api")]
    [Route("api/v{version:apiVersion}")]
    [ApiController]
    [ApiVersion("1.0")]
    [FormatFilter]
    public class RootV1Controller : ControllerBase
    {
        /// <summary>
        /// Shared initializer whose IsInitialized, InitializationUnderway and error fields decide
        /// between 503 and 200 replies.
        /// </summary>
        private readonly EslControllerInitializerSingleton _initializer;
        /// <summary>
        /// Passed to the cloud health key checks and policy, which read their settings from it.
        /// </summary>
        private readonly IConfiguration _configuration;

        public RootV1Controller(EslControllerInitializerSingleton initializer, IConfiguration configuration)
        {
            _initializer = initializer;
            _configuration = configuration;
        }

        #region GET

        /// <summary>
        /// Web API health version
        /// </summary>
        /// <returns>Web API process version and database and controller status</returns>
        [HttpGet]
        [AllowAnonymous]
        public IActionResult IsAlive()
        {
            // Before initialization the reply still carries version lines, but the error text is
            // replaced with a fixed "details hidden" line.
            if (!_initializer.IsInitialized)
            {
                return StatusCode(503, new List<string>()
                {
                    "Mivanix ESL API OFFLINE",
                    $"ESL Web Server{(SystemHelper.IsBleOnly ? " (BLE)" : "")} {Assembly.GetAssembly(typeof(Program))!.GetName().Version}",
                    "Version DLL " + VersionInfo.AssemblyVersion,
                    "ESL Controller not initialized yet",
                    $"ESL Controller still booting: {_initializer.InitializationUnderway}",
                    "ESL Controller error (empty if booting still in progress): details hidden",
                    VersionInfo.AssemblyCopyright
                });
            }

            return Ok(new List<string>()
            {
                "Mivanix ESL API ONLINE",
                $"ESL Web Server{(SystemHelper.IsBleOnly ? " (BLE)" : "")} {Assembly.GetAssembly(typeof(Program))!.GetName().Version}",
                "Version DLL " + VersionInfo.AssemblyVersion,
                VersionInfo.AssemblyCopyright
            });
        }

        /// <summary>
        /// ECS health telemetry source. Uses an API key isolated to the ECS service account.
        /// </summary>
        [HttpGet("health")]
        [AllowAnonymous]
        [Produces("application/json")]
        [ProducesResponseType(typeof(CloudHealthResponse), 200)]
        [ProducesResponseType(typeof(CloudHealthResponse), 503)]
        [ProducesResponseType(401)]
        public IActionResult CloudHealth()
        {
            // Set before every return, including 401 and 503, so no proxy or client caches a
            // health result.
            Response.Headers.CacheControl = "no-store";
            // A missing key gives 503 to every caller, before any credential is checked, because
            // authorization cannot succeed without a configured key.
            if (!General.CloudHealthAuthentication.IsConfigured(_configuration))
            {
                return StatusCode(503, CreateHealthResponse("Unhealthy", "Cloud health API key is not configured."));
            }

            // Authorization comes before the initialization check, so only callers with a valid
            // key see initialization errors.
            if (!General.CloudHealthAuthentication.IsAuthorized(Request.Headers, _configuration))
            {
                return Unauthorized();
            }

            if (!_initializer.IsInitialized)
            {
                // "Starting" means boot is still running, and "Unhealthy" means it stopped without
                // success. A blank or whitespace error or reference is sent as null rather than an
                // empty string.
                string status = _initializer.InitializationUnderway ? "Starting" : "Unhealthy";
                return StatusCode(
                    503,
                    CreateHealthResponse(
                        status,
                        string.IsNullOrWhiteSpace(_initializer.InitializationError)
                            ? null
                            : _initializer.InitializationError,
                        string.IsNullOrWhiteSpace(_initializer.InitializationErrorReference)
                            ? null
                            : _initializer.InitializationErrorReference));
            }

            try
            {
                // Starts as "Healthy". The policy call below receives this same object along with
                // the base stations, the filtered ESL list and the API-key flag.
                CloudHealthResponse response = CreateHealthResponse("Healthy");

                General.CloudHealthPolicy.Apply(
                    response,
                    EslNetworkController.BaseStations,
                    EslImageUpdater.EslList.Filter(),
                    AccountTableHelper.HasUsersWithApiKey,
                    _configuration);

                return Ok(response);
            }
            catch (Exception ex)
            {
                // Short reference made from the first 8 hex characters of a new GUID, upper-cased,
                // for example "3F2A9C01". The log gets the full exception under this tag, and the
                // reply carries only the message and the tag.
                string errorReference = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

                EslController.LogException(
                    $"Cloud health snapshot failed [{errorReference}]: {ex}");

                return StatusCode(
                    503,
                    CreateHealthResponse("Unhealthy", ex.Message, errorReference));
            }
        }

        /// <summary>
        /// Builds every health payload with a fresh UTC timestamp. Gateway, ESL and maintenance
        /// status start as "Unavailable", so error replies always report them that way.
        /// </summary>
        private static CloudHealthResponse CreateHealthResponse(
            string status,
            string? error = null,
            string? errorReference = null)
        {
            // The image version comes from the environment and falls back to "unknown" when the
            // variable is unset or blank.
            string? imageVersion =
                Environment.GetEnvironmentVariable("EWS_CONTAINER_IMAGE_VERSION");

            return new CloudHealthResponse
            {
                Status = status,
                CheckedAtUtc = DateTimeOffset.UtcNow,
                ImageVersion = string.IsNullOrWhiteSpace(imageVersion)
                    ? "unknown"
                    : imageVersion,
                ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown",
                GatewayStatus = "Unavailable",
                EslStatus = "Unavailable",
                MaintenanceStatus = "Unavailable",
                Error = error,
                ErrorReference = errorReference
            };
        }

        #endregion GET
    }
}
