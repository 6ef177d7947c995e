/*
 * Describes an ESL's current link for the link view: the tag MACs, the linked product and layer,
 * known layers and the image slots. LinkInfo resolves a product description from the product table
 * when it is built. UnlinkedTemplateMissing flags an ESL that is linked to the configured unlinked
 * ID and has no bitmap in any slot.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using System.Collections.Generic;
    using System.Linq;

    public class EslLinkModel
    {
        public List<string>? MACs { get; set; }
        public LinkInfo? CurrentLink { get; set; }
        public List<string> KnownLayers { get; set; } = [];
        public List<EslImage> ImageSlots { get; set; } = [];
        public bool UnlinkedTemplateMissing =>
            IsUnlinkedTemplateMissing(CurrentLink is not null && EslImageInfo.IsConfiguredUnlinkedId(CurrentLink.Id), ImageSlots);

        /// <summary>
        /// A null or empty slot list counts as having no bitmap, so the result is true whenever the
        /// ID is the configured unlinked one.
        /// </summary>
        internal static bool IsUnlinkedTemplateMissing(bool isConfiguredUnlinkedId, IEnumerable<EslImage>? imageSlots) =>
            isConfiguredUnlinkedId && !(imageSlots?.Any(image => image.HasBitmap) ?? false);

        public class LinkInfo
        {
            public string Layer { get; set; } = "";
            public string Description { get; set; } = "";
            public string? Id { get; set; }
            public LinkInfo(EslLink link)
            {
                Id = link.UniqueId;
                // Whitespace-only layers are stored as an empty string.
                Layer = string.IsNullOrWhiteSpace(link.Layer) ? "" : link.Layer;
                if (!string.IsNullOrEmpty(Id))
                {
                    if (EslImageInfo.IsConfiguredUnlinkedId(Id))
                    {
                        Description = ProductTableHelper.GetProductDescription(Id);
                    }
                    else if (ProductTableHelper.IndexedIDs != null)
                    {
                        List<System.Data.DataRow> matches = ProductTableHelper.GetProductData(Id, false, -1, true);
                        // Description is set only when exactly one row matches; zero or several
                        // matches, or a null index, leave it empty.
                        if (matches.Count == 1)
                        {
                            Description = matches[0][DatabaseSettings.Default.Settings.Data.Columns.Description].ToString();
                        }
                    }
                }
            }
        }
    }
}
