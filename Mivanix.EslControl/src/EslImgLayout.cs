using System.Data;
using System.Globalization;
using System.Xml.Linq;
using Mivanix.EslControl.Properties;
using SkiaSharp;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Label image layouts. A template file is XML (decided here; the code only tells that the default
    /// template is "default.xml", that one file holds a list of layouts for label variants and pages,
    /// and that fields come from product columns):
    /// &lt;Layouts&gt;&lt;Template Variant="H" Width="296" Height="128" Page="0" Layer=""&gt; elements &lt;/Template&gt;...&lt;/Layouts&gt;.
    /// Variant holds panel letters; Width/Height default to the first panel's size. Elements, drawn in
    /// order, all with X, Y, Width, Height and Color (Black, White, Red, Yellow):
    /// &lt;Rect Fill="true"/&gt;, &lt;Image File="logo.png"/&gt; (file in the template folder) and
    /// &lt;Text Size="16" Font="" Bold="false" Align="Left|Center|Right"&gt;Price %PRICE% %CURRENCY%&lt;/Text&gt;.
    /// In a text, %COLUMN% is the product's column value (empty when the product has no such column),
    /// %CURRENCY% the currency symbol; without product data the %COLUMN% names stay as written.
    /// Font is a family name or a font file in the template folder.
    /// </summary>
    public class EslImgLayout
    {
        public List<EslTemplate> Templates { get; }

        /// <summary>Reads a template file; throws when it is not one.</summary>
        public EslImgLayout(string file)
        {
            Templates = ParseTemplateFile(file);
            if (Templates.Count == 0)
            {
                throw new FormatException("No Template element in " + Path.GetFileName(file));
            }
        }

        /// <summary>
        /// Decodes a picture file (PNG, JPEG, BMP, GIF, WebP...); throws when it is not one.
        /// </summary>
        public static SKBitmap LoadImageFromFile(string path)
        {
            return SKBitmap.Decode(path) ?? throw new ArgumentException("Not a picture: " + Path.GetFileName(path));
        }

        /// <summary>All layouts of a template file.</summary>
        public static List<EslTemplate> ParseTemplateFile(string path)
        {
            XElement root = XDocument.Load(path).Root;
            if (root?.Name != "Layouts")
            {
                throw new FormatException("The root element is not Layouts.");
            }
            var templates = new List<EslTemplate>();
            foreach (XElement e in root.Elements("Template"))
            {
                string variant = ((string)e.Attribute("Variant") ?? "").Trim().ToUpperInvariant();
                DisplayVariant display = variant.Length > 0 ? DisplayVariant.FromShortString(variant[0]) : null;
                if (display == null)
                {
                    throw new FormatException("Unknown variant '" + variant + "'.");
                }
                templates.Add(new EslTemplate
                {
                    FileName = Path.GetFileName(path),
                    Variant = variant,
                    Width = (int?)e.Attribute("Width") ?? display.Width,
                    Height = (int?)e.Attribute("Height") ?? display.Height,
                    Page = (int?)e.Attribute("Page") ?? 0,
                    Layer = (string)e.Attribute("Layer") ?? "",
                    Layout = e,
                });
            }
            return templates;
        }

        /// <summary>
        /// The layouts of a template file for the label's variant (all when the link has none) and page.
        /// The product data is drawn by Template.Preview.
        /// </summary>
        public static List<EslTemplate> ParseTemplateFile(string path, object[] productData, EslLink link, int page)
        {
            char? letter = link?.Variant?.DisplayType?.Letter;
            return ParseTemplateFile(path).Where(t => t.Page == page && (letter == null || t.Variant.Contains(letter.Value))).ToList();
        }

        /// <summary>Writes the layouts to a template file (overwriting it).</summary>
        public static void SaveTemplates(string path, List<EslTemplate> templates)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XElement("Layouts", templates.Select(t =>
            {
                var e = new XElement(t.Layout ?? new XElement("Template"));
                e.SetAttributeValue("Variant", t.Variant);
                e.SetAttributeValue("Width", t.Width);
                e.SetAttributeValue("Height", t.Height);
                e.SetAttributeValue("Page", t.Page);
                e.SetAttributeValue("Layer", t.Layer);
                return e;
            }))).Save(path);
        }

        /// <summary>Draws a layout with the product's values (columns of TableHelper.Products unless given) onto the canvas.</summary>
        public static void Draw(SKCanvas canvas, EslTemplate template, object[] productData, DataColumnCollection columns = null)
        {
            columns ??= TableHelper.Products?.Columns;
            string folder = Settings.Default.NormalizedTemplateFolder;
            foreach (XElement e in template.Layout?.Elements() ?? Enumerable.Empty<XElement>())
            {
                float x = (float?)e.Attribute("X") ?? 0, y = (float?)e.Attribute("Y") ?? 0;
                var rect = SKRect.Create(x, y, (float?)e.Attribute("Width") ?? template.Width - x, (float?)e.Attribute("Height") ?? template.Height - y);
                using var paint = new SKPaint { Color = ParseColor((string)e.Attribute("Color")), IsAntialias = false };
                switch (e.Name.LocalName)
                {
                    case "Rect":
                        paint.Style = (bool?)e.Attribute("Fill") ?? true ? SKPaintStyle.Fill : SKPaintStyle.Stroke;
                        canvas.DrawRect(rect, paint);
                        break;
                    case "Image":
                        using (SKBitmap bitmap = LoadImageFromFile(Path.Combine(folder, Path.GetFileName((string)e.Attribute("File") ?? ""))))
                        {
                            canvas.DrawBitmap(bitmap, rect);
                        }
                        break;
                    case "Text":
                        DrawText(canvas, e, rect, paint, FillFields(e.Value, columns, productData), folder);
                        break;
                    default:
                        throw new FormatException("Unknown element " + e.Name.LocalName);
                }
            }
        }

        /// <summary>The text with %COLUMN% and %CURRENCY% replaced (see the class remarks).</summary>
        public static string FillFields(string text, DataColumnCollection columns, object[] productData)
        {
            return System.Text.RegularExpressions.Regex.Replace(text, "%([^%\\s]+)%", m =>
            {
                string name = m.Groups[1].Value;
                if (name.Equals("CURRENCY", StringComparison.OrdinalIgnoreCase))
                {
                    return Settings.Default.CurrencySymbol;
                }
                if (productData == null)
                {
                    return m.Value;
                }
                int i = columns?.IndexOf(name) ?? -1;
                return i >= 0 && i < productData.Length ? Convert.ToString(productData[i], CultureInfo.CurrentCulture) : "";
            });
        }

        private static void DrawText(SKCanvas canvas, XElement e, SKRect rect, SKPaint paint, string text, string folder)
        {
            string family = (string)e.Attribute("Font");
            string fontFile = string.IsNullOrEmpty(family) ? null : Path.Combine(folder, Path.GetFileName(family));
            using SKTypeface typeface = fontFile != null && File.Exists(fontFile) ? SKTypeface.FromFile(fontFile)
                : SKTypeface.FromFamilyName(family, (bool?)e.Attribute("Bold") ?? false ? SKFontStyle.Bold : SKFontStyle.Normal);
            using var font = new SKFont(typeface ?? SKTypeface.Default, (float?)e.Attribute("Size") ?? 16);
            font.Embolden = ((bool?)e.Attribute("Bold") ?? false) && fontFile != null;
            string align = (string)e.Attribute("Align") ?? "Left";
            float width = font.MeasureText(text);
            float x = align == "Right" ? rect.Right - width : align == "Center" ? rect.MidX - width / 2 : rect.Left;
            canvas.Save();
            canvas.ClipRect(rect);
            canvas.DrawText(text, x, rect.Top - font.Metrics.Ascent, font, paint);
            canvas.Restore();
        }

        private static SKColor ParseColor(string color)
        {
            return (color ?? "Black").ToLowerInvariant() switch
            {
                "black" => SKColors.Black,
                "white" => SKColors.White,
                "red" => SKColors.Red,
                "yellow" => SKColors.Yellow,
                _ => throw new FormatException("Unknown colour " + color),
            };
        }
    }
}
