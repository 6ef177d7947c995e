using SkiaSharp;

namespace Mivanix.EslControl
{
    /// <summary>The inks of a label: black/white, plus red, plus red and yellow.</summary>
    public enum ColorVariant
    {
        BW,
        BWR,
        BWRY
    }

    public static class ColorVariantExtensions
    {
        extension(ColorVariant colors)
        {
            /// <summary>The inks, white first, then black, then the accent colours.</summary>
            public SKColor[] Palette => colors switch
            {
                ColorVariant.BWR => new[] { SKColors.White, SKColors.Black, SKColors.Red },
                ColorVariant.BWRY => new[] { SKColors.White, SKColors.Black, SKColors.Red, SKColors.Yellow },
                _ => new[] { SKColors.White, SKColors.Black }
            };
        }
    }
}
