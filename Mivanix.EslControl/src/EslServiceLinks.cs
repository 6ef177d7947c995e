using System.Data;
using Mivanix.EslControl.Languages;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The link members of the API service: they read and change the link table under
    /// LinkTableHelper.LinkTableLockObject. Linking a label not linked yet is subject to the
    /// licence's label limit, which the web application's licence sets once at start.
    /// </summary>
    public partial class EslService
    {
        #region Links
        private static Func<DataTable, int, int, bool> _eslLimitReached;

        /// <summary>
        /// Sets, once, the licence check (link table, new monochrome links, new colour links) that
        /// says whether the label limit is reached; until it is set every new link is refused.
        /// </summary>
        public static void SetEslLimitCheck(Func<DataTable, int, int, bool> limitReached)
        {
            Interlocked.CompareExchange(ref _eslLimitReached, limitReached, null);
        }

        /// <summary>The links of a MAC address, else of a product id; all links when macOrId is null.</summary>
        public List<EslLink> GetLink(string? macOrId)
        {
            lock (LinkTableHelper.LinkTableLockObject)
            {
                Dictionary<ulong, List<EslLink>> index = LinkTableHelper.IndexedLinksByMac;
                if (index == null)
                {
                    return new List<EslLink>();
                }
                return macOrId == null ? index.Values.SelectMany(l => l).ToList() : FindLinks(index, macOrId);
            }
        }

        private static List<EslLink> FindLinks(Dictionary<ulong, List<EslLink>> index, string macOrId)
        {
            string text = macOrId.Trim();
            var mac = new MAC_Address(text);
            if (mac.IsValid && index.TryGetValue(mac.Int64, out List<EslLink> links))
            {
                return links.ToList();
            }
            return index.Values.SelectMany(l => l).Where(l => l.UniqueId == text).ToList();
        }

        /// <summary>
        /// Links the label to the id (on the layer while layering is on), replacing its link on that
        /// layer; a label without such a link is refused while the licence's label limit is reached.
        /// </summary>
        public EslServerApiObject AddLink(string mac, string id, string layer, string apiUser)
        {
            var result = new EslServerApiObject(ESL_ACTION.LINK, mac, "OK", id, layer);
            var address = new MAC_Address(mac);
            if (!address.IsValid)
            {
                result.Result = "ERROR: Invalid MAC address supplied";
                return result;
            }
            EslVariant variant = EslNetworkController.EslVariantByAddress(address);
            var link = new EslLink(id.Trim(), variant, address, Settings.Default.Layering ? layer ?? "" : null);
            lock (LinkTableHelper.LinkTableLockObject)
            {
                DataTable links = TableHelper.Links;
                if (links == null)
                {
                    result.Result = "ERROR: The link table is not available";
                    return result;
                }
                bool isNew = LinkTableHelper.FindLinkRow(address.ToString(), link.Layer) == null;
                bool colour = variant.Width > 296;
                if (isNew && (_eslLimitReached == null || _eslLimitReached(links, colour ? 0 : 1, colour ? 1 : 0)))
                {
                    result.Result = "ERROR: " + Strings.CantLinkLicense;
                    return result;
                }
                if (EslLink.LinkEsls(new List<EslLink> { link }) == 0)
                {
                    result.Result = "ERROR: The link could not be written";
                    return result;
                }
            }
            EslController.LogUserAction(apiUser, "LINK " + address + " to " + link.UniqueId + (string.IsNullOrEmpty(link.Layer) ? "" : " layer " + link.Layer) + " (API v2)");
            return result;
        }

        /// <summary>Removes all links of a MAC address, else of a product id.</summary>
        public EslServerApiObject DeleteLink(string macOrId)
        {
            return Unlink(macOrId, null);
        }

        /// <summary>Removes the link of a MAC address (else of a product id) on one layer ("" the default one).</summary>
        public EslServerApiObject DeleteLayeredLink(string macOrId, string layer)
        {
            return Unlink(macOrId, layer ?? "");
        }

        private static EslServerApiObject Unlink(string macOrId, string layer)
        {
            var result = new EslServerApiObject(ESL_ACTION.UNLINK, macOrId, "OK", layer);
            if (string.IsNullOrWhiteSpace(macOrId))
            {
                result.Result = "ERROR: Value cannot be null or empty.";
                return result;
            }
            lock (LinkTableHelper.LinkTableLockObject)
            {
                Dictionary<ulong, List<EslLink>> index = LinkTableHelper.IndexedLinksByMac;
                List<EslLink> links = index == null ? new List<EslLink>() : FindLinks(index, macOrId).Where(l => layer == null || (l.Layer ?? "") == layer).ToList();
                if (links.Count == 0)
                {
                    result.Result = "ERROR: " + string.Format(Strings.MacNotInLinkedList, macOrId.Trim());
                    return result;
                }
                result.Param2 = EslLink.LinkEsls(links, true).ToString();
            }
            return result;
        }

        #endregion
    }
}
