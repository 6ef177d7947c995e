/*
 * Parses an Intel-HEX file line by line into a sparse address-to-byte map. It tracks the upper
 * address from segment and linear address records and stops at the end-of-file record. The stored
 * bytes are then scanned in address order as text to find the version. Status becomes valid only
 * when that succeeds; otherwise Message says why. CopyTo afterwards serves image ranges from the
 * map.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Reads an Intel-HEX firmware file into memory and finds its version text (such as
    /// "IBUV0070" for a base station or "IRHV0080" for a label) in the data. Gaps read as 0xFF.
    /// </summary>
    internal class IntellHexReader
    {
        private static readonly Regex VersionPattern = new Regex("I[A-Z][A-Z@?][A-Z]\\d{4}");
        /// <summary>
        /// The map is sorted by address, so First and Last give the range and Values come out in
        /// address order.
        /// </summary>
        private readonly SortedDictionary<uint, byte> _memory = new SortedDictionary<uint, byte>();

        public FirmwareUpdateState Status { get; } = FirmwareUpdateState.FilewareFileNotValid;
        public string Message { get; } = "";
        public string Version { get; } = "";
        public EslVariant Variant => EslVariant.FromFirmwareVersion(Version);
        /// <summary>The lowest address with data (at least minAddress).</summary>
        public uint StartOffset { get; }
        /// <summary>One past the highest address with data.</summary>
        public uint TopAddress { get; }

        /// <summary>Data below minAddress (a boot loader, say) is left out.</summary>
        public IntellHexReader(string fileName, int minAddress)
        {
            // This upper part is added to every data address and changes only on a type 2 or type
            // 4 record.
            uint upper = 0;
            int lineNr = 0;
            foreach (string raw in File.ReadLines(fileName))
            {
                lineNr++;
                string line = raw.Trim();
                if (line.Length == 0)
                    continue;
                // The checksum runs before the length check; a non-hex digit makes Convert.ToByte
                // throw a FormatException out of the constructor.
                if (line[0] != ':' || line.Length < 11 || !Checksum(line))
                {
                    Message = "Invalid record in line " + lineNr;
                    return;
                }
                int i = 1;
                byte count = HexRecord.GetByte(line, ref i);
                ushort address = HexRecord.GetUInt16(line, ref i);
                byte type = HexRecord.GetByte(line, ref i);
                // The 11 characters are the colon, count, address, type and checksum; for example,
                // a count of 16 needs at least 43 characters.
                if (line.Length < 11 + count * 2)
                {
                    Message = "Short record in line " + lineNr;
                    return;
                }
                switch (type)
                {
                    case 0:
                        for (int k = 0; k < count; k++)
                        {
                            // For example, after a type 4 record holding 0x0800, upper is
                            // 0x08000000, so data at address 0x0010 lands at 0x08000010 onwards.
                            uint a = upper + address + (uint)k;
                            byte b = HexRecord.GetByte(line, ref i);
                            if (a >= minAddress)
                                _memory[a] = b;
                        }
                        break;
                    case 2:
                        // Extended segment address: the value times 16.
                        upper = (uint)HexRecord.GetUInt16(line, ref i) << 4;
                        break;
                    case 4:
                        upper = (uint)HexRecord.GetUInt16(line, ref i) << 16;
                        break;
                }
                // Type 1 ends the file and later lines are not read; other record types are
                // ignored.
                if (type == 1)
                    break;
            }
            if (_memory.Count == 0)
            {
                Message = "No data in firmware file";
                return;
            }
            // Gaps inside the range are allowed, and StartOffset is never below minAddress because
            // lower bytes were dropped.
            StartOffset = _memory.Keys.First();
            TopAddress = _memory.Keys.Last() + 1;
            var text = new StringBuilder();
            foreach (byte b in _memory.Values)
                text.Append(b >= 0x20 && b < 0x7F ? (char)b : ' ');
            Match m = VersionPattern.Match(text.ToString());
            if (!m.Success)
            {
                Message = "No firmware version found in file";
                return;
            }
            Version = m.Value;
            Status = FirmwareUpdateState.FirmwareFileValid;
        }

        /// <summary>
        /// Fills target from offset with length bytes starting at address, using 0xFF where no data
        /// was read. For example, with only 0x100 and 0x101 stored, copying 4 bytes from 0x100
        /// gives those two bytes and then FF FF. The target must be long enough.
        /// </summary>
        public void CopyTo(byte[] target, int offset, uint address, uint length)
        {
            for (uint k = 0; k < length; k++)
                target[offset + k] = _memory.TryGetValue(address + k, out byte b) ? b : (byte)0xFF;
        }

        /// <summary>
        /// Adds every hex pair after the colon, the checksum byte included, and a valid record sums
        /// to a multiple of 256. For example, :0100000041BE gives 0x01 + 0x41 + 0xBE = 0x100.
        /// </summary>
        private static bool Checksum(string line)
        {
            int sum = 0;
            for (int i = 1; i + 1 < line.Length; i += 2)
                sum += Convert.ToByte(line.Substring(i, 2), 16);
            return (sum & 0xFF) == 0;
        }
    }
}
