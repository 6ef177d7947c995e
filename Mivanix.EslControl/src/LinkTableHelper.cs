using System.Data;
using System.Data.Common;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The link table (labels linked to products) on the logging connection: columns ID, VARIANT,
    /// MAC and, while layering is on, Layer ("" is the default layer). Every change reloads
    /// TableHelper.Links and IndexedLinksByMac and is announced through LinkChanged.
    /// </summary>
    public static partial class LinkTableHelper
    {
        public const string LayerColumn = "Layer";
        public static readonly object LinkTableLockObject = new();
        private static bool? _linkTableOK;

        /// <summary>A link row as "insert", "update" or "delete".</summary>
        public static event Action<DataRow, string> LinkChanged;

        /// <summary>The link table was read anew (layering changed, another table).</summary>
        public static event Action LinkTableReset;

        /// <summary>The links of each label by the number of its MAC; null while the table cannot be read.</summary>
        public static Dictionary<ulong, List<EslLink>> IndexedLinksByMac { get; private set; }

        /// <summary>
        /// True when the link table exists on the logging connection; checked once until
        /// ResetStagingAndTriggerCheck.
        /// </summary>
        public static bool LinkStagingAndTriggersOK
        {
            get
            {
                return _linkTableOK ??= LogTableHelper.LoggingConnectionOK &&
                    DatabaseHelper.TableExists(DatabaseSettings.Default.Settings.Tables.Link, DatabaseSettings.Default.LoggingConnection);
            }
        }

        public static void ResetStagingAndTriggerCheck()
        {
            _linkTableOK = null;
        }

        private static string Table => DatabaseHelper.Quote(DatabaseSettings.Default.Settings.Tables.Link);

        /// <summary>
        /// Creates the link table when missing, gives it the Layer column as the layering setting
        /// says and tells the label list which labels are linked (read once the system database is open).
        /// </summary>
        internal static void CreateTable()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Table + " (ID TEXT NOT NULL, VARIANT TEXT, MAC TEXT NOT NULL)");
            SetLayerColumn(Settings.Default.Layering);
            EslImageUpdater.SetLinkResolver(LinkState);
        }

        /// <summary>Null when the label is not linked, else whether a linked product is loaded.</summary>
        private static bool? LinkState(MAC_Address mac)
        {
            Dictionary<ulong, List<EslLink>> index = IndexedLinksByMac;
            if (index == null || !index.TryGetValue(mac.Int64, out List<EslLink> links))
            {
                return null;
            }
            Dictionary<string, Dictionary<object[], DataRow>> ids = ProductTableHelper.IndexedIDs;
            return ids != null && links.Any(l => ids.ContainsKey(l.UniqueId));
        }

        /// <summary>
        /// Reads the link table and its MAC index anew (announced as a table reset when announce);
        /// null when the table cannot be read.
        /// </summary>
        public static bool? ReloadLinks(bool announce)
        {
            return ReloadLinks(announce, false);
        }

        /// <summary>
        /// ReloadLinks; with withoutLayers (a source without layering, such as manual / CMS mode) the layer
        /// column and the links on other layers are removed first.
        /// </summary>
        public static bool? ReloadLinks(bool announce, bool withoutLayers)
        {
            if (withoutLayers)
            {
                try
                {
                    SetLayerColumn(false);
                }
                catch (DbException ex)
                {
                    EslController.LogException("Could not remove the link table's layer column: " + ex.Message);
                }
            }
            lock (LinkTableLockObject)
            {
                ResetStagingAndTriggerCheck();
                DataTable links = TableHelper.ReloadLinks();
                Dictionary<ulong, List<EslLink>> index = null;
                if (links != null)
                {
                    index = new Dictionary<ulong, List<EslLink>>();
                    foreach (EslLink link in links.Rows.Cast<DataRow>().Select(ToLink).Where(l => l.MAC.IsValid))
                    {
                        if (!index.TryGetValue(link.MAC.Int64, out List<EslLink> list))
                        {
                            index[link.MAC.Int64] = list = new List<EslLink>();
                        }
                        list.Add(link);
                    }
                }
                IndexedLinksByMac = index;
                if (announce)
                {
                    LinkTableReset?.Invoke();
                }
                return links == null ? null : true;
            }
        }

        private static EslLink ToLink(DataRow row)
        {
            var mac = new MAC_Address(Convert.ToString(row["MAC"]));
            string layer = row.Table.Columns.Contains(LayerColumn) ? Convert.ToString(row[LayerColumn]) : null;
            return new EslLink(Convert.ToString(row["ID"]), EslNetworkController.EslVariantByAddress(mac), mac, layer);
        }

        /// <summary>
        /// The row linking the label to the layer (any layer while layering is off); null when none.
        /// </summary>
        public static DataRow FindLinkRow(string mac, string layer)
        {
            var address = new MAC_Address(mac);
            lock (LinkTableLockObject)
            {
                DataTable links = TableHelper.Links;
                bool layered = links?.Columns.Contains(LayerColumn) == true;
                return links?.Rows.Cast<DataRow>().FirstOrDefault(r => new MAC_Address(Convert.ToString(r["MAC"])).Int64 == address.Int64 &&
                    (!layered || Convert.ToString(r[LayerColumn]) == (layer ?? "")));
            }
        }

        /// <summary>
        /// Writes the links, each replacing the label's link on its layer, or with unlink removes
        /// them; the number written or removed.
        /// </summary>
        internal static int WriteLinks(List<EslLink> links, bool unlink)
        {
            var changes = new List<(EslLink Link, string Type)>();
            DataTable shape;
            lock (LinkTableLockObject)
            {
                shape = TableHelper.Links?.Clone();
                if (shape == null)
                {
                    return 0;
                }
                bool layered = shape.Columns.Contains(LayerColumn);
                foreach (EslLink link in links.Where(l => l?.MAC != null && l.MAC.IsValid))
                {
                    string mac = link.MAC.ToString(), layer = link.Layer ?? "";
                    int removed = layered
                        ? DatabaseHelper.ExecuteNonQuery("DELETE FROM " + Table + " WHERE MAC = @p0 AND COALESCE(" + DatabaseHelper.Quote(LayerColumn) + ", '') = @p1", mac, layer)
                        : DatabaseHelper.ExecuteNonQuery("DELETE FROM " + Table + " WHERE MAC = @p0", mac);
                    if (!unlink)
                    {
                        string variant = (link.Variant ?? EslNetworkController.EslVariantByAddress(link.MAC)).ToString();
                        if (layered)
                        {
                            DatabaseHelper.ExecuteNonQuery("INSERT INTO " + Table + " (ID, VARIANT, MAC, " + DatabaseHelper.Quote(LayerColumn) + ") VALUES (@p0, @p1, @p2, @p3)", link.UniqueId, variant, mac, layer);
                        }
                        else
                        {
                            DatabaseHelper.ExecuteNonQuery("INSERT INTO " + Table + " (ID, VARIANT, MAC) VALUES (@p0, @p1, @p2)", link.UniqueId, variant, mac);
                        }
                        changes.Add((link, removed > 0 ? "update" : "insert"));
                    }
                    else if (removed > 0)
                    {
                        changes.Add((link, "delete"));
                    }
                }
                ReloadLinks(false);
            }
            foreach (var (link, type) in changes)
            {
                DataRow row = shape.NewRow();
                row["ID"] = link.UniqueId;
                row["VARIANT"] = link.Variant?.ToString();
                row["MAC"] = link.MAC.ToString();
                if (shape.Columns.Contains(LayerColumn))
                {
                    row[LayerColumn] = link.Layer ?? "";
                }
                LinkChanged?.Invoke(row, type);
            }
            if (unlink && Settings.Default.DefaultImageOnUnlink)
            {
                ShowUnlinkedImages(changes.Select(c => c.Link));
            }
            return changes.Count;
        }

        /// <summary>
        /// The links of labels not heard from within the cutoff: a label's last poll, or for a label
        /// no base station knows, the start of this process; null when there are none.
        /// </summary>
        public static List<EslLink> FindInactiveLinks(TimeSpan cutoff)
        {
            DateTime since = DateTime.UtcNow - cutoff;
            DateTime started = System.Diagnostics.Process.GetCurrentProcess().StartTime.ToUniversalTime();
            IDictionary<ulong, EslLabel> labels = EslNetworkController.EslList;
            List<EslLink> inactive;
            lock (LinkTableLockObject)
            {
                inactive = IndexedLinksByMac?.Where(kv => (labels.TryGetValue(kv.Key, out EslLabel label) ? label.LastPoll : started) < since)
                    .SelectMany(kv => kv.Value).ToList();
            }
            return inactive?.Count > 0 ? inactive : null;
        }

        public static bool EnableLayeringAndReloadLinks()
        {
            return SetLayering(true);
        }

        /// <summary>Turns layering off: the links on other layers than the default one are removed.</summary>
        public static bool DisableLayeringAndReloadLinks()
        {
            return SetLayering(false);
        }

        private static bool SetLayering(bool on)
        {
            lock (LinkTableLockObject)
            {
                try
                {
                    SetLayerColumn(on);
                }
                catch (DbException ex)
                {
                    EslController.LogException("Could not " + (on ? "add" : "remove") + " the link table's layer column: " + ex.Message);
                    return false;
                }
                Settings.Default.Layering = on;
                SettingsManager.Save();
                return ReloadLinks(true) == true;
            }
        }

        private static void SetLayerColumn(bool on)
        {
            bool has = DatabaseHelper.Query("SELECT * FROM " + Table + " LIMIT 0").Columns.Contains(LayerColumn);
            string layer = DatabaseHelper.Quote(LayerColumn);
            if (on && !has)
            {
                DatabaseHelper.ExecuteNonQuery("ALTER TABLE " + Table + " ADD COLUMN " + layer + " TEXT NOT NULL DEFAULT ''");
            }
            else if (!on && has)
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM " + Table + " WHERE COALESCE(" + layer + ", '') <> ''");
                DatabaseHelper.ExecuteNonQuery("ALTER TABLE " + Table + " DROP COLUMN " + layer);
            }
        }
    }
}
