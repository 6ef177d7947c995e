using System.Text;
using System.Xml.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A label's NFC tag: the URL it hands out, the reader options and the protection.
    /// </summary>
    [Serializable]
    [XmlRoot("Nfc")]
    public class EslNfcSettings
    {
        private static readonly string[] UriPrefixes = { "", "http://www.", "https://www.", "http://", "https://" };

        public string Url { get; set; }
        public EslNfcOptionType Options { get; set; }
        public NfcSecurityOptions Security { get; set; }
        public uint Password { get; set; }

        public EslNfcSettings Clone() => (EslNfcSettings)MemberwiseClone();

        /// <summary>Payload of the NFC settings command: id, options, protection, password (big-endian).</summary>
        public byte[] NfcOptionsToBytes(byte id)
        {
            var data = new byte[7];
            int offset = 0;
            BinArray.WriteByte(data, id, ref offset);
            BinArray.WriteByte(data, (byte)Options, ref offset);
            BinArray.WriteByte(data, (byte)Security, ref offset);
            BinArray.WriteUInt32(data, Password, ref offset);
            return data;
        }

        /// <summary>
        /// The tag memory for the URL: an NDEF TLV (0x03, length) holding one short URI record
        /// (header 0xD1, type "U", prefix code and the rest of the URL), then the terminator 0xFE.
        /// </summary>
        public byte[] UrlToNdefBytes()
        {
            string url = Url ?? "";
            int code = 0;
            for (int i = 1; i < UriPrefixes.Length; i++)
                if (url.StartsWith(UriPrefixes[i], StringComparison.OrdinalIgnoreCase) && UriPrefixes[i].Length > UriPrefixes[code].Length)
                    code = i;
            byte[] rest = Encoding.UTF8.GetBytes(url.Substring(UriPrefixes[code].Length));
            if (rest.Length + 1 > 255 - 4)
                throw new ArgumentException("URL too long for an NFC tag");
            var record = new List<byte> { 0xD1, 1, (byte)(rest.Length + 1), (byte)'U', (byte)code };
            record.AddRange(rest);
            var tlv = new List<byte> { 0x03, (byte)record.Count };
            tlv.AddRange(record);
            tlv.Add(0xFE);
            return tlv.ToArray();
        }

        /// <summary>Empty text means no settings (null).</summary>
        public static EslNfcSettings FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            using var reader = new StringReader(xml);
            return (EslNfcSettings)new XmlSerializer(typeof(EslNfcSettings)).Deserialize(reader);
        }
    }
}
