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

        /// <summary>The templates in selector order with their enabled flag; files that do not parse are left out.</summary>
        public static List<(EslTemplate template, bool enabled)> InitTemplateSelector()
        {
            var result = new List<(EslTemplate, bool)>();
            lock (Lock)
            {
                foreach (Entry entry in Load())
                {
                    try
                    {
                        EslTemplate first = EslImgLayout.ParseTemplateFile(Path.Combine(Folder, entry.FileName)).First();
                        first.Page = entry.Page;
                        first.Condition = entry.Condition;
                        result.Add((first, entry.Enabled));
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
            EslTemplate first = templates?.FirstOrDefault() ?? throw new ArgumentException("No template.");
            using var bitmap = new SKBitmap(first.Width, first.Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                foreach (EslTemplate template in templates)
                {
                    EslImgLayout.Draw(canvas, template, productData);
                }
            }
            using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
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
