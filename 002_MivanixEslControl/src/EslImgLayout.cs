using SkiaSharp;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Label image layouts: loading the pictures they use.
    /// </summary>
    public class EslImgLayout
    {
        /// <summary>
        /// Decodes a picture file (PNG, JPEG, BMP, GIF, WebP...); throws when it is not one.
        /// </summary>
        public static SKBitmap LoadImageFromFile(string path)
        {
            return SKBitmap.Decode(path) ?? throw new ArgumentException("Not a picture: " + Path.GetFileName(path));
        }
    }
}
