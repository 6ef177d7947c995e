using ImageManipulation;
using SkiaSharp;

namespace Mivanix.EslControl
{
    /// <summary>Encodes a picture for a BLE gateway: reduced to the label's inks, as base64 PNG.</summary>
    public static class Base64ImageEncoding
    {
        public static string SaveBase64(ColorVariant colors, SKBitmap bitmap)
        {
            SKColor[] palette = colors.Palette;
            using var reduced = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Opaque);
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    reduced.SetPixel(x, y, MonoQuantizer.Quantize(bitmap.GetPixel(x, y), palette));
            using SKData png = reduced.Encode(SKEncodedImageFormat.Png, 100);
            return Convert.ToBase64String(png.ToArray());
        }
    }
}
