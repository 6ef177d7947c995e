using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Mivanix.EslControl.Languages;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Version 2 routes always require the version segment in the path.
    /// </summary>
    [Route("api/v{version:apiVersion}/EBS")]
    [ApiController]
    [Asp.Versioning.ApiVersion("2.0")]
    [FormatFilter]
    public class EBSV2Controller : ControllerBase
    {
        private readonly EslService MainService = Program.MainService;

        private static string ApiUser => ApiClientHelper.SessionUser;

        #region Get properties
        /// <summary>
        /// Gets all the connected base stations.
        /// </summary>
        /// <returns>The connected base stations.</returns>
        [ApiKey(Permission.EBS_Status)]
        [HttpGet("DISCOVER")]
        public List<EbsInfo> GetAllBaseStations()
        {
            return MainService.SingularDiscoverBaseStations(ApiUser);
        }

        /// <summary>
        /// Add a base station to the network
        /// </summary>
        /// <param name="ip">The ip address to check</param>
        /// <param name="port">The port the base station should communicate over</param>
        /// <param name="variant">The type of base station</param>
        /// <returns>The server ESL base station API object</returns>
        [ApiKey(Permission.EBS_List)]
        [HttpPost("ADD/{ip}/{port}/{variant}")]
        public EslServerApiObject EbsAdd(string ip, int port, string variant)
        {
            EslServerApiObject retVal = new EslServerApiObject(ESL_ACTION.EBS_ADD, "N/A", "UNKNOWN", [ip, port, variant]);
            try
            {
                // Enum.Parse throws on an unknown variant; the outer catch turns that into an
                // error result.
                EslBaseStationVariant var = (EslBaseStationVariant)Enum.Parse(typeof(EslBaseStationVariant), variant);

                if (!EbsApiHelper.CanAddEbs(var, out var error))
                {
                    retVal.Result = error;
                    return retVal;
                }

                EslBaseStation currentAbs = null;

                // Checked after CanAddEbs, which never applies the license limit to IR_BLE, so BLE
                // is rejected here regardless of license.
                if (var == EslBaseStationVariant.IR_BLE) // If the base station is BLE
                {
                    retVal.Result = "Error: Use the BLE version of the ESL Web Server"; //The base station is a BLE basestation, which are not compatible with this server
                    return retVal;
                }

                IPAddress ip_comp = null;
                MAC_Address mac = null; 

                if (!IPAddress.TryParse(ip, out ip_comp)) 
                {
                    if (ip.Contains('|'))
                    {
                        var strs = ip.Split('|');
                        // A bad IP before the pipe is ignored; the request continues with the MAC
                        // only.
                        IPAddress.TryParse(strs[0], out ip_comp);
                        mac = new MAC_Address(strs[1]);
                    }
                    else
                    {
                        mac = new MAC_Address(ip);
                    }

                    // Non-IP input must at least yield a valid MAC, otherwise it is reported as an
                    // invalid IP.
                    if (!mac.IsValid)
                    {
                        retVal.Result = "Error: Invalid IP address supplied";
                        return retVal;
                    }
                }

                // && binds tighter than ||, so lookup by MAC comes first and the IP lookup runs
                // only when it finds nothing; a known station is reset, not added twice.
                if (mac != null && (currentAbs = EslNetworkController.FindBaseStation(mac)) != null || (currentAbs = EslNetworkController.FindBaseStation(ip_comp)) != null)
                {
                    EslController.LogUserAction(ApiUser, currentAbs, "Reset inactive; ADD (API v2)");
                    currentAbs.SendReset();
                    retVal.Result = "OK";
                }
                else
                {
                    // currentAbs is null on this branch, so the log entry has no base station
                    // attached.
                    EslController.LogUserAction(ApiUser, currentAbs, "EBS ADD (API v2)");
                    // The cast truncates ports outside 0 to 65535.
                    EbsController.AddBaseStation(ip_comp, (ushort)port, var, mac);
                    retVal.Result = "OK";
                }

                return retVal;
            }
            catch (Exception exc)
            {
                retVal.Result = "ERROR by " + ApiUser + ": adding basestation without MAC failed; " + exc.Message;
                return retVal;
            }
        }

        /// <summary>
        /// Modify properties of a base station
        /// </summary>
        /// <param name="mac">The MAC address of the base station</param>
        /// <param name="ebs">The base station serialized info</param>
        /// <returns>The server ESL base station API object</returns>
        [ApiKey(Permission.EBS_Edit)]
        [HttpPost("{mac}")]
        public EslServerApiObject SetEbsProperties(string mac, EbsInfo ebs)
        {
            EslServerApiObject retVal = new EslServerApiObject(ESL_ACTION.EBS_PROPERTIES, mac, "UNKNOWN");
            // FindBaseStation can return null; the first assignment then throws inside the try and
            // ends in the generic catch.
            var ebs_bs = EslNetworkController.FindBaseStation(new MAC_Address(mac));
            try
            {
                ebs_bs.Name = ebs.LOCAL_NAME;
                // LANID and PANID are parsed as hexadecimal, so "1A" becomes 26.
                ebs_bs.LanId = Convert.ToUInt16(ebs.LANID, 16);
                ebs_bs.PanId = Convert.ToUInt16(ebs.PANID, 16);
                ebs_bs.Channel = ebs.CHANNEL;
                ebs_bs.Port = Convert.ToUInt16(ebs.PORT);
                // DYNAMIC_POLL_INT is only applied when ALLOW_DYNAMIC_POLL_INT is set; otherwise
                // the current value is kept.
                if (ebs.ALLOW_DYNAMIC_POLL_INT) ebs_bs.DynamicPollIntervals = ebs.DYNAMIC_POLL_INT; // Only applicable to specific versions, controlled via HTML
                ebs_bs.RadioTuning_SERange = ebs.RADIO_TUNING_SE_RANGE;
                retVal.Result = "OK";
                EslController.LogUserAction(ApiUser, ebs_bs, "Updated Name, LanID, PanID, Channel of EBS");
            }
            catch (BaseStationException bse)
            {
                EslController.LogException(bse.BaseStation, bse.Message);
                retVal.Result = "ERROR: " + bse.Message;
            }
            catch (Exception exc)
            {
                EslController.LogException("/api/v2.0/[mac] failed: " + exc.Message);
                retVal.Result = "ERROR: " + exc.Message;
            }
            return retVal;
        }

        /// <summary>
        /// Update the firmware of a base station by uploading a file
        /// </summary>
        /// <param name="mac">The MAC address of the base station</param>
        /// <returns>The action result</returns>
        [ApiKey(Permission.EBS_FirmwareUpdate)]
        [HttpPost("{mac}/UPDATE")]
        public async Task<ActionResult<EslServerApiObject>> UpdateFirmwareAsync(string mac)
        {
            EslServerApiObject returnValue = new EslServerApiObject(ESL_ACTION.EBS_FIRMWARE_UPDATE, mac, "UNKNOWN");

            var baseStation = EslNetworkController.FindBaseStation(new MAC_Address(mac));
            if (baseStation == null)
            {
                returnValue.Result = "ERROR: Could not find base station with MAC " + mac;
                return returnValue;
            }

            var req = ApiClientHelper.Current.Request;

            // Reading Form on a request that is not a form would fail, so the content type is
            // checked first.
            if (!req.HasFormContentType)
            {
                returnValue.Result = "ERROR: No form present (ensure you send the file as a form request)";
                return returnValue;
            }

            if (ApiClientHelper.Current.Request.Form.Files.Count > 0) // process and return response synchronously
            {
                // Exactly one file is accepted so the firmware image is unambiguous.
                if (req.Form.Files.Count > 1)
                {
                    returnValue.Result = "ERROR: More than one file found in request";
                    return returnValue;
                }

                string firmwarePath;
                try
                {
                    firmwarePath = await EslCoreWebApplication.General.UploadFile.Upload(req.Form.Files[0]);
                }
                catch (ArgumentException e)
                {
                    // Only upload rejections return 400; the other errors here return 200 with the
                    // error in Result.
                    return BadRequest(new EslServerApiObject() { Result = $"ERROR: {e.Message}" });
                }

                var user = ApiUser;
                EslController.LogUserAction(user, $"Firmware update {baseStation.VariantAsText} {baseStation.MAC?.ToHex48String() ?? "-"}, file {req.Form.Files[0].FileName}");
                // The update starts in the background and this returns at once; progress is read
                // through GET UPDATE.
                baseStation.BeginFirmwareUpdate(firmwarePath, UpdateProgress);
                returnValue.Result = $"OK: Firmware update started";
                return returnValue;
            }

            returnValue.Result = "ERROR: No file found in request";
            return returnValue;
        }

        /// <summary>
        /// Firmware update progress callback; takes no action
        /// </summary>
        /// <param name="p">Firmware update parameters</param>
        /// <param name="state">Firmware update state</param>
        /// <param name="progress">Update progress</param>
        private void UpdateProgress(FirmwareUpdateParams p, FirmwareUpdateState state, uint progress)
        {
        }

        /// <summary>
        /// Check the firmware update progress of a base station
        /// </summary>
        /// <param name="mac">The MAC address of the base station</param>
        /// <returns>A text description of the progress</returns>
        [ApiKey(Permission.EBS_FirmwareUpdate)]
        [HttpGet("{mac}/UPDATE")]
        public string FirmwareUpdateProgress(string mac)
        {
            EslBaseStation bs = EslNetworkController.FindBaseStation(new MAC_Address(mac));
            if (bs == null)
            {
                return "EBS with MAC " + mac + " not found";
            }
            else
            {
                // Returns the progress value as text; the callback passed at start records
                // nothing.
                return bs.FirmwareUpdateProgress.ToString();
            }
        }
        #endregion Get properties
    }
}
