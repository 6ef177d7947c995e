using System.Security.Cryptography;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    public static partial class LinkTableHelper
    {
        /// <summary>
        /// Renders every linked label's image from its links (Template.RenderLabel) and, when it
        /// changed or with force, stores it in the IMAGES table and hands it to the label if the
        /// label is known on a base station (a BLE label through its gateways).
        /// </summary>
        public static void UpdateLinks(bool force, string id = null)
        {
            List<List<EslLink>> labels;
            lock (LinkTableLockObject)
            {
                labels = IndexedLinksByMac?.Values.Where(l => id == null || l.Any(k => string.Equals(k.UniqueId, id, StringComparison.OrdinalIgnoreCase)))
                    .Select(l => l.ToList()).ToList() ?? new();
            }
            foreach (List<EslLink> links in labels)
            {
                UpdateImage(links, force);
            }
        }

        /// <summary>
        /// With Settings.DefaultImageOnUnlink on, gives each label left without links the image of
        /// the unlinked id (as if linked to Settings.UnlinkedId), as UpdateLinks does.
        /// </summary>
        private static void ShowUnlinkedImages(IEnumerable<EslLink> unlinked)
        {
            foreach (EslLink link in unlinked.DistinctBy(l => l.MAC.Int64).Where(l => IndexedLinksByMac?.ContainsKey(l.MAC.Int64) != true))
            {
                UpdateImage(new List<EslLink> { new(Settings.Default.UnlinkedId, link.Variant ?? EslNetworkController.EslVariantByAddress(link.MAC), link.MAC, null) }, true);
            }
        }

        private static void UpdateImage(List<EslLink> links, bool force)
        {
            MAC_Address mac = links[0].MAC;
            try
            {
                byte[] png = Template.RenderLabel(links);
                if (png == null)
                {
                    return;
                }
                string md5 = Convert.ToHexString(MD5.HashData(png));
                lock (ImageTableHelper.ImageTableLockObject)
                {
                    if (!force && ImageTableHelper.GetImageFromDatabase(mac, out var row) && Convert.ToString(row["MD5"]) == md5)
                    {
                        return;
                    }
                    DatabaseHelper.ExecuteNonQuery("DELETE FROM IMAGES WHERE MAC = @p0", mac.ToString());
                    DatabaseHelper.ExecuteNonQuery("INSERT INTO IMAGES (MAC, Image, MD5, IMAGE_ID, TIME) VALUES (@p0, @p1, @p2, 1, @p3)",
                        mac.ToString(), png, md5, DateTime.Now.ToString("s"));
                }
                if (EslNetworkController.EslList.TryGetValue(mac.Int64, out EslLabel label) && (label is RfEslLabel rf && rf.BaseStation != null || label is BLE_Label))
                {
                    if (label.AddImage(new EslImage { Id = 1, ImageArray = png, MD5 = md5 }) > 0)
                    {
                        label.StartImageUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                EslController.LogException("Image of " + mac + " could not be made: " + ex.Message);
            }
        }
    }
}
