/*
 * Reads fixed-width hexadecimal fields out of a string. Each reader parses its digits at an offset
 * the caller holds and moves that offset past them, so calls can be chained to walk a record field
 * by field.
 */
using System;

namespace Mivanix.EslControl
{
    internal class HexRecord
    {
        private HexRecord()
        {
        }

        /// <summary>
        /// Consumes two hex digits; with s "0A1B" and Offset 0 it returns 10 and leaves Offset at
        /// 2.
        /// </summary>
        public static byte GetByte(string s, ref int Offset)
        {
            byte Result = (byte)byte.Parse(s.Substring(Offset, 2), System.Globalization.NumberStyles.HexNumber);
            Offset += 2;
            return Result;
        }

        public static UInt16 GetUInt16(string s, ref int Offset)
        {
            UInt16 Result = UInt16.Parse(s.Substring(Offset, 4), System.Globalization.NumberStyles.HexNumber);
            Offset += 4;
            return Result;
        }

        public static UInt32 GetUInt32(string s, ref int Offset)
        {
            UInt32 Result = UInt32.Parse(s.Substring(Offset, 8), System.Globalization.NumberStyles.HexNumber);
            Offset += 8;
            return Result;
        }
    }
}
