/*
 * Wraps a byte array of packed pixels; Dispose only drops the reference, so Bytes reads null
 * afterwards.
 */
namespace ImageManipulation
{
    /// <summary>A 1-bit plane packed by MonoQuantizer.BitmapTo1Bpp.</summary>
    public sealed class MonoBitmap : IDisposable
    {
        public byte[] Bytes { get; private set; }

        public MonoBitmap(byte[] bytes)
        {
            Bytes = bytes;
        }

        public void Dispose()
        {
            Bytes = null;
        }
    }
}
