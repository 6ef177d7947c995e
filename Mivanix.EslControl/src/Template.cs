using System.Data;
using System.Text.Json;
using Mivanix.EslControl.Properties;
using SkiaSharp;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The template selector and previews. The selector is "selector.json" in the template folder: the
    /// template files in order, each enabled or not, with its page and the condition on the product
    /// that picks it (Condition text, null for the default template). Files not named there follow in
    /// name order, enabled.
    /// </summary>
    public static class Template
    {
        private class Entry
        {
            public string FileName { get; set; }
            public bool Enabled { get; set; } = true;
            public int Page { get; set; }
            public string Condition { get; set; }
        }

        private static readonly object Lock = new();

        /// <summary>The table name of a calendar-linked label's data row.</summary>
        public const string CalendarTable = "CALENDAR";

        /// <summary>
        /// The data row (columns Condition.GetColumns(true), table CalendarTable) of a calendar link id;
        /// null for an id that names no calendar. Set by the web app, which keeps the calendars.
        /// </summary>
        public static Func<string, DataRow> CalendarData { get; set; }

        private static string Folder => Settings.Default.NormalizedTemplateFolder;
        private static string SelectorFile => Path.Combine(Folder, "selector.json");

        private static List<Entry> Load()
        {
            List<Entry> entries = File.Exists(SelectorFile) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(SelectorFile)) ?? new() : new();
            var files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.xml").Select(Path.GetFileName).OrderBy(f => f).ToList() : new List<string>();
            entries.RemoveAll(e => !files.Contains(e.FileName));
            entries.AddRange(files.Where(f => entries.All(e => e.FileName != f)).Select(f => new Entry { FileName = f }));
            return entries;
        }

        private static void Store(List<Entry> entries)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(SelectorFile, JsonSerializer.Serialize(entries));
        }

        /// <summary>
        /// The templates in selector order with their enabled flag, one per panel (Variant) a file has
        /// layouts for; files that do not parse are left out.
        /// </summary>
        public static List<(EslTemplate template, bool enabled)> InitTemplateSelector()
        {
            var result = new List<(EslTemplate, bool)>();
            lock (Lock)
            {
                foreach (Entry entry in Load())
                {
                    try
                    {
                        foreach (EslTemplate first in EslImgLayout.ParseTemplateFile(Path.Combine(Folder, entry.FileName)).DistinctBy(t => t.Variant))
                        {
                            first.Page = entry.Page;
                            first.Condition = entry.Condition;
                            result.Add((first, entry.Enabled));
                        }
                    }
                    catch (Exception ex)
                    {
                        EslController.LogException("Template " + entry.FileName + " is not valid: " + ex.Message);
                    }
                }
            }
            return result;
        }

        /// <summary>A PNG of the layouts drawn over each other on a white label of the first one's size.</summary>
        public static byte[] Preview(List<EslTemplate> templates, object[] productData = null, EslLink link = null)
        {
            if (templates == null || templates.Count == 0)
            {
                throw new ArgumentException("No template.");
            }
            return Render(new() { (templates, productData, null) });
        }

        /// <summary>
        /// The layouts for a link: from the first enabled template of the label's variant and the page
        /// whose condition holds for the product (all terms, or any with OR; "%UNLINKED%" stands for
        /// the unlinked id), else from the first enabled default template (no condition). A calendar's
        /// row takes only templates whose rule is for calendars (tests calendar fields only), no default.
        /// </summary>
        public static List<EslTemplate> SelectTemplates(EslLink link, DataRow product, int page = 0)
        {
            char? letter = link?.Variant?.DisplayType?.Letter;
            List<EslTemplate> candidates = InitTemplateSelector().Where(t => t.enabled && t.template.Page == page
                && (letter == null || t.template.Variant.Contains(letter.Value))).Select(t => t.template).ToList();
            bool calendar = product?.Table.TableName == CalendarTable;
            EslTemplate chosen = candidates.FirstOrDefault(t => t.Condition != null && (!calendar || IsCalendarRule(t.Condition)) && Holds(t.Condition, product, link))
                ?? (calendar ? null : candidates.FirstOrDefault(t => t.Condition == null));
            return chosen == null ? new List<EslTemplate>() : EslImgLayout.ParseTemplateFile(Path.Combine(Folder, chosen.FileName), product?.ItemArray, link, page);
        }

        private static bool IsCalendarRule(string condition)
        {
            List<string> fields = Mivanix.EslControl.Condition.GetColumns(true);
            return Mivanix.EslControl.Condition.GetSelectionsList(condition).All(t => fields.Contains(t.field, StringComparer.OrdinalIgnoreCase));
        }

        private static bool Holds(string condition, DataRow product, EslLink link)
        {
            bool? result = null;
            foreach ((int logic, string field, int op, string value, int _) in Mivanix.EslControl.Condition.GetSelectionsList(condition))
            {
                string actual = product != null && product.Table.Columns.Contains(field) ? Convert.ToString(product[field])
                    : field.Equals("ID", StringComparison.OrdinalIgnoreCase) ? link?.UniqueId : null;
                string expected = value == "%UNLINKED%" ? Settings.Default.UnlinkedId : value;
                bool term = string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase) != (op == 1);
                result = result == null ? term : logic == 2 ? result.Value || term : result.Value && term;
            }
            return result == true;
        }

        /// <summary>
        /// The label image of its links: each link's layouts (only those of its layer while layering
        /// is on) drawn with its product; null when no link has a template.
        /// </summary>
        public static byte[] RenderLabel(List<EslLink> links)
        {
            var layers = new List<(List<EslTemplate> layouts, object[] data, DataColumnCollection columns)>();
            foreach (EslLink link in links)
            {
                DataRow product = string.IsNullOrEmpty(link.UniqueId) ? null
                    : CalendarData?.Invoke(link.UniqueId) ?? ProductTableHelper.GetProductData(link.UniqueId, false, 1, true).FirstOrDefault();
                List<EslTemplate> layouts = SelectTemplates(link, product).Where(t => !Settings.Default.Layering || t.Layer == (link.Layer ?? "")).ToList();
                if (layouts.Count > 0)
                {
                    layers.Add((layouts, product?.ItemArray, product?.Table.Columns));
                }
            }
            return layers.Count == 0 ? null : Render(layers);
        }

        private static byte[] Render(List<(List<EslTemplate> layouts, object[] data, DataColumnCollection columns)> layers)
        {
            EslTemplate first = layers[0].layouts[0];
            using var bitmap = new SKBitmap(first.Width, first.Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                foreach ((List<EslTemplate> layouts, object[] data, DataColumnCollection columns) in layers)
                {
                    layouts.ForEach(t => EslImgLayout.Draw(canvas, t, data, columns));
                }
            }
            using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }

        /// <summary>
        /// The layers the enabled templates draw for the label's variant (all variants without a
        /// label), by name, with their display name; always the default layer "".
        /// </summary>
        public static Dictionary<string, string> GetLayersAvailableForVariant(MAC_Address mac)
        {
            char? letter = mac == null ? null : EslNetworkController.EslVariantByAddress(mac).DisplayType?.Letter;
            var layers = new Dictionary<string, string> { [""] = Languages.Strings.LayerNoName };
            foreach ((EslTemplate template, bool enabled) in InitTemplateSelector().Where(t => t.enabled))
            {
                foreach (EslTemplate layout in EslImgLayout.ParseTemplateFile(Path.Combine(Folder, template.FileName)))
                {
                    if (letter == null || layout.Variant.Contains(letter.Value))
                    {
                        layers.TryAdd(layout.Layer, layout.Layer);
                    }
                }
            }
            return layers;
        }

        /// <summary>Puts the templates in this order; the others follow.</summary>
        public static void SaveTemplates(string[] fileNames)
        {
            lock (Lock)
            {
                List<Entry> entries = Load();
                Store(entries.OrderBy(e => Array.IndexOf(fileNames ?? Array.Empty<string>(), e.FileName) is int i && i >= 0 ? i : int.MaxValue).ToList());
            }
        }

        /// <summary>Enables or disables a template.</summary>
        public static void SaveTemplates(string fileName, bool enabled)
        {
            Change(fileName, e => e.Enabled = enabled);
        }

        /// <summary>Sets a template's page and condition (null: the default template).</summary>
        public static void SaveTemplates(string fileName, int page, string condition)
        {
            Change(fileName, e => { e.Page = page; e.Condition = condition; });
        }

        private static void Change(string fileName, Action<Entry> change)
        {
            lock (Lock)
            {
                List<Entry> entries = Load();
                change(entries.FirstOrDefault(e => e.FileName == fileName) ?? throw new FileNotFoundException(fileName));
                Store(entries);
            }
        }

        /// <summary>Removes a template file and its selector entry.</summary>
        public static void Delete(string fileName)
        {
            lock (Lock)
            {
                string path = Path.Combine(Folder, Path.GetFileName(fileName ?? ""));
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException(fileName);
                }
                File.Delete(path);
                Store(Load());
            }
        }
    }
}
