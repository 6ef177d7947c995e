using Asp.Versioning;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Security.ApiKey;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// V2 of the Links controller, for access to the link table.
    /// </summary>
    [ApiVersion("2.0")]
    [Route("api/v{version:apiVersion}/Links")]
    [ApiController]
    [FormatFilter]
    public class LinksV2Controller : SseControllerBase<LinksHubMethods>
    {
        private const int MaxBatchSize = 500;

        private readonly LinksCsvUploadService _linksCsvUploadService;
        private readonly ChangeEpochStore _changeEpochStore;
        private readonly EslService MainService = Program.MainService;

        public LinksV2Controller(LinksHubMethods linksHubMethods, LinksCsvUploadService linksCsvUploadService, ChangeEpochStore changeEpochStore)
            : base(linksHubMethods)
        {
            _linksCsvUploadService = linksCsvUploadService;
            _changeEpochStore = changeEpochStore;
        }

        private static string ApiUser => ApiClientHelper.SessionUser;

        /// <summary>
        /// Subscribes to server-sent events about changes in the link table.
        /// </summary>
        [ApiKey(Permission.ReadLinkTable)]
        [HttpGet("sse/links-changes")]
        public async Task SubscribeToLinkChanges()
        {
            await SubscribeToSse("links-changes");
        }

        /// <summary>
        /// Returns the moment the link table was last changed.
        /// </summary>
        [ApiKey(Permission.ReadLinkTable)]
        [HttpGet("changedat")]
        public IActionResult GetChangedAt()
        {
            return Ok(_changeEpochStore.GetLastUpdated("links-changes"));
        }

        /// <summary>
        /// Returns the links for the MAC address or id in header 'x-mac-or-id', or all links when the header is empty.
        /// </summary>
        [ApiKey(Permission.ReadLinkTable)]
        [HttpGet]
        public List<EslLink> GetLinkByHeader([FromHeader(Name = "x-mac-or-id")] string mac_or_id)
        {
            // An empty or blank header is turned into null, which is the value that asks for all
            // links.
            if (string.IsNullOrWhiteSpace(mac_or_id))
            {
                mac_or_id = null;
            }

            return MainService.GetLink(mac_or_id);
        }

        /// <summary>
        /// Return links by MAC address for a synchronous batch of at most 500 addresses.
        /// </summary>
        /// <remarks>
        /// - Client sends:
        ///   - HTTP POST header, with the minimum required <see cref="Permission.ReadLinkTable"/> permission.
        ///   - a JSON array of MAC addresses as body payload.
        /// - Server returns the links of all requested MAC addresses.
        /// </remarks>
        /// <param name="macs">List of MAC addresses.</param>
        /// <returns>The matching links, or an error message if the batch is empty, exceeds the limit or contains an invalid MAC address.</returns>
        [ApiKey(Permission.ReadLinkTable)]
        [HttpPost("batch")]
        [Produces("application/json")]
        public IActionResult GetLinksBatch([FromBody] List<string> macs)
        {
            // A missing or unparsable body binds to null, so null and an empty array get the same
            // answer.
            if (macs == null || macs.Count == 0)
            {
                return BadRequest("At least one MAC address is required.");
            }

            // The limit is checked before parsing so an oversized request is rejected without
            // building any MAC objects.
            if (macs.Count > MaxBatchSize)
            {
                return BadRequest($"A batch may contain at most {MaxBatchSize} MAC addresses.");
            }

            // Keeps the first occurrence of each address in request order; the set below holds the
            // numeric form already seen.
            var normalizedMacAddresses = new List<MAC_Address>();
            var requestedMacs = new HashSet<ulong>();
            foreach (var mac in macs)
            {
                // Blank entries get their own message instead of being reported as an invalid MAC
                // address.
                if (string.IsNullOrWhiteSpace(mac))
                {
                    return BadRequest("MAC addresses must not be empty.");
                }

                var requestedMac = new MAC_Address(mac);
                if (!requestedMac.IsValid)
                {
                    return BadRequest($"Invalid MAC address: {mac}");
                }

                // Duplicates are compared by numeric value, so two spellings of the same address
                // (for example with different separators or case, if the parser accepts both)
                // return its links only once.
                if (requestedMacs.Add(requestedMac.Int64))
                {
                    normalizedMacAddresses.Add(requestedMac);
                }
            }

            try
            {
                // The lookup runs under the link table lock, so the table and its MAC index cannot
                // be swapped or reloaded halfway through a batch.
                lock (LinkTableHelper.LinkTableLockObject)
                {
                    // Both the table and its index must be loaded; while either is null the
                    // service answers 503 rather than an empty list.
                    if (TableHelper.Links == null || LinkTableHelper.IndexedLinksByMac == null)
                    {
                        return StatusCode(StatusCodes.Status503ServiceUnavailable, "The links table is not available.");
                    }

                    var matchingLinks = new List<EslLink>();
                    foreach (var normalizedMac in normalizedMacAddresses)
                    {
                        // Addresses with no entry in the index are skipped, so unknown labels add
                        // nothing and never cause an error.
                        if (LinkTableHelper.IndexedLinksByMac.TryGetValue(normalizedMac.Int64, out var linksForMac) && linksForMac != null)
                        {
                            matchingLinks.AddRange(linksForMac);
                        }
                    }

                    // The result is a flat list of links; a label with several links (one per
                    // layer, for instance) adds all of them, so the count can exceed the number of
                    // requested addresses.
                    return Ok(matchingLinks);
                }
            }
            catch (Exception ex)
            {
                // Only the message goes to the log, and the client gets a generic problem response
                // without exception details.
                EslController.LogException($"Could not read links batch: {ex.Message}");
                return Problem(title: "Could not read the links batch.", statusCode: StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Returns whether layering is enabled.
        /// </summary>
        [ApiKey(Permission.ReadLinkTable)]
        [HttpGet("Layering/config")]
        public EslServerApiObject GetLayeringStatus()
        {
            return new EslServerApiObject(ESL_ACTION.GET_SETTING, null, Settings.Default.Layering ? "Enabled" : "Disabled", "Layering status");
        }

        /// <summary>
        /// Enables or disables layering.
        /// </summary>
        [ApiKey(Permission.WriteSettings)]
        [HttpPost("Layering/config")]
        public IActionResult ConfigureLayering([FromBody] LayeringConfigRequest request)
        {
            // A body without "enable" leaves the nullable field null, so a missing value is
            // rejected instead of being read as false.
            if (request == null || !request.Enable.HasValue)
            {
                return BadRequest("Parameter 'enable' should be set to true or false");
            }

            if (!request.Enable.Value)
            {
                return DisableLayering();
            }

            return EnableLayering();
        }

        private IActionResult EnableLayering()
        {
            if (Settings.Default.Layering)
            {
                // Asking for the current state is not an error; the 204 status means the text
                // passed here is not sent as a body.
                return StatusCode(StatusCodes.Status204NoContent, "Layering already enabled");
            }

            // The setting change and the link reload happen together; false leaves it to the
            // helper whether the setting was changed.
            if (LinkTableHelper.EnableLayeringAndReloadLinks())
            {
                return Ok();
            }

            return StatusCode(StatusCodes.Status500InternalServerError, "Layering could not be enabled");
        }

        /// <summary>
        /// Disables layering.
        /// </summary>
        [ApiKey(Permission.WriteSettings)]
        [HttpDelete("Layering/config")]
        public IActionResult DisableLayering()
        {
            if (!Settings.Default.Layering)
            {
                return StatusCode(StatusCodes.Status204NoContent, "Layering already disabled");
            }

            if (LinkTableHelper.DisableLayeringAndReloadLinks())
            {
                return Ok();
            }

            return StatusCode(StatusCodes.Status500InternalServerError, "Layering could not be disabled");
        }

        /// <summary>
        /// Changes links from CSV lines.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("changestrings")]
        public EslServerApiObject UploadChangeLinkFile([FromBody] string[] csv)
        {
            // The timestamp in the name keeps change uploads from overwriting each other in the
            // temp folder, unless two arrive in the same second.
            return UploadLinkFile(csv, $"link_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
        }

        /// <summary>
        /// Changes links from link objects.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("changelinks")]
        public EslServerApiObject UploadChangeLinkObject([FromBody] EslLink[] links)
        {
            return UploadLinkFile(EslLink.ToCsvStrings(links), $"link_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
        }

        /// <summary>
        /// Changes links from an uploaded CSV file.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("changefile")]
        public async Task<ActionResult<EslServerApiObject>> UploadChangeLinkFileAsync([FromForm] IFormFile csv)
        {
            // An ArgumentException from the upload is treated as bad client input; any other
            // exception is not caught here.
            string filePath;
            try
            {
                filePath = await UploadFile.Upload(csv, $"link_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new EslServerApiObject { Result = "ERROR: " + ex.Message });
            }

            return _linksCsvUploadService.ProcessUploadedLinkFile(filePath);
        }

        /// <summary>
        /// Replaces the link table with CSV lines.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("replacestrings")]
        public EslServerApiObject UploadReplacementLinkFile([FromBody] string[] csv)
        {
            // Replacement uploads always use the fixed name "links.csv", whereas change uploads
            // get a timestamped name, so the file name is the only difference between the two
            // routes.
            return UploadLinkFile(csv, "links.csv");
        }

        /// <summary>
        /// Replaces the link table with link objects.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("replacelinks")]
        public EslServerApiObject UploadReplacementLinkObject([FromBody] EslLink[] links)
        {
            return UploadLinkFile(EslLink.ToCsvStrings(links), "links.csv");
        }

        /// <summary>
        /// Replaces the link table with an uploaded CSV file.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("replacefile")]
        public async Task<ActionResult<EslServerApiObject>> UploadReplacementLinkFileAsync([FromForm] IFormFile csv)
        {
            string filePath;
            try
            {
                filePath = await UploadFile.Upload(csv, "links.csv");
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new EslServerApiObject { Result = "ERROR: " + ex.Message });
            }

            return _linksCsvUploadService.ProcessUploadedLinkFile(filePath);
        }

        /// <summary>
        /// Links the label in header 'x-mac' to the id in header 'x-id', optionally on the layer in header 'x-layer'.
        /// </summary>
        [ApiKey(Permission.WriteLinkTable)]
        [HttpPost("link")]
        public EslServerApiObject AddLink([FromHeader(Name = "x-mac")] string mac, [FromHeader(Name = "x-id")] string id, [FromHeader(Name = "x-layer")] string layer)
        {
            if (string.IsNullOrWhiteSpace(mac))
            {
                return new EslServerApiObject { Action = ESL_ACTION.LINK.ToString(), Result = "ERROR: Value cannot be null or empty. (Header x-mac)" };
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                return new EslServerApiObject { Action = ESL_ACTION.LINK.ToString(), Result = "ERROR: Value cannot be null or empty. (Header x-id)" };
            }

            // With layering off, a layer that was sent is dropped and the link is still made on
            // the default layer, with a warning in Param3 instead of a rejection.
            if (!Settings.Default.Layering && !string.IsNullOrWhiteSpace(layer))
            {
                var result = MainService.AddLink(mac, id, null, ApiUser);
                result.Param3 = "WARN: Layering is turned off. Linked to default layer.";
                return result;
            }

            // The layer is passed only while layering is on; a blank layer is passed as it is.
            return MainService.AddLink(mac, id, Settings.Default.Layering ? layer : null, ApiUser);
        }

        /// <summary>
        /// Removes the links of the MAC address or id in header 'x-mac-or-id'.
        /// </summary>
        [ApiKey(Permission.DeleteLinks)]
        [HttpDelete("link")]
        [HttpPost("unlink")]
        public EslServerApiObject DeleteLink([FromHeader(Name = "x-mac-or-id")] string mac_or_id)
        {
            if (string.IsNullOrWhiteSpace(mac_or_id))
            {
                return new EslServerApiObject { Action = ESL_ACTION.UNLINK.ToString(), Result = "ERROR: Value cannot be null or empty. (Header x-mac-or-id)" };
            }

            return MainService.DeleteLink(mac_or_id);
        }

        /// <summary>
        /// Removes the link of the MAC address or id in header 'x-mac-or-id' on the layer in header 'x-layer'.
        /// </summary>
        [ApiKey(Permission.DeleteLinks)]
        [HttpDelete("linklayer")]
        [HttpPost("unlinklayer")]
        public EslServerApiObject DeleteLayeredLink([FromHeader(Name = "x-mac-or-id")] string mac_or_id, [FromHeader(Name = "x-layer")] string layer)
        {
            // Layered unlinking is refused while layering is off and does not fall back to a plain
            // unlink.
            if (!Settings.Default.Layering)
            {
                return new EslServerApiObject { Action = ESL_ACTION.UNLINK.ToString(), Result = "ERROR: Layering is disabled" };
            }

            // A missing or blank layer header is sent as an empty string instead of null.
            return MainService.DeleteLayeredLink(mac_or_id, string.IsNullOrWhiteSpace(layer) ? "" : layer);
        }

        /// <summary>
        /// Common path for the string and object uploads: the lines are written to a temp file and
        /// then handled the same way as an uploaded file.
        /// </summary>
        private EslServerApiObject UploadLinkFile(string[] csv, string fileName)
        {
            if (!FileHelper.TryStoreFileInTempFolder(csv, fileName, out var filePath))
            {
                return new EslServerApiObject { Result = "ERROR: could not store file" };
            }

            return _linksCsvUploadService.ProcessUploadedLinkFile(filePath);
        }

        public class LayeringConfigRequest
        {
            public bool? Enable { get; set; }
        }
    }
}
