/*
 * Serves the MVC views and endpoints that create, list and remove links between ESL MAC addresses
 * and product ids or calendar events. The pagination actions build their models from
 * TableHelper.Links while holding LinkTableLockObject. CSV uploads go through
 * LinksCsvUploadService, and layering changes are passed to a LinksV2Controller built around the
 * shared ChangeEpochStore. Link and Relink resolve each address to a variant before calling
 * EslLink.LinkEsls, and unlinking goes through EslAction.Action or EslLink.UnlinkEsls. Most
 * actions answer by setting a Success, Warning or Error entry in ViewData and rendering
 * _LinkResultPartial. Several actions call each other as plain methods so that they share that
 * partial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using static Mivanix.EslControl.LinkTableHelper;
using System.Net.NetworkInformation;
using Mivanix.EslControl;
using System.Data;
using SkiaSharp;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Services;
using static Mivanix.EslControl.Template;

namespace EslCoreWebApplication.Controllers
{
  public partial class LinkController : Controller
  {
    /////////////////////////
    // GET actions
    private readonly LinksCsvUploadService _linksCsvUploadService;
    /// <summary>
    /// Only used to build the LinksV2Controller that the layering actions delegate to.
    /// </summary>
    private readonly ChangeEpochStore _changeEpochStore;

    public LinkController(LinksCsvUploadService linksCsvUploadService, ChangeEpochStore changeEpochStore)
    {
      _linksCsvUploadService = linksCsvUploadService;
      _changeEpochStore = changeEpochStore;
    }
    [Permissions(Permission.FIND)]
    [HttpGet]
    public IActionResult Index()
    {
      return View();
    }
    [Permissions(Permission.UNLINK)]
    [HttpGet]
    public IActionResult UnLink()
    {
      return View("UnLink");
    }

    [Permissions(Permission.UPLOAD_LINKS)]
    [HttpGet]
    public IActionResult UploadLinkFile()
    {
      return View("UploadLinkFile");
    }

    /// <summary>
    /// GetPagination requests the link table.
    /// </summary>
    /// <returns></returns>
    [Permissions(Permission.FIND)]
    [HttpGet]
    public IActionResult GetPagination(string paginationAction = "PaginationRequest", string paginationController = "Link")
    {
      // The lock keeps the link table from being changed while the model reads it. The TableId
      // header lets the client match later PaginationRequest posts to this table.
      lock (LinkTableLockObject)
      {
        var table = TableHelper.Links;
        var model = new PaginationModel(table, new PaginationRequestModel() { PaginationController = paginationController, PaginationAction = paginationAction, TableType = TableTypeEnum.LinksTable });

        Response.Headers["TableId"] = model.TableId;

        return PartialView("Pagination/_PaginationWrapper", model);
      };
    }

    #region POST actions
    //////////////////////////
    // POST actions

    /// <summary>
    /// PaginationRequest will handle pagination requests from the end user.
    /// </summary>
    /// <param name="request">Information regarding sorting, page index, rows per page</param>
    /// <returns>New pagination object.</returns>
    [Permissions(Permission.FIND)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult PaginationRequest([FromBody] PaginationRequestModel request)
    {
      // Takes the same lock as GetPagination, so a page is never built from a link table that is
      // being changed at the same moment.
      lock (LinkTableHelper.LinkTableLockObject)
      {
        PaginationModel model;

        if (request != null)
          model = new PaginationModel(TableHelper.Links, request);
        else // Server tries to requests the status of the pagination
          model = new PaginationModel(TableHelper.Links);

        Response.Headers["TableId"] = model.TableId;

        return PartialView("Pagination/_PaginationTableContents", model);
      }
    }

    /// <summary>
    /// A null file and an ArgumentException from the service both become a 400 with a message.
    /// Other exceptions are not caught here and propagate to the pipeline.
    /// </summary>
    [Permissions(Permission.UPLOAD_LINKS)]
    [HttpPost("Link/CsvUploadChangeFile")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SubmitCsvLinkChangeFileAsync(IFormFile file)
    {
      if (file == null)
      {
        return BadRequest("No file received");
      }

      EslServerApiObject response;
      try
      {
        response = await _linksCsvUploadService.UploadChangeLinkFileAsync(file);
      }
      catch (ArgumentException e)
      {
        return BadRequest(e.Message);
      }

      // Any result text that contains "OK" anywhere counts as success. Any other text is sent back
      // to the client as the error body.
      if (response.Result.Contains("OK"))
      {
        return Ok();
      }
      else
      {
        return BadRequest(response.Result);
      }
    }

    /// <summary>
    /// Follows the same null-file, exception and result rules as SubmitCsvLinkChangeFileAsync, but
    /// calls the replacement upload instead of the change upload.
    /// </summary>
    [Permissions(Permission.UPLOAD_LINKS)]
    [HttpPost("Link/CsvUploadReplacement")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SubmitCsvLinkReplacementAsync(IFormFile file)
    {
      if (file == null)
      {
        return BadRequest("No file received");
      }

      EslServerApiObject response;
      try
      {
        response = await _linksCsvUploadService.UploadReplacementLinkFileAsync(file);
      }
      catch (ArgumentException e)
      {
        return BadRequest(e.Message);
      }

      if (response.Result.Contains("OK"))
      {
        return Ok();
      }
      else
      {
        return BadRequest(response.Result);
      }
    }


    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult QuickLink()
    {
      return View("QuickLink");
    }

    [Permissions(Permission.LINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult GetMultipleProductsTable(string id, string MAC = "")
    {
      ViewData["MultiProductSearchName"] = id;

      // With the default empty MAC, Split yields one empty part, so the empty uppercased text is
      // shown. For example, "A,B,C" yields three parts and displays "3" followed by the localized
      // ESLs text.
      var parts = MAC.Split(',');
      if (parts.Length > 1)
      {
        ViewData["EslMac"] = $"{parts.Length} {Mivanix.EslControl.Languages.Strings.ESLs}";
      }
      else
      {
        ViewData["EslMac"] = MAC.ToUpperInvariant();
      }

      return PartialView("_LinkResultPartial");
    }

    [Permissions(Permission.LINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult GetMultipleLayersLinkTable(string id, string MAC = "")
    {
      // An unparseable address is rejected with a 400. Otherwise the partial lists the names of
      // the layers available for that address's variant.
      var mac = new MAC_Address(MAC);
      if (!mac.IsValid) return BadRequest("MAC unknown");

      ViewData["ProductId"] = id;
      ViewData["EslMac"] = MAC.ToUpperInvariant();
      ViewData["MultiLayerResult"] = Template.GetLayersAvailableForVariant(mac).Keys.ToArray();

      return PartialView("_LinkResultPartial");
    }


    /// <summary>
    /// Also reached directly from UnlinkESL when one address has several layered links. It lists
    /// the layers currently linked to the address so that one of them can be picked.
    /// </summary>
    [Permissions(Permission.UNLINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult GetMultipleLayersUnlinkTable(MAC_Address mac)
    {
      ViewData["EslMac"] = mac.ToString();
      var links = IndexedLinksByMac[mac.Int64];
      ViewData["MultiLayerResult"] = links.Select(n => n.Layer).ToArray();

      return PartialView("_LinkResultPartial");
    }

    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult GetLinkProductCandidatesForID(string id)
    {
      // A valid calendar link reports a count of 1 without searching products. Otherwise the count
      // of matching product rows is returned as a string.
      if (CalendarHelper.IsValidICalendarLink(id))
      {
        return Json(new bd<int>(1));
      }

      var rows = ProductTableHelper.GetProductData(id, false);
      return Json(new bd<string>(rows.Count.ToString()));
    }

    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult IsValidMACAddress(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return ShowInvalidMACPartial();
      }

      var valid = false;

      // The value counts as valid as soon as any comma-separated part parses. For example, "bad,
      // <valid MAC>" passes on its second part. The MACValid header is set before either partial
      // is chosen, so the client can read it in both cases.
      var parts = value.Split(',');
      foreach (var part in parts)
      {
        var mac = new MAC_Address(part.Trim());
        if (mac.IsValid)
        {
          valid = true;
          break;
        }
      }

      Response.Headers["MACValid"] = valid ? "true" : "false";

      if (!valid)
      {
        return ShowInvalidMACPartial();
      }

      return PartialView("_LinkResultPartial");
    }

    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult GetNoProductsFoundPartial(string id)
    {
      ViewData["Error"] = $"{Mivanix.EslControl.Languages.Strings.WebAppMultiLinkNotFound} {id}.";
      return PartialView("_LinkResultPartial");
    }

    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult GetLayersNotFoundPartial(string MAC)
    {
      ViewData["Error"] = string.Format(Mivanix.EslControl.Languages.Strings.WebAppMultiLinkLayerNotFound, MAC.ToUpperInvariant()); 
      return PartialView("_LinkResultPartial");
    }

    /// <summary>
    /// Called directly from IsValidMACAddress, UnlinkESL and UnlinkLayerESL. In those cases its
    /// Error entry goes into the calling action's response.
    /// </summary>
    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult ShowInvalidMACPartial()
    {
      ViewData["Error"] = $"{Mivanix.EslControl.Languages.Strings.NoValidMACFound}.";
      return PartialView("_LinkResultPartial");
    }

    [Permissions(Permission.LINK)]
    [HttpGet]
    public IActionResult ShowInvalidCalendarPartial()
    {
      ViewData["Error"] = $"{Mivanix.EslControl.Languages.Strings.NoValidCalendarEventSupplied}.";
      return PartialView("_LinkResultPartial");
    }


    [Permissions(Permission.UNLINK)]
    [HttpPost("Link/Unlink")]
    [ValidateAntiForgeryToken]
    public IActionResult UnlinkESL(string MAC, bool unlinkAllLayers = false)
    {
      var mac = new MAC_Address(MAC);

      if (mac.IsValid)
      {

        var filterExpr = $"{TableHelper.Links.Columns[2]} = '{MAC}'";
        var foundRows = TableHelper.Links.Select(filterExpr);

        // When the address has no rows in the link table, only a warning is shown and nothing is
        // unlinked.
        if (foundRows == null || foundRows.Length == 0)
        {
          ViewData["Warning"] = string.Format(Mivanix.EslControl.Languages.Strings.MacNotInLinkedList, mac.ToString());
        }
        else
        {
          // With layering on and more than one row for the address, the user is asked to choose a
          // layer unless unlinkAllLayers is set. Otherwise every link of the address is removed,
          // because the layer list passed is empty.
          if (Mivanix.EslControl.Properties.Settings.Default.Layering && !unlinkAllLayers && foundRows != null && foundRows.Length > 1)
          {
            return GetMultipleLayersUnlinkTable(mac);
          }
          else
          {
            EslAction.Action(ESL_ACTION.UNLINK, new string[] { MAC }, []);
            ViewData["Success"] = $"{mac}: {Mivanix.EslControl.Languages.Strings.UnlinkedSuccessfully}";
          }
        }

        return PartialView("_LinkResultPartial");
      }

      return ShowInvalidMACPartial();
    }

    [Permissions(Permission.UNLINK)]
    [HttpPost("Link/UnlinkLayer")]
    [ValidateAntiForgeryToken]
    public IActionResult UnlinkLayerESL(string MAC, string layer)
    {
      // A null layer becomes "", which targets the unnamed layer. The success message then shows
      // the localized no-name text instead of a blank.
      if (string.IsNullOrEmpty(layer))
      {
        layer = "";
      }

      var mac = new MAC_Address(MAC);

      if (mac.IsValid)
      {
        EslAction.Action(ESL_ACTION.UNLINK, new string[] { MAC }, [layer]);
        ViewData["Success"] = $"Unlinked {MAC} ({(string.IsNullOrWhiteSpace(layer) ? Mivanix.EslControl.Languages.Strings.LayerNoName : layer)})";

        return PartialView("_LinkResultPartial");
      }

      return ShowInvalidMACPartial();
    }

    [Permissions(Permission.LINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult Link(string MAC, string id, bool forced, string? layer = null)
    {
      // Forcing also needs FORCE_LINK on top of LINK. A non-null check result is returned
      // unchanged as the response.
      if (forced)
      {
        var permissionsCheck = PermissionsAttribute.CheckPermissions(ControllerContext, Permission.FORCE_LINK);
        if (permissionsCheck != null)
        {
          return permissionsCheck;
        }
      }

      // A missing layer becomes "" when layering is on, and a named layer becomes null when
      // layering is off. An empty string with layering off stays as it is.
      if (string.IsNullOrEmpty(layer) && Mivanix.EslControl.Properties.Settings.Default.Layering)
      {
        layer = "";
      }
      if (!string.IsNullOrEmpty(layer) && !Mivanix.EslControl.Properties.Settings.Default.Layering)
      {
        layer = null;
      }

      try
      {
        // The exception is caught by the outer handler, so the client sees its message in the
        // Error partial and the failure is logged.
        if (!LogTableHelper.LoggingConnectionOK)
        {
          throw new Exception("Linking failed: Database connection error");
        }

        id = id.Trim();

        var iCalendarLink = CalendarHelper.IsValidICalendarLink(id);
        // A normal product link replaces the typed id with the Id column of the first matching
        // product row. If no row matches, the not-found partial is returned. Forced and calendar
        // links keep the trimmed id as typed.
        if (!forced && !iCalendarLink)
        {
          var rows = ProductTableHelper.GetProductData(id, false);
          if (rows?.Count >= 1)
          {
            id = Convert.ToString(rows.First()[DatabaseSettings.Default.Settings.Data.Columns.Id]);
          }
          else
          {
            return GetNoProductsFoundPartial(id);
          }
        }

        string[] MACs = MAC.Split(',');
        var link = new List<EslLink>();

        int newLinksMonochrome = 0, newLinksColor = 0;
        // Keyed by the trimmed text, so a repeated address in the list is linked only once.
        var addedMacs = new Dictionary<string, bool>();
        foreach (var rowMac in MACs)
        {
          try
          {
            var trimmedMac = rowMac.Trim();
            var mac = new MAC_Address(trimmedMac);
            // Invalid, repeated or unknown-variant addresses are skipped without any message. They
            // only surface through the NoKnownMACFound error when nothing at all was added.
            if (!mac.IsValid || addedMacs.ContainsKey(trimmedMac))
            {
              continue;
            }

            // The network controller is asked first. If it reports UNKNOWN, the variant recorded
            // in EslImageUpdater.EslList is used instead when the address is listed there.
            var variant = EslNetworkController.EslVariantByAddress(mac);
            if (variant == EslVariant.UNKNOWN && EslImageUpdater.EslList.ContainsKey(mac))
            {
              variant = EslImageUpdater.EslList.GetItem(mac).Variant;
            }

            if (variant == EslVariant.UNKNOWN)
            {
              continue;
            }

            addedMacs.Add(trimmedMac, true);

            // Only address and layer pairs without an existing link row count toward the licence.
            // A label whose width is at most 296 counts as monochrome and any wider one as colour,
            // so width 296 goes to monochrome and 400 goes to colour.
            if (LinkTableHelper.FindLinkRow(trimmedMac, layer) == null)
            {
              if (variant.Width <= 296)
                newLinksMonochrome++;
              else
                newLinksColor++;
            }

            var newLink = new EslLink(id, variant, mac, layer);

            link.Add(newLink);
            // MAC is overwritten with the last address that was added. The error text,
            // WarningStatus and the result messages below all use this value, not the original
            // comma-separated input.
            MAC = mac.ToString();
          }
          catch (Exception internalEx)
          {
            throw new Exception("Error creating link for " + MAC + ". " + internalEx.Message);
          }
        }

        if (link.Count == 0)
        {
          ViewData["Error"] = $"{string.Format(Mivanix.EslControl.Languages.Strings.NoKnownMACFound, MAC)}.";
          return PartialView("_LinkResultPartial");
        }

        // Only check licence if new links are being made
        if (LicenseController.LicenseESLLimitReached(TableHelper.Links, newLinksMonochrome, newLinksColor))
        {
          ViewData["Error"] = $"{Mivanix.EslControl.Languages.Strings.CantLinkLicense}.";
          return PartialView("_LinkResultPartial");
        }

        EslLink.LinkEsls(link);

        var description = string.Empty;

        // A calendar link that yields no short description throws after LinkEsls has already run.
        // The user then sees only that exception's message.
        if (iCalendarLink)
        {
          description = CalendarHelper.UidToShortString(id);
          if (string.IsNullOrEmpty(description))
          {
            throw new Exception("Invalid calendar link: " + id);
          }
        }
        else
        {
          // Try to get the first matching entry in the index
          if (ProductTableHelper.IndexedIDs != null && ProductTableHelper.IndexedIDs.TryGetValue(id, out var indexEntries))
          {
            // The matches are grouped by product Id and the first entry of the first group is
            // taken, so duplicate index rows for one product collapse into a single description.
            var firstEntry = indexEntries.Select(p => p.Value).GroupBy(p => p[DatabaseSettings.Default.Settings.Data.Columns.Id]).Select(p => p.FirstOrDefault()).FirstOrDefault(); // Ugly but needed to remove duplicates in the results
            try
            {
              description = $"{firstEntry[DatabaseSettings.Default.Settings.Data.Columns.Description]} ({firstEntry[DatabaseSettings.Default.Settings.Data.Columns.Id]})";
            }
            catch
            {
              // If reading the description column throws, only the Id in parentheses is shown.
              description = $"({firstEntry[DatabaseSettings.Default.Settings.Data.Columns.Id]})";
            }
            // A forced link whose id is found in the product index is reported as a normal link
            // rather than an unknown product.
            forced = false; // Not an unknown product
          }
        }

        if (forced)
        { //unknown product
          if (link.Count == 1)
          {
            ViewData["Warning"] = $"{Mivanix.EslControl.Languages.Strings.LinkForced}. {LinkUnknownProductStringBuilder(id, MAC, layer)}";
          }
          else
          {
            ViewData["Warning"] = $"{Mivanix.EslControl.Languages.Strings.LinkForced}. {string.Format(Mivanix.EslControl.Languages.Strings.ESLsSuccessfullyLinked, link.Count, id)}.";
          }
        }
        else
        {
          if (link.Count == 1)
          {
            var successKey = Mivanix.EslControl.Languages.Strings.LinkingSuccessful;
            var successClass = "Success";
            // A status message for the linked label turns the result into an Error or Warning
            // entry instead of Success. The message is appended in parentheses.
            var warningMessage = EslImageInfo.WarningStatus(MAC, out var isError);
            if (warningMessage != null)
            {
              successClass = isError ? "Error" : "Warning";
            }
            ViewData[successClass] = $"{successKey} {(!string.IsNullOrEmpty(description) ? LinkSuccessfulStringbuilder(description, MAC, layer) : LinkUnknownProductStringBuilder(id, MAC, layer))} {(warningMessage != null ? "(" + warningMessage + ")" : "")}.";
          }
          else
          {
            ViewData["Success"] = $"{Mivanix.EslControl.Languages.Strings.LinkingSuccessful} {string.Format(Mivanix.EslControl.Languages.Strings.ESLsSuccessfullyLinked, link.Count, id)}.";
          }
        }
        return PartialView("_LinkResultPartial");

      }
      catch (Exception e)
      {
        // Logs the full exception, including MAC, id, layer and forced, while the user sees only
        // the exception message.
        EslController.LogException($"HTTP link request failed; MAC={MAC}; ID={id}; layer={layer}; forced={forced}: {e}");

        ViewData["Error"] = e.Message;
        return PartialView("_LinkResultPartial");
      }
    }

    [Permissions(Permission.LINK, Permission.UNLINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult Relink(string oldMAC, string newMAC)
    {
      var fromMac = new MAC_Address(oldMAC);
      var toMac = new MAC_Address(newMAC);

      if (!fromMac.IsValid) return BadRequest(oldMAC + " is not a valid MAC address");
      if (!toMac.IsValid) return BadRequest(newMAC + " is not a valid MAC address");

      // The target variant is resolved the same way as in Link. Unlike Link, no licence check is
      // made here.
      var toVariant = EslNetworkController.EslVariantByAddress(toMac);
      if (toVariant == EslVariant.UNKNOWN && EslImageUpdater.EslList.ContainsKey(toMac))
      {
        toVariant = EslImageUpdater.EslList.GetItem(toMac).Variant;
      }
      if (toVariant == EslVariant.UNKNOWN) return BadRequest(newMAC + " is not a known ESL");

      var oldLinks = IndexedLinksByMac[fromMac.Int64];
      var newLinks = new List<EslLink>(oldLinks.Count);
      foreach (var oldLink in oldLinks)
      {
        // Each new link keeps the old link's id and layer and changes only the address and
        // variant.
        newLinks.Add(new EslLink(oldLink.UniqueId, toVariant, toMac, oldLink.Layer));
      }

      // The new links are written before the old ones are removed, so a failed link leaves the
      // old address linked.
      var linked = EslLink.LinkEsls(newLinks);
      if (linked == 0) return BadRequest("Error occurred while linking to new MAC address");

      var unlinked = EslLink.LinkEsls(oldLinks, true);
      if (unlinked == 0) return BadRequest("Error occurred while unlinking from old MAC address");

      // The plural "s" is added only for more than one link. For example, 1 link gives "Changed 1
      // link" and 3 links give "Changed 3 links".
      ViewData["Success"] = $"Changed {newLinks.Count} link{(newLinks.Count > 1 ? "s" : "")} from {oldMAC} to {newMAC}";

      return PartialView("_LinkResultPartial");
    }


    private static string LinkSuccessfulStringbuilder(string productInfo, string MAC, string layer)
    {
      // A null or empty layer leaves the suffix out. For example, ("Milk (42)", "AA..", "front")
      // gives "Milk (42) --> AA.. (layer front)".
      return $"{productInfo} --> {MAC}{(string.IsNullOrEmpty(layer) ? "" : " (layer " + layer + ")")}";
    }

    private static string LinkUnknownProductStringBuilder(string id, string MAC, string layer)
    {
      return $"({Mivanix.EslControl.Languages.Strings.UnknownProduct} {id}) --> {MAC}{(string.IsNullOrEmpty(layer) ? "" : " (layer " + layer + ")")}";
    }

    [Permissions(Permission.SAVELOAD_SETTINGS)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult EnableLayering()
    {
      // The first two constructor arguments are passed as null, and the result of
      // ConfigureLayering is returned as this action's response.
      return new LinksV2Controller(null, null, _changeEpochStore).ConfigureLayering(new LinksV2Controller.LayeringConfigRequest() { Enable = true });
    }

    [Permissions(Permission.SAVELOAD_SETTINGS)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult DisableLayering()
    {
      return new LinksV2Controller(null, null, _changeEpochStore).ConfigureLayering(new LinksV2Controller.LayeringConfigRequest() { Enable = false });
    }

    [Permissions(Permission.MODIFY_LINK_OPTIONS)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult DefaultImageOnUnlinkSetting(bool settingVal)
    {
      try
      {
        // The new value is saved to the settings file at once. A failure is logged with its
        // message and reported with a generic 400.
        Mivanix.EslControl.Properties.Settings.Default.DefaultImageOnUnlink = settingVal;
        Mivanix.EslControl.Properties.SettingsManager.Save();
        return Json(Ok());
      }
      catch (Exception e)
      {
        EslController.LogException($"Could not save Settings file: setDefaultImageOnUnlink. Internal: {e.Message}");
        return BadRequest($"An unknown exception occurred changing the DefaultImageOnUnlink setting.");
      }
    }

    [Permissions(Permission.UNLINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult SearchInactiveEsls(TimeSpan cutoff)
    {
      // A null result from FindInactiveLinks yields 204 No Content. Otherwise the number of
      // inactive links found is returned and nothing is changed.
      var links = LinkTableHelper.FindInactiveLinks(cutoff);
      return links != null ? Ok(links.Count) : NoContent();
    }

    [Permissions(Permission.UNLINK)]
    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult UnlinkInactiveEsls(TimeSpan cutoff)
    {
      var links = LinkTableHelper.FindInactiveLinks(cutoff);
      if (links == null)
      {
        return BadRequest("No inactive ESLs found");
      }

      var unlinked = EslLink.UnlinkEsls(links);
      // A mismatch between found and unlinked counts is only logged. The response always carries
      // the count that UnlinkEsls reported.
      if (unlinked != links.Count)
      {
        EslController.LogMessage($"Expected to clean {links.Count} links, but link method reported {unlinked} changes");
      }

      return Ok(unlinked);
    }
    #endregion
  }
}
