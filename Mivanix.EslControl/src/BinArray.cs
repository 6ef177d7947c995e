using System.Text;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Reads and writes big-endian values in byte arrays, moving the offset past each value.
    /// </summary>
    public static class BinArray
    {
        public static byte ReadByte(byte[] data, ref int offset) => data[offset++];

        public static ushort ReadUInt16(byte[] data, ref int offset)
        {
            ushort v = (ushort)(data[offset] << 8 | data[offset + 1]);
            offset += 2;
            return v;
        }

        public static uint ReadUInt32(byte[] data, ref int offset)
        {
            uint v = (uint)data[offset] << 24 | (uint)data[offset + 1] << 16 | (uint)data[offset + 2] << 8 | data[offset + 3];
            offset += 4;
            return v;
        }

        /// <summary>Fills target completely from data at offset.</summary>
        public static void ReadArray(byte[] data, byte[] target, ref int offset)
        {
            Array.Copy(data, offset, target, 0, target.Length);
            offset += target.Length;
        }

        public static void WriteByte(byte[] data, byte value, ref int offset) => data[offset++] = value;

        public static void WriteUInt16(byte[] data, ushort value, ref int offset)
        {
            data[offset++] = (byte)(value >> 8);
            data[offset++] = (byte)value;
        }

        public static void WriteUInt32(byte[] data, uint value, ref int offset)
        {
            for (int shift = 24; shift >= 0; shift -= 8)
                data[offset++] = (byte)(value >> shift);
        }

        public static void WriteArray(byte[] data, byte[] source, ref int offset)
        {
            Array.Copy(source, 0, data, offset, source.Length);
            offset += source.Length;
        }

        /// <summary>Writes the text as ASCII followed by a terminating zero byte.</summary>
        public static void WriteString(byte[] data, string value, ref int offset)
        {
            offset += Encoding.ASCII.GetBytes(value, 0, value.Length, data, offset);
            data[offset++] = 0;
        }

        /// <summary>Writes a label address as 8 bytes in frame order (least significant first).</summary>
        public static void WriteMAC(byte[] data, MAC_Address mac, ref int offset) => mac.CopyToRev(data, ref offset);
    }
}
