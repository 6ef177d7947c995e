/*
 * A sequential-layout copy of the Win32 SCROLLINFO record for native calls. cbSize must hold the
 * struct's size in bytes.
 */
using System.Runtime.InteropServices;

namespace Mivanix.EslControl
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ScrollInfo
    {
        #region Fields

        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        public uint nPage;
        public int nPos;
        public int nTrackPos;

        #endregion Fields
    }
}
