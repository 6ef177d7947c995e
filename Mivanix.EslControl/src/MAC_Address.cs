using System.ComponentModel;
using System.Globalization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A 48-bit (base station, BLE label) or 64-bit (radio label) hardware address. Text forms are
    /// hex digits with or without ':', '-', '.' or ' ' between the bytes; anything else leaves the
    /// address invalid (IsValid false, Int64 0) instead of throwing.
    /// </summary>
    [TypeConverter(typeof(MAC_AddressConverter))]
    public class MAC_Address : IEquatable<MAC_Address>
    {
        private readonly string _text;

        public ulong Int64 { get; }
        /// <summary>Number of address bytes: 6 or 8, 0 when the text could not be parsed.</summary>
        public int Length { get; }

        public MAC_Address(string mac)
        {
            _text = mac;
            string hex = (mac ?? "").Trim().Replace(":", "").Replace("-", "").Replace(".", "").Replace(" ", "");
            if ((hex.Length == 12 || hex.Length == 16) && ulong.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong v))
            {
                Int64 = v;
                Length = hex.Length / 2;
            }
        }

        public MAC_Address(ulong mac)
        {
            Int64 = mac;
            Length = mac > 0xFFFFFFFFFFFFUL ? 8 : 6;
        }

        /// <summary>Reads count bytes (6 or 8), most significant first.</summary>
        public MAC_Address(byte[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                Int64 = Int64 << 8 | data[offset + i];
            Length = count;
        }

        /// <summary>Reads the 8-byte address of a label frame, least significant byte first.</summary>
        public MAC_Address(byte[] rev)
        {
            for (int i = rev.Length - 1; i >= 0; i--)
                Int64 = Int64 << 8 | rev[i];
            Length = 8;
        }

        public bool IsValid => Length != 0 && Int64 != 0 && Int64 != (Length == 6 ? 0xFFFFFFFFFFFFUL : ulong.MaxValue);

        /// <summary>A 48-bit unicast address, as base stations have.</summary>
        public bool IsValidEbs => IsValid && Int64 <= 0xFFFFFFFFFFFFUL && (Int64 >> 40 & 1) == 0;

        /// <summary>BLE labels carry 48-bit addresses; radio labels 64-bit ones.</summary>
        public bool IsBle => Length == 6 && IsValid;

        /// <summary>Writes the address bytes (6 or 8), most significant first.</summary>
        public void CopyTo(byte[] data, int offset)
        {
            int n = Length == 6 ? 6 : 8;
            for (int i = 0; i < n; i++)
                data[offset + i] = (byte)(Int64 >> (8 * (n - 1 - i)));
        }

        /// <summary>Writes the address as 8 bytes, least significant first (label frames).</summary>
        public void CopyToRev(byte[] data, ref int offset)
        {
            for (int i = 0; i < 8; i++)
                data[offset++] = (byte)(Int64 >> (8 * i));
        }

        public string ToHex48String() => string.Join(".", Enumerable.Range(0, 6).Select(i => ((byte)(Int64 >> (40 - 8 * i))).ToString("X2")));

        public string ToLongString() => Length != 0 ? string.Join(":", Enumerable.Range(0, 8).Select(i => ((byte)(Int64 >> (56 - 8 * i))).ToString("X2"))) : _text ?? "";

        public override string ToString() => Int64.ToString(Length == 6 ? "X12" : "X16");

        public bool Equals(MAC_Address other) => other is not null && other.Int64 == Int64;
        public override bool Equals(object obj) => Equals(obj as MAC_Address);
        public override int GetHashCode() => Int64.GetHashCode();
        public static bool operator ==(MAC_Address a, MAC_Address b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(MAC_Address a, MAC_Address b) => !(a == b);
    }

    /// <summary>Lets MVC bind a MAC_Address action parameter from its text form.</summary>
    public class MAC_AddressConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value is string s ? new MAC_Address(s) : base.ConvertFrom(context, culture, value);
    }
}
