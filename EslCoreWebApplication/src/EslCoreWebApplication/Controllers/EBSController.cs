/*
 * Serves the base station (EBS) configuration pages and their AJAX endpoints. Most actions find a
 * base station by MAC through EslNetworkController or EbsController, or hand the work to a new
 * EBSV1Controller or EBSV2Controller instance and turn its Result text into an HTTP response.
 * PollScan keeps energy-scan readings in static arrays, so every request and every base station
 * shares one running average. A firmware update is started by FirmwareUpdate, and the client then
 * polls GetFirmwareStatus, which reads progress straight from the base station. Auto-balancing is
 * saved to Settings before it is applied to the network.
 */
using System.Net;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using EslCoreWebApplication.General;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Asp.Versioning;
using SkiaSharp;
using System.Linq;
using MatchType = Mivanix.EslControl.MatchType;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Contains all the methods related to EBS and all the return values from V1 and V2 of the EBS API-controller are parsed here
    /// </summary>
    public class EBSController : Controller
    {
        EslService Service = Program.MainService;

        /// <summary>
        /// These arrays are static, so readings from any base station and any request go into the
        /// same slots. The 18 entries cover the range 11 to 28 that Scan can be asked for. _tmpdata
        /// holds the previous raw reading, _peakdata the highest reading seen, and _drawdata the
        /// smoothed values sent back.
        /// </summary>
        private static short[] _tmpdata = new short[18];
        private static short[] _peakdata = new short[18];
        private static short[] _drawdata = new short[18];

        [Permissions(Permission.ModeSign)]
        [HttpGet("apialfa/EBS/PollScan")]
        public IActionResult PollScan(string basestation)
        {
            // An invalid MAC skips the lookup, so bs stays null and the request gets a BadRequest.
            MAC_Address MAC = new MAC_Address(basestation);
            EslBaseStation bs = null;
            if (MAC.IsValid) 
            { 
                bs = EslNetworkController.FindBaseStation(MAC);
            }

            if (bs == null) 
            { 
                return BadRequest(Mivanix.EslControl.Languages.Strings.CouldNotFindBaseStation);
            }

            // The flag is set here and nothing in this controller clears it.
            bs.EnergyScanning = true;

            byte[] values;
            // The upper bound is 28 only when channels 27 and 28 are allowed in settings, and 26
            // otherwise.
            if (bs.Scan(11, Settings.Default.AllowChannel27_28 ? 28: 26, out values)) 
            {
                for (int i = 0; i < _drawdata.Length; i++)
                {
                    // A reading of 0xff counts as no data, and the slot keeps its old values.
                    // Slots past the end of the returned array are also left unchanged.
                    if (i < values.Length && values[i] != 0xff) {
                        if (values[i] > _peakdata[i]) {
                            _peakdata[i] = values[i];
                        }
                        // This averages the previous and current readings with integer division.
                        // For example, a previous 41 and a new 60 give 50. On the first call the
                        // previous value is 0, so a reading of 60 shows as 30.
                        _drawdata[i] = (short)((_tmpdata[i] + values[i]) / 2);
                        _tmpdata[i] = values[i];
                    }
                }
            }

            // When Scan fails, the last smoothed values are returned unchanged.
            return new JsonResult(_drawdata);
        }


        [Permissions(Permission.Editing)]
        [HttpPost("apialfa/EBS/setAutoBalancing")]
        [HttpPost("EBS/setAutoBalancing")] //AngularJs
        [ValidateAntiForgeryToken]
        public IActionResult SetAutoBalancing(bool autoBalancingOn = false, int autoBalancingInterval = 24, DateTime? autoBalancingTime = null, int LQI_threshold = 10)
        {
            // With no time given, the default is midnight today.
            if (!autoBalancingTime.HasValue)
                autoBalancingTime = DateTime.Now.Date;
            
            // An interval outside 1 to 24 hours, such as 0 or 30, is replaced by 24.
            if (autoBalancingInterval < 1 || autoBalancingInterval > 24)
                autoBalancingInterval = 24;
            
            try
            {
                // First save in settings
                Settings.Default.AutoBalancing = autoBalancingOn;
                // Settings are saved before EnabledAutoBalancing runs. If that call throws, the
                // new settings stay saved but the caller gets a BadRequest. LQI_threshold is not
                // stored in settings.
                Settings.Default.AutoBalancingInt = autoBalancingInterval;
                Settings.Default.AutoBalancingTime = (DateTime)autoBalancingTime;
                SettingsManager.Save();
                // Settings autobalancing (not checking for all online ebs since new EBS needs to be included and can have autoBalancing set through EBS.Add

                EslNetworkController.EnabledAutoBalancing(autoBalancingOn, autoBalancingInterval, (DateTime)autoBalancingTime, LQI_threshold);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

            // The confirmation text shows the start time as a long time string, followed by the
            // interval.
            if (autoBalancingOn) return Ok(string.Format(Mivanix.EslControl.Languages.Strings.AutoBalancingOn, ((DateTime)autoBalancingTime).ToLongTimeString(), autoBalancingInterval));
            else return Ok(Mivanix.EslControl.Languages.Strings.AutoBalancingOff);
        }

        [Permissions(Permission.Editing)]
        [HttpGet("apialfa/EBS/getBalancingProgressionState")]
        public IActionResult GetBalancingProgressionState()
        {
            return new JsonResult(EslNetworkController.GetBalancingProgressionState());
        }

        [Permissions(Permission.Editing)]
        [HttpGet("apialfa/EBS/terminateBalancing")]
        public IActionResult TerminateBalancing()
        {
            EslNetworkController.TerminateBalancing();
            return new JsonResult("Balancing terminated");
        }

        [Permissions(Permission.Editing)]
        [HttpGet("EBS/RealBalancing")]
        public IActionResult RealBalancing()
        {
            // This finds the average label count per base station. Any station above it sheds its
            // excess labels. For example, counts of 10, 5 and 4 give 19/3 = 6, so the first
            // station disassociates 4 labels.
            int labelCount = 0;
            foreach (var bs in EslNetworkController.BaseStations)
            {
                labelCount += bs.Count;
            }
            // This guard keeps the average from dividing by zero when no base stations exist.
            if (EslNetworkController.BaseStations.Count == 0)
                return Ok();
            var Avg = labelCount / EslNetworkController.BaseStations.Count;
            foreach (var bs in EslNetworkController.BaseStations)
            {
                if (bs.Count > Avg)
                {
                    // The shared filtered list is locked so that filtering, sorting and taking
                    // from it happen as one step.
                    lock (EslImageUpdater.EslList.FilteredList)
                    {
                        // Only online labels whose base name matches this station exactly,
                        // case-sensitive, are considered.
                        EslImageUpdater.EslList.LiveFilter(bs.Name, ESL_COLUMNS.BaseName, MatchType.CaseSensitive, EslList.StatusFilter.Online);
                        EslImageUpdater.EslList.Sort(ESL_COLUMNS.Lqi, EslList.SortOrder.DESC);
                        // After sorting by LQI in descending order, TakeLast picks the labels with
                        // the weakest LQI. If fewer online labels match than the excess, all of
                        // them are taken. ToList copies the selection before any label is
                        // disassociated.
                        var LabelsToDisAss = EslImageUpdater.EslList.FilteredList.TakeLast(bs.Count - Avg).ToList();
                        foreach (var labeltoass in LabelsToDisAss)
                        {
                            // Entries without an Esl object are skipped.
                            labeltoass.Esl?.Disassociate();
                        }
                    }
                }
            }

            return Ok();
        }

        /// <summary>
        /// Well not really the Index, but rather the EBS configuration page
        /// </summary>
        [Permissions(Permission.ViewPage)]
        public IActionResult Index()
        {
            return View(new EBSV1Controller().GetAllBaseStations()); 
            
        }

        [Permissions(Permission.Roaming)]
        public IActionResult Roaming()
        {
            return View();
        }

        [Permissions(Permission.ModeSign)]
        [HttpGet]
        public IActionResult EnergyScan()
        {
            return View();
        }

        
        [Permissions(Permission.ModeScanTool)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> FirmwareUpdate(string ebsmac, IFormFile file)
        {
            // A missing base station returns 404 before any file is uploaded.
            var bs = EslNetworkController.FindBaseStation(new MAC_Address(ebsmac));
            if (bs == null) return NotFound(Mivanix.EslControl.Languages.Strings.CouldNotFindBaseStation);

            string url;
            try
            {
                // Only ArgumentException from the upload becomes a BadRequest. Other exceptions
                // propagate.
                url = await UploadFile.Upload(file);
            }
            catch (ArgumentException giveBadRequest)
            {
                return BadRequest(giveBadRequest.Message);
            }
            // For now just begin the firmware update, no need for more as we only will do for EBS5.2 , wich has only 1 step
            bs.BeginFirmwareUpdate(url, UpdateProgress);

            return Json(Ok());
        }

        /// <summary>
        /// This callback does nothing. Clients get progress by polling GetFirmwareStatus, which
        /// reads FirmwareUpdateProgress from the base station.
        /// </summary>
        void UpdateProgress(FirmwareUpdateParams p, FirmwareUpdateState state, uint progress)
        {
        }

        [Permissions(Permission.ModeScanTool)]
        [HttpGet]
        public IActionResult GetFirmwareStatus(string mac)
        {
            var bs = EslNetworkController.FindBaseStation(new MAC_Address(mac));
            if (bs == null) return NotFound(Mivanix.EslControl.Languages.Strings.CouldNotFindBaseStation);

            // A status text containing "Failed" or "Aborted" is returned as a 400 carrying that
            // text. Otherwise the current progress value is returned as JSON.
            return (bs.FirmwareUpdateStatus.Contains("Failed") || bs.FirmwareUpdateStatus.Contains("Aborted")) ? 
                BadRequest(bs.FirmwareUpdateStatus) : new JsonResult(bs.FirmwareUpdateProgress);
        }

        [Permissions(Permission.ViewPage)]
        [HttpGet("EBS/Edit/{mac}")]
        public IActionResult Edit(string mac)
        {
            if (mac == null) return BadRequest();

            EbsInfo model = new EBSV1Controller().GetEbsInfo(mac);

            // GetEbsInfo returns a model with a null MAC when the base station is not known.
            if (model.MAC == null) return NotFound("MAC-address " + mac + " not found. Is it still connected?");

            return View(model);
        }

        [Permissions(Permission.Configure)]
        [HttpPost("EBS/Edit/{mac}")]
        [ValidateAntiForgeryToken]
        public IActionResult Edit(string mac, [Bind] EbsInfo ebs)
        {
            // A mismatch is only logged. The update below uses the MAC from the form, not the one
            // in the route.
            if (mac != ebs.MAC) 
            {
                EslController.LogException("EBS Edit received for MAC " + mac + " but form model listed MAC " + ebs.MAC);
            }

            if (ModelState.IsValid)
            {
                var ret = new EBSV2Controller().SetEbsProperties(ebs.MAC, ebs);
                // Only an exact "OK" result redirects. Any other result shows the form again with
                // the submitted values.
                if (ret.Result.Equals("OK"))
                    return RedirectToAction("Index");
            }

            return View(ebs);
        }

        [Permissions(Permission.Configure)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Reset(string mac)
        {
            var ret = new EBSV1Controller().EbsReset(mac);
            // The Result text of EbsReset is sent back as the error message when it is not "OK".
            if (ret.Result.Equals("OK"))
                return Ok();
            else
                return BadRequest(ret.Result);
        }

        [Permissions(Permission.Add)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Add(string ip, int port, string variant, string? mac = null)
        {
            EslServerApiObject obj;

            // Prefer the new endpoint if mac is not supplied
            if (mac != null) 
            { 
                // When a MAC is supplied, the V1 call is used and the port is passed as a string.
                // Without a MAC, the V2 call adds the station by IP and port only.
                obj = new EBSV1Controller().EbsAdd(mac, ip, Convert.ToString(port), variant); 
            }
            else 
            { 
                obj = new EBSV2Controller().EbsAdd(ip, port, variant); 
            }

            // Any result other than "OK" is returned as 404 with the result text.
            if (obj.Result.Equals("OK"))
                return RedirectToAction("Index");
            else
                return NotFound(obj.Result);
        }

        [Permissions(Permission.Remove)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Remove(string mac, string ip)
        {
            // If mac is not empty then use the new endpoint
            if (!string.IsNullOrWhiteSpace(mac)) 
            {
                // The V1 removal is tried first. If it fails, removal by MAC and then by IP are
                // tried in turn.
                var obj = new EBSV1Controller().EbsRemove(mac);

                if (obj.Result.Equals("OK"))
                    return Ok();
                else
                {
                    try 
                    { 
                        // Exceptions from building the MAC or removing by MAC are swallowed so
                        // that the IP fallback still runs.
                        var macaddress = new MAC_Address(mac);
                        if (macaddress.IsValid && EbsController.RemoveBaseStationByMac(macaddress))
                            return Ok();
                    } 
                    catch { }
                    
                    if (IPAddress.TryParse(ip, out IPAddress address))
                    {
                        // Ok is returned after RemoveBaseStation whatever that call does.
                        EbsController.RemoveBaseStation(address);
                        return Ok();
                    }
                    return NotFound(obj.Result);
                }
            }
            else
            {
                if (IPAddress.TryParse(ip, out IPAddress address))
                {
                    EbsController.RemoveBaseStation(address);
                    return Ok();
                }
                return BadRequest("A valid base station MAC or IP address is required.");
            }

        }

        [Permissions(Permission.Editing)]
        [ValidateAntiForgeryToken]
        public IActionResult BalanceLabels()
        {
            var ret = new EBSV1Controller().BalanceEsls();

            // Any result that starts with "OK" counts as success, and the full text is returned to
            // the caller.
            if (ret.Result.StartsWith("OK"))
                return Ok(ret.Result);
            else
                return BadRequest(ret.Result);
        }

        [Permissions(Permission.ViewPage)]
        [HttpGet]
        public IActionResult UpdateEbsDiscoverPartial(bool reset = false)
        {
            List<EbsInfo> updatedEBSList = new EBSV1Controller().DiscoverEbs(reset);
            return PartialView("_EBSDiscoverPartial", updatedEBSList);
        }

        [Permissions(Permission.ViewPage)]
        [HttpGet("EBS/ApiDiscover")]
        public List<EbsInfo> DiscoverEbs()
        {
            // Discovery always resets here. The local EBS50 entry may then be added to the list
            // through the ref parameter.
            List<EbsInfo> updatedEBSList = new EBSV1Controller().DiscoverEbs(true);
            EbsController.AddLocalEBS50ToList(ref updatedEBSList);
            return updatedEBSList;
        }

        [Permissions(Permission.ModeSign)]
        [HttpGet]
        public bool IsChannel27_28Allowed()
        {
            return new EBSV1Controller().Get27_28Allowed();
        }

        [Permissions(Permission.ViewPage)]
        [HttpGet("EBS/GetOnlineBaseStations")]
        public string[,] GetOnlineBaseStationsMacAndName()
        {
            var input = new EBSV1Controller().GetAllBaseStations();

            // An empty list is returned early because the do-while loop below would otherwise read
            // input[0].
            if (input.Count == 0) 
            { 
                return EslBaseStationListToMacAndNameArray(input);
            }

            int i = 0;
            // Disconnected stations are removed in place, and i advances only past stations that
            // are kept. For example, [on, off, on] keeps index 0, removes the second entry, then
            // keeps the new index 1 and stops. If every station is removed, the count drops to 0
            // and the loop ends.
            do {
                if (input[i].Connected)
                {
                    i++;
                }
                else
                {
                    input.RemoveAt(i);
                }
            } while (i < input.Count);

            return EslBaseStationListToMacAndNameArray(input);
        }

        private string[,] EslBaseStationListToMacAndNameArray(List<EslBaseStation> input)
        {
            // Each row is one base station. Column 0 holds its MAC as a 48-bit hex string, or ""
            // when the MAC is null, and column 1 holds its name.
            string[,] ebsList = new string[input.Count, 2];
            for (int i = 0; i < input.Count; i++)
            {
                ebsList[i, 0] = input[i].MAC?.ToHex48String() ?? "";
                ebsList[i, 1] = input[i].Name;
            }

            return ebsList;
        }

        [Permissions(Permission.Roaming)]
        [ValidateAntiForgeryToken]
        public void SetRoaming(bool roamingEnabled)
        {
            // The result of RoamingChange is discarded, and the action returns no content.
            new EBSV1Controller().RoamingChange(roamingEnabled);
        }
    }
}
