using System.Text.Json.Serialization;
using Mivanix.EslControl.JsonConverters;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A link of a label (MAC) to a product id (or calendar event), on a layer when layering is on.
    /// </summary>
    public class EslLink
    {
        public EslLink()
        {
        }

        /// <summary>A bare link of a label of this variant, to no product.</summary>
        public EslLink(EslVariant variant)
        {
            Variant = variant;
        }

        public EslLink(string uniqueId, EslVariant variant, MAC_Address mac, string? layer)
        {
            UniqueId = uniqueId;
            Variant = variant;
            MAC = mac;
            Layer = layer;
        }

        public string UniqueId { get; set; }

        [JsonConverter(typeof(MacAddressJsonConverter))]
        public MAC_Address MAC { get; set; }

        public string? Layer { get; set; }

        [JsonIgnore]
        public EslVariant Variant { get; set; }

        /// <summary>
        /// Writes the links to the link table (replacing a label's link on the same layer), or with
        /// unlink removes them; the number of links written or removed.
        /// </summary>
        public static int LinkEsls(List<EslLink> links, bool unlink = false)
        {
            return LinkTableHelper.WriteLinks(links, unlink);
        }

        /// <summary>Removes the links from the link table; the number removed.</summary>
        public static int UnlinkEsls(List<EslLink> links)
        {
            return LinkTableHelper.WriteLinks(links, true);
        }

        /// <summary>
        /// The links as the lines of a links CSV: a header "MAC;ID;Layer", then one line per link,
        /// fields split by the database settings' field separator.
        /// </summary>
        public static string[] ToCsvStrings(EslLink[] links)
        {
            string separator = DatabaseSettings.Default.Settings.FieldSeparatorChar.ToString();
            string Field(string value) => value != null && (value.Contains(separator) || value.Contains('"')) ? "\"" + value.Replace("\"", "\"\"") + "\"" : value ?? "";
            return new[] { string.Join(separator, "MAC", "ID", "Layer") }
                .Concat((links ?? Array.Empty<EslLink>()).Where(l => l != null).Select(l => string.Join(separator, Field(l.MAC?.ToString()), Field(l.UniqueId), Field(l.Layer)))).ToArray();
        }
    }
}
