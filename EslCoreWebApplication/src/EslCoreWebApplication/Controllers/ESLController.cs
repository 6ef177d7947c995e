using System.Data;
using Microsoft.AspNetCore.Mvc;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// The label page (/ESL, its live list comes over /ESLHub), the image preview before linking,
    /// the product chooser of a quick link whose id matches several products and the product modals.
    /// </summary>
    public class ESLController : Controller
    {
        [Permissions(Permission.ManageESL)]
        [HttpGet]
        public IActionResult Index(string filter = null, string search = null, string sort = null, string smallerThan = null, string biggerThan = null)
        {
            return View(new EslViewModel(filter, search, sort, smallerThan, biggerThan));
        }

        /// <summary>The columns of the label list: name, and whether the short list shows it.</summary>
        [Permissions(Permission.ManageESL)]
        [HttpGet]
        public IActionResult GetColumnNames()
        {
            return Json(ESLHubMethods.SimpleColumns.Select(c => new { name = c, simple = true })
                .Concat(ESLHubMethods.MoreColumns.Select(c => new { name = c, simple = false })));
        }

        /// <summary>
        /// The image (a PNG data URL) the first label would show linked to the products, rendered with
        /// the templates as /Template/Apply does; nothing is linked or sent.
        /// </summary>
        [Permissions(Permission.LINK)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Preview(string[] uids, string[] MACs)
        {
            var mac = new MAC_Address(MACs?.FirstOrDefault(m => !string.IsNullOrWhiteSpace(m))?.Trim() ?? "");
            if (!mac.IsValid)
            {
                return BadRequest("No valid MAC address");
            }
            EslVariant variant = EslNetworkController.EslVariantByAddress(mac);
            var links = (uids ?? Array.Empty<string>()).Where(u => !string.IsNullOrWhiteSpace(u)).Select(u => new EslLink(u.Trim(), variant, mac, null)).ToList();
            byte[] image = links.Count == 0 ? null : Template.RenderLabel(links);
            if (image == null)
            {
                return BadRequest("No template for this label");
            }
            return Content("data:image/png;base64," + Convert.ToBase64String(image));
        }

        /// <summary>The products whose id matches the quick-link id, in the short or the full columns.</summary>
        private static DataTable MatchingProducts(string originalSearch, bool simple)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                DataTable products = TableHelper.Products;
                if (products == null)
                {
                    return null;
                }
                DataTable matches = products.Clone();
                ProductTableHelper.GetProductData(originalSearch ?? "", false).ForEach(r => matches.ImportRow(r));
                return simple ? new DataView(matches).ToTable(false, ProductsController.GetSelectedColumnsSimpleView(matches).ToArray()) : matches;
            }
        }

        /// <summary>The chooser (_PaginationWrapper) of the products matching the quick-link id.</summary>
        [Permissions(Permission.LINK)]
        [HttpGet]
        public IActionResult GetProductTable(string originalSearch, string searchFilter = "")
        {
            var request = new PaginationRequestModel(null, 0, 0, true, -1, "", "ESL", "QuickLinkSimplePaginationRequest?originalSearch=" + Uri.EscapeDataString(originalSearch ?? ""),
                responseTableType: TableTypeEnum.ProductsTable);
            return ProductTable(originalSearch, request, "Pagination/_PaginationWrapper", true);
        }

        /// <summary>The chooser drawn anew with the paging state the page posts (after switching short/full columns).</summary>
        [Permissions(Permission.LINK)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult GetProductTable(string originalSearch, [FromBody] PaginationRequestModel request)
        {
            return ProductTable(originalSearch, request, "Pagination/_PaginationWrapper", request?.PaginationAction?.StartsWith("QuickLinkSimple", StringComparison.OrdinalIgnoreCase) != false);
        }

        [Permissions(Permission.LINK)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult QuickLinkSimplePaginationRequest(string originalSearch, [FromBody] PaginationRequestModel request)
        {
            return ProductTable(originalSearch, request, "Pagination/_PaginationTableContents", true);
        }

        [Permissions(Permission.LINK)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult QuickLinkPaginationRequest(string originalSearch, [FromBody] PaginationRequestModel request)
        {
            return ProductTable(originalSearch, request, "Pagination/_PaginationTableContents", false);
        }

        private IActionResult ProductTable(string originalSearch, PaginationRequestModel request, string view, bool simple)
        {
            var model = new PaginationModel(MatchingProducts(originalSearch, simple), request);
            Response.Headers["TableId"] = model.TableId;
            return PartialView(view, model);
        }

        /// <summary>The product chooser modal (_ESLProductSelectPartial) opened with a search text.</summary>
        [Permissions(Permission.ViewProducts)]
        [HttpGet]
        public IActionResult ProductSelect(string search = "")
        {
            return PartialView("_ESLProductSelectPartial", search ?? "");
        }

        /// <summary>A product's key, id, description, prices and linked labels (_ESLProductInfoPartial).</summary>
        [Permissions(Permission.ViewProducts)]
        [HttpGet]
        public IActionResult ProductInfo(string uid)
        {
            DataRow row = ProductTableHelper.GetProductData(uid ?? "", false, 1, true).FirstOrDefault();
            if (row == null)
            {
                return NotFound("Product " + uid + " not found");
            }
            DataColumns columns = DatabaseSettings.Default.Settings.Data.Columns;
            string Cell(params string[] names) => names.Where(row.Table.Columns.Contains).Select(n => Convert.ToString(row[n])).FirstOrDefault();
            string id = Cell(columns.Id);
            List<string> macs;
            lock (LinkTableHelper.LinkTableLockObject)
            {
                macs = LinkTableHelper.IndexedLinksByMac?.Values.SelectMany(l => l).Where(l => string.Equals(l.UniqueId, id, StringComparison.OrdinalIgnoreCase))
                    .Select(l => l.MAC.ToString()).Distinct().ToList() ?? new List<string>();
            }
            var model = new ProductInfoModalDataModel
            {
                PrimaryKey = DatabaseSettings.Default.Settings.Data.PrimaryKey.Where(row.Table.Columns.Contains).ToDictionary(k => k, k => row[k]),
                Uid = id,
                Desc = Cell(columns.Description),
                ESLMacs = macs.ToArray(),
            };
            return PartialView("_ESLProductInfoPartial", model);
        }
    }
}
