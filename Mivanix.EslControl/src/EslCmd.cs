namespace Mivanix.EslControl
{
    /// <summary>
    /// An 'E' frame: a command to or from one label. Its payload is the label address (8 bytes,
    /// least significant first) followed by the command data, so the length byte counts both.
    /// </summary>
    internal class EslCmd : Cmd
    {
        private const int MAC_LENGTH = 8;
        /// <summary>Largest image packet (header included) that fits in MAX_PACKET_SIZE with address and CRC.</summary>
        internal const int MAX_IMAGE_DATA_SIZE = MAX_PACKET_SIZE - HEADER_LENGTH - MAC_LENGTH - 2;
        internal const int MAX_FIRMWARE_DATA_SIZE = 64;

        /// <summary>The label address as sent on the wire (least significant byte first).</summary>
        internal byte[] mac = new byte[MAC_LENGTH];

        internal EslCmd(MAC_Address address, EslCmdId id) : this(address, id, Array.Empty<byte>()) { }

        internal EslCmd(MAC_Address address, EslCmdId id, byte[] data) : base(CmdType.ESL, (int)id, data)
        {
            int offset = 0;
            address.CopyToRev(mac, ref offset);
        }

        /// <summary>Parses a received frame; a payload shorter than an address gives an all-zero (invalid) address.</summary>
        internal EslCmd(byte[] packet)
        {
            Type = CmdType.ESL;
            base.CmdId = packet[1];
            int len = packet[2];
            int macLen = Math.Min(MAC_LENGTH, len);
            Array.Copy(packet, 3, mac, 0, macLen);
            Data = new byte[len - macLen];
            Array.Copy(packet, 3 + macLen, Data, 0, Data.Length);
        }

        internal new EslCmdId CmdId => (EslCmdId)base.CmdId;

        internal override int Length => Data.Length + MAC_LENGTH + HEADER_LENGTH + 2;

        internal override byte[] ToByteArray()
        {
            var payload = new byte[MAC_LENGTH + Data.Length];
            mac.CopyTo(payload, 0);
            Data.CopyTo(payload, MAC_LENGTH);
            return new Cmd(Type, base.CmdId, payload).ToByteArray();
        }
    }
}
