using System.Text.Json.Serialization;
using System.Xml.Linq;

namespace Mivanix.EslControl
{
    /// <summary>
    /// One label layout of a template file (see EslImgLayout for the format), or an entry of the
    /// template selector (file name, page, condition).
    /// </summary>
    public class EslTemplate
    {
        /// <summary>The template file (name in the template folder) the layout comes from.</summary>
        public string FileName { get; set; }

        /// <summary>The panel letters the layout is made for ("H", "DE"); the first names its display type.</summary>
        public string Variant { get; set; } = "";

        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>The label page (0 = first) the layout is for.</summary>
        public int Page { get; set; }

        /// <summary>The layer the layout draws (layering); "" is the default layer.</summary>
        public string Layer { get; set; } = "";

        /// <summary>Selector: the condition on the product that picks this template; null for the default template.</summary>
        public string Condition { get; set; }

        /// <summary>The drawing elements of the layout.</summary>
        [JsonIgnore]
        public XElement Layout { get; set; }
    }
}
