using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using Mivanix.EslControl.Languages;
using System.Collections.Generic;
using System.Linq;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Version 1 routes are reachable with or without a version segment in the path.
    /// </summary>
    [Route("api/EBS")]
    [Route("api/v{version:apiVersion}/EBS")]
    [ApiController]
    [Asp.Versioning.ApiVersion("1.0")]
    [FormatFilter]
    public class EBSV1Controller : ControllerBase
    {
        /// <summary>
        /// Captured per controller instance from the static Program.MainService, so it must be set
        /// before the first request.
        /// </summary>
        private readonly EslService MainService = Program.MainService;

        private static string ApiUser => ApiClientHelper.SessionUser;

        /// <summary>
        /// Start reactivation for a certain base station with the specified MAC address
        /// </summary>
        [ApiKey(Permission.EBS_Reactivate)]
        [HttpPost("{mac}/REACTIVATE_START/{time}")]
        public EslServerApiObject ReactivateStart(string mac, string time)
        {
            return MainService.ReactivateStart(mac, time, ApiUser);
        }

        /// <summary>
        /// Stop reactivation for a certain base station with the specified MAC address
        /// </summary>
        [ApiKey(Permission.EBS_Reactivate)]
        [HttpPost("{mac}/REACTIVATE_STOP")]
        public EslServerApiObject ReactivateStop(string mac)
        {
            return MainService.ReactivateStop(mac, ApiUser);
        }

        /// <summary>
        /// Balance all base stations
        /// </summary>
        [ApiKey(Permission.TagRefresh)]
        [Route("~/api/BALANCE_ESLS")]
        [Route("~/api/v1.0/BALANCE_ESLS")]
        [HttpPost()]
        public EslServerApiObject BalanceEsls()
        {
            return MainService.BalanceEsls(ApiUser);
        }

        /// <summary>
        /// Refresh all base stations
        /// </summary>
        [ApiKey(Permission.EBS_SyncESLs)]
        [Route("~/api/REFRESH_ESLS")]
        [Route("~/api/v1.0/REFRESH_ESLS")]
        [HttpPost()]
        public EslServerApiObject RefreshEsls()
        {
            return MainService.RefreshEsls(ApiUser);
        }

        /// <summary>
        /// Reset a base station
        /// </summary>
        [ApiKey(Permission.EBS_Edit)]
        [HttpPost("{mac}/RESET")]
        public EslServerApiObject EbsReset(string mac)
        {
            return MainService.ResetEbs(mac, ApiUser);
        }

        /// <summary>
        /// Add a new base station to the list
        /// The added status means that the add command is sent over the network, it does not mean the BS is added to the SQL database
        /// </summary>
        [ApiKey(Permission.EBS_List)]
        [HttpPost("{mac}/ADD/{ip}/{port}/{variant}")]
        public EslServerApiObject EbsAdd(string mac, string ip, string port, string variant)
        {
            // The variant is checked, including the license limit, before any add command is sent
            // to the network.
            if (!EbsApiHelper.CanAddEbs(variant, out var err))
            {
                // The rejected ip, port and variant are echoed back in the response parameters.
                return new EslServerApiObject(ESL_ACTION.EBS_ADD, mac, err, [ip, port, variant]);
            }

            return MainService.AddEbs(mac, ip, port, variant, ApiUser);
        }

        /// <summary>
        /// Remove a base station with a specfific IP or MAC from the connected base stations
        /// New method; return value is EslServerApiObject with Result set to "OK" when successful
        /// </summary>
        [ApiKey(Permission.EBS_Remove)]
        [HttpDelete("{mac_or_ip}")]
        public EslServerApiObject EbsRemove(string mac_or_ip)
        {
            // A string that is not a valid MAC is still looked up by MAC first; only when both
            // checks fail is it treated as an IP.
            var mac = new MAC_Address(mac_or_ip);
            EslBaseStation basestation;
            var retVal = new EslServerApiObject(ESL_ACTION.EBS_REMOVE, mac_or_ip, result: "OK");

            // Happy flow: valid MAC
            if (mac.IsValid || EslNetworkController.FindBaseStation(mac) != null)
            {
                basestation = EslNetworkController.FindBaseStation(mac);
            }
            else
            {
                // Input that is neither a valid MAC, a known base station nor a parseable IP ends
                // here without any lookup.
                if (!IPAddress.TryParse(mac_or_ip, out var ip))
                {
                    return new EslServerApiObject(ESL_ACTION.EBS_REMOVE, mac_or_ip, result: "ERROR: Parameter was not a MAC or IP Address");
                }
                basestation = EslNetworkController.FindBaseStation(ip);
                // When found by IP the response carries "N/A" as MAC and the raw input in Param1.
                retVal.MAC = "N/A";
                retVal.Param1 = mac_or_ip;
            }

            // The result starts as "OK" and is only overwritten when no base station matches.
            if (basestation == null)
            {
                retVal.Result = $"ERROR: No Base Station found with MAC or IP '{mac_or_ip}'";
                return retVal;
            }
            // The action is logged before removal so the base station details are still available
            // to the log.
            EslController.LogUserAction(ApiUser, basestation, "SQL Action/Setting: REMOVE");

            EbsController.RemoveBaseStation(basestation);

            return retVal;
        }

        /// <summary>
        /// Firmware update the base station with the specified filename to the base station with the given MAC address
        /// </summary>
        [ApiKey(Permission.EBS_FirmwareUpdate)]
        [HttpPost("{mac}/FIRMWARE_UPDATE/{filename}")]
        public EslServerApiObject EbsFirmwareUpdate(string mac, string filename)
        {
            return MainService.EbsFirmwareUpdate(mac, filename, ApiUser);
        }

        /// <summary>
        /// Route for a set command to the ESL base station (no parameter version)
        /// </summary>
        [ApiKey(Permission.EBS_Edit)]
        [HttpPost("{mac}/{property}")]
        public ActionResult<EslServerApiObject> SetEbsProperty0(string mac, string property)
        {
            // An invalid base-station MAC returns 403 before any per-command permission check or
            // service call.
            if (!new MAC_Address(mac).IsValidEbs)
            {
                return StatusCode(403, new EslServerApiObject { Action = property, MAC = mac, Result = "ERROR: EBS settings require a valid base-station MAC address." });
            }

            // A non-null result means the key lacks the extra permission the named command needs
            // and is returned as is.
            var perm = CheckCommandPermissions(property);
            if (perm != null) return perm;

            return MainService.SetEbsProperty(mac, property, null, ApiUser);
        }

        /// <summary>
        /// Route for a set command to the ESL base station (1 paramater version)
        /// </summary>
        [ApiKey(Permission.EBS_Edit)]
        [HttpPost("{mac}/{property}/{param1}")]
        public ActionResult<EslServerApiObject> SetEbsProperty1(string mac, string property, string param1)
        {
            if (!new MAC_Address(mac).IsValidEbs)
            {
                return StatusCode(403, new EslServerApiObject { Action = property, MAC = mac, Result = "ERROR: EBS settings require a valid base-station MAC address." });
            }

            var perm = CheckCommandPermissions(property);
            if (perm != null) return perm;

            return MainService.SetEbsProperty(mac, property, param1, ApiUser);
        }

        /// <summary>
        /// Check permissions for base station actions.
        /// </summary>
        private ActionResult CheckCommandPermissions(string property)
        {
            //set specific action's permissions, if required
            var res = System.Enum.TryParse(property, true, out ESL_ACTION action);
            // Property names that are not ESL_ACTION values get no extra check beyond EBS_Edit on
            // the route.
            if (!res) return null;

            // Each action gets the same permission its own dedicated endpoint requires, so this
            // generic route cannot bypass it; any other action falls through to null.
            return action switch
            {
                ESL_ACTION.SET_EBS_TAGLINE => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_Status),
                ESL_ACTION.SET_EBS_CHANNEL => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_Radio_Settings),
                ESL_ACTION.SYNC_ESLS => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_SyncESLs),
                ESL_ACTION.EBS_ADD => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_List),
                ESL_ACTION.BALANCE_ESLS => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.TagRefresh),
                ESL_ACTION.REFRESH_ESLS => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_SyncESLs),
                ESL_ACTION.EBS_FIRMWARE_UPDATE => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_FirmwareUpdate),
                ESL_ACTION.EBS_REMOVE => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_Remove),
                ESL_ACTION.REACTIVATE_STOP => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_Reactivate),
                ESL_ACTION.REACTIVATE_START => ApiKeyAttribute.CheckPermissions(HttpContext, Permission.EBS_Reactivate),
                _ => null
            };
        }

        #region Get properties
        /// <summary>
        /// List the properties of all connected base stations
        /// </summary>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet]
        public List<EbsInfo> GetBaseStations()
        {
            return MainService.GetBaseStations();
        }

        /// <summary>
        /// List all serializable properties of all connected base stations
        /// </summary>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet("ALL")]
        public List<EbsInfo> GetAllSerializableBaseStations()
        {
            var l = GetAllBaseStations();
            return EbsInfo.OutputEslBaseStationAsEbsInfo(l);
        }

        /// <summary>
        /// Kept out of routing so the raw base station list is never exposed as an endpoint.
        /// </summary>
        [NonAction]
        public List<EslBaseStation> GetAllBaseStations()
        {
            return EslNetworkController.BaseStations;
        }

        /// <summary>
        /// Get the information about a base station with a given MAC address
        /// </summary>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet("{mac}")]
        public EbsInfo GetEbsInfo(string mac)
        {
            // Any failure returns an empty EbsInfo instead of an error status, so callers cannot
            // tell a missing station from one with blank fields.
            try
            {
                return MainService.GetEbsInfo(mac);
            }
            catch // catch all exception
            {
                return new EbsInfo();
            }
        }

        /// <summary>
        /// Get the a property of a base station with a given MAC address
        /// </summary>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet("{mac}/{property}")]
        public string GetEbsProperty(string mac, string property)
        {
            try
            {
                return MainService.GetEbsProperty(mac, property);
            }
            catch (System.Exception ex)
            {
                // Errors come back as the exception message in place of the property value.
                return ex.Message;
            }
        }

        /// <summary>
        /// Retrieve OBS discovery info without permanently adding / removing it
        /// </summary>
        /// <param name="reset">if reset is true, inactive base stations set back to an add state, which will result in the base station always appearing here</param>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet("DISCOVER")]
        public List<EbsInfo> DiscoverEbs(bool reset = false)
        {
            return MainService.DiscoverEbs(ApiUser, reset);
        }

        /// <summary>
        /// Return if channels 27 and 28 are enabled
        /// </summary>
        [ApiKey(Permission.EBS_Settings)]
        [HttpGet("EBS/IsChannel27_28Allowed")]
        public bool Get27_28Allowed()
        {
            return global::Mivanix.EslControl.Properties.Settings.Default.AllowChannel27_28;
        }

        #endregion Get properties

        #region Roaming
        /// <summary>
        /// Roaming, get status
        /// </summary>
        [ApiKey(Permission.EBS_list_management)]
        [HttpGet("Roaming")]
        public EslServerApiObject RoamingStatus()
        {
            // SET_EBS_RADIO_TO is used as the action label and MAC is null because roaming is a
            // server-wide setting.
            return new EslServerApiObject(ESL_ACTION.SET_EBS_RADIO_TO, null, result:Settings.Default.RoamingEnabled ? "Enabled" : "Disabled", ["Roaming status"]);
        }

        /// <summary>
        /// Roaming, set (true or false)
        /// </summary>
        [ApiKey(Permission.EBS_list_management)]
        [HttpPost("Roaming/{roamingEnabled}")]
        [HttpDelete("Roaming")]
        public EslServerApiObject RoamingChange(bool roamingEnabled = false)
        {
            Settings.Default.RoamingEnabled = Config.RoamingEnabled = roamingEnabled;
            // Saved straight away so the change survives a restart.
            SettingsManager.Save();
            return RoamingStatus();
        }
        #endregion Roaming
    }
}
