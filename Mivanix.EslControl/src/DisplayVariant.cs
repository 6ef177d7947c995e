namespace Mivanix.EslControl
{
    /// <summary>
    /// The display panels labels carry. Each has a letter (the label's short variant, 'A' for the
    /// first), a pixel size and the rotation from the template's orientation to the panel's.
    /// </summary>
    public class DisplayVariant
    {
        public string Name { get; }
        public char Letter { get; }
        public int Width { get; }
        public int Height { get; }
        public ScreenRotation Rotation { get; }

        private DisplayVariant(string name, char letter, int width, int height, ScreenRotation rotation = ScreenRotation.None)
        {
            Name = name;
            Letter = letter;
            Width = width;
            Height = height;
            Rotation = rotation;
        }

        public static readonly DisplayVariant EPD_154 = new("EPD_154", 'A', 152, 152);
        public static readonly DisplayVariant EPD_154_HD = new("EPD_154_HD", 'B', 200, 200);
        public static readonly DisplayVariant EPD_200 = new("EPD_200", 'C', 200, 96);
        public static readonly DisplayVariant EPD_213 = new("EPD_213", 'D', 212, 104, ScreenRotation.Rotate270);
        public static readonly DisplayVariant EPD_214 = new("EPD_214", 'E', 250, 122, ScreenRotation.Rotate270);
        public static readonly DisplayVariant EPD_266 = new("EPD_266", 'F', 296, 152, ScreenRotation.Rotate270);
        public static readonly DisplayVariant EPD_266_HD = new("EPD_266_HD", 'G', 360, 184);
        public static readonly DisplayVariant EPD_290 = new("EPD_290", 'H', 296, 128, ScreenRotation.Rotate270);
        public static readonly DisplayVariant EPD_350 = new("EPD_350", 'I', 384, 184);
        public static readonly DisplayVariant EPD_4xx = new("EPD_4xx", 'J', 400, 300);
        public static readonly DisplayVariant EPD_583 = new("EPD_583", 'K', 648, 480);
        public static readonly DisplayVariant EPD_7xx = new("EPD_7xx", 'L', 800, 480);
        public static readonly DisplayVariant EPD_7xx_HD = new("EPD_7xx_HD", 'M', 880, 528);
        public static readonly DisplayVariant EPD_1160 = new("EPD_1160", 'N', 960, 640);
        public static readonly DisplayVariant EPD_1330 = new("EPD_1330", 'O', 1600, 1200);

        public static IEnumerable<DisplayVariant> List { get; } = new[]
        {
            EPD_154, EPD_154_HD, EPD_200, EPD_213, EPD_214, EPD_266, EPD_266_HD, EPD_290,
            EPD_350, EPD_4xx, EPD_583, EPD_7xx, EPD_7xx_HD, EPD_1160, EPD_1330
        };

        /// <summary>The panel names, in the order of List.</summary>
        public static List<string> VariantList() => List.Select(d => d.Name).ToList();

        /// <summary>The panel with this letter, or null for a letter no panel has.</summary>
        public static DisplayVariant FromShortString(char letter) => List.FirstOrDefault(d => d.Letter == char.ToUpperInvariant(letter));

        public override string ToString() => Name;
    }
}
