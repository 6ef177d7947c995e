using SkiaSharp;

namespace ImageManipulation
{
    /// <summary>
    /// Splits a picture into the ink planes of a label and packs planes into 1-bit data.
    /// </summary>
    public static class MonoQuantizer
    {
        /// <summary>
        /// Maps every pixel (alpha over white) to the nearest palette colour. The first plane holds
        /// the black pixels, a second one (palettes with accent colours) the accent pixels; in each
        /// plane ink is 0 and paper 255.
        /// </summary>
        public static List<SKBitmap> BitmapToMonoChrome(SKBitmap bitmap, SKColor[] palette)
        {
            var planes = new List<SKBitmap> { new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Gray8, SKAlphaType.Opaque) };
            if (palette.Length > 2)
                planes.Add(new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Gray8, SKAlphaType.Opaque));
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    SKColor ink = palette[Nearest(bitmap.GetPixel(x, y), palette)];
                    planes[0].SetPixel(x, y, ink == SKColors.Black ? SKColors.Black : SKColors.White);
                    if (planes.Count > 1)
                        planes[1].SetPixel(x, y, ink != SKColors.Black && ink != SKColors.White ? SKColors.Black : SKColors.White);
                }
            return planes;
        }

        /// <summary>Packs a plane row by row, most significant bit first, rows padded to whole bytes; dark pixels are 0.</summary>
        public static MonoBitmap BitmapTo1Bpp(SKBitmap bitmap)
        {
            int stride = (bitmap.Width + 7) / 8;
            var bytes = new byte[stride * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    SKColor c = bitmap.GetPixel(x, y);
                    if ((c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000 >= 128 || c.Alpha < 128)
                        bytes[y * stride + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            return new MonoBitmap(bytes);
        }

        /// <summary>
        /// Run-length codes 1-bit data. Compact: PackBits (n &lt; 128: n+1 literal bytes follow;
        /// n &gt; 128: the next byte repeats 257-n times). Otherwise pairs of (count, byte).
        /// </summary>
        public static byte[] Compress(byte[] data, int width, int height, bool compact)
        {
            int length = Math.Min(data.Length, (width + 7) / 8 * height);
            var output = new List<byte>(length / 2);
            int i = 0;
            while (i < length)
            {
                int run = 1;
                while (i + run < length && data[i + run] == data[i] && run < (compact ? 128 : 255))
                    run++;
                if (!compact)
                {
                    output.Add((byte)run);
                    output.Add(data[i]);
                    i += run;
                }
                else if (run > 1)
                {
                    output.Add((byte)(257 - run));
                    output.Add(data[i]);
                    i += run;
                }
                else
                {
                    int start = i++;
                    while (i < length && i - start < 128 && (i + 1 >= length || data[i + 1] != data[i]))
                        i++;
                    output.Add((byte)(i - start - 1));
                    output.AddRange(data.AsSpan(start, i - start).ToArray());
                }
            }
            return output.ToArray();
        }

        private static int Nearest(SKColor c, SKColor[] palette)
        {
            int a = c.Alpha, r = (c.Red * a + 255 * (255 - a)) / 255, g = (c.Green * a + 255 * (255 - a)) / 255, b = (c.Blue * a + 255 * (255 - a)) / 255;
            int best = 0, bestDist = int.MaxValue;
            for (int i = 0; i < palette.Length; i++)
            {
                int dr = r - palette[i].Red, dg = g - palette[i].Green, db = b - palette[i].Blue;
                int dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist)
                {
                    best = i;
                    bestDist = dist;
                }
            }
            return best;
        }

        internal static SKColor Quantize(SKColor c, SKColor[] palette) => palette[Nearest(c, palette)];
    }
}
