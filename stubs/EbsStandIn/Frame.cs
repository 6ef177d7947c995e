// Stand-in for an EBS-30/40/41/50 base station device, for local tests only: the frame format,
// as Mivanix.EslControl/src/EbsBaseStation.cs and Cmd.cs read and write it.
//
// Decisions where the layout lives in host classes the first commit lacks (BaseStationCmd, EslCmd,
// CrcTool, BinArray, MAC_Address); the host side must match them:
// - Frame: [type 'B'=0x42 | 'E'=0x45][cmd id][len][len payload bytes][crc lo][crc hi]; len counts the
//   payload only (Cmd.ToByteArray). Max payload 250 (the host's receive buffer is 255 bytes).
// - CRC: CRC-16/ARC ("Crc16": poly 0x8005 reflected = 0xA001, init 0 as passed by the callers, no
//   final xor) over type, id, len and payload; stored low byte first. Check value of "123456789": 0xBB3D.
//   As the host does, a frame is checked only when both CRC bytes are non-zero.
// - 'B' payload = the command's data (empty = query). 'E' payload = the label MAC as 8 bytes, least
//   significant byte first (the MAC_Address.CopyToRev order used for label MACs in ADDR_CHANGE and
//   ACTIVATE; a 6-byte MAC is the low 48 bits, the two top bytes 0), then the label command's data.
// - Multi-byte numbers inside payloads are big-endian (BinArray). The MAC_ADDRESS reply is 8 bytes:
//   the 6 station MAC bytes in written order, then 2 zero bytes (host reads MAC_Address(data, 0, 6)).
// - Keep-alive: the single byte 'P' (0x50) between frames.
namespace EbsStandIn
{
    public enum BsId : byte
    {
        BOOT_EVENT = 0, RS232_SETUP, RESET, VERSION, RF_CHANNEL, PAN_ID, LOCAL_NAME, MAC_ADDRESS, PURGE, ENERGY_SCAN,
        SOFTWARE_DATA, SOFTWARE_EXECUTE, ACTIVATE, RF_TEST, MEMORY_STATS, MIN_MAX_ESL_COUNT, ACKNOWLEDGED, BUFFER_ERROR,
        UNKNOWN_ERROR, FATAL_ERROR, INTERNAL_ERROR, REPORT_ALL_ESLS = 32, LAN_ID, ENABLE_ENCRYPTION, DYNAMIC_POLL_INT_CMD,
        PING, SELECT_RADIO_CMD
    }

    public enum EslId : byte
    {
        POLL = 0, ASSOCIATE, INFO, RESET, ACTIVE_POLL_INTERVAL, INPUT_EVENT, IMAGE_UPDATE_REQ = 7, IMAGE_DATA, IMAGE_CLEAR,
        IMAGE_REFRESH, LED_CONTROL_CMD, IMAGE_DATA_NEW, FIRMWARE_UPDATE_REQ_OLD, FIRMWARE_UPDATE_DATA, FIRMWARE_UPDATE_DONE,
        RF_TEST = 19, ERROR_REPORT, STORE_IMAGE, VERIFY_IMAGE, VERIFY_N_REFRESH, BACK_LIGHT, ADDR_CHANGE, REACTIVATE_EVENT,
        SOUND_CONTROL_CMD, VIBRATE_CONTROL_CMD, IMAGE_SECTION_CMD = 0x1F, PURGE_CMD, FIRMWARE_UPDATE_REQ,
        INPUT_EVENT_ENCRYPTED = 0x23, MIDI_SOUND_CMD, SYNC_REQUEST_CMD, WHITE_LIST_POLL_CMD, NFC_WRITE_CMD, NFC_SETTINGS_CMD
    }

    /// <summary>One frame: 'B' (base station) or 'E' (label, with the label MAC) command.</summary>
    public sealed class Frame
    {
        public const byte B = 0x42, E = 0x45, P = 0x50;
        public byte Type, Id;
        public ulong Mac;                   // 'E' frames only
        public byte[] Data = Array.Empty<byte>();

        public static Frame Bs(BsId id, params byte[] data) => new Frame { Type = B, Id = (byte)id, Data = data };
        public static Frame Esl(ulong mac, EslId id, params byte[] data) => new Frame { Type = E, Id = (byte)id, Mac = mac, Data = data };

        public static ushort Crc16(byte[] buf, int count, ushort crc = 0)
        {
            for (int i = 0; i < count; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        public byte[] ToBytes()
        {
            int macLen = Type == E ? 8 : 0;
            byte[] p = new byte[5 + macLen + Data.Length];
            p[0] = Type; p[1] = Id; p[2] = (byte)(macLen + Data.Length);
            for (int i = 0; i < macLen; i++)
                p[3 + i] = (byte)(Mac >> (8 * i));
            Data.CopyTo(p, 3 + macLen);
            ushort crc = Crc16(p, p.Length - 2);
            p[^2] = (byte)crc; p[^1] = (byte)(crc >> 8);
            return p;
        }

        /// <summary>Parses a whole frame (header, payload, CRC); null when the CRC does not match.</summary>
        public static Frame Parse(byte[] p)
        {
            int len = p[2];
            if (p[len + 3] != 0 && p[len + 4] != 0 && Crc16(p, len + 3) != (p[len + 3] | p[len + 4] << 8))
                return null;
            var f = new Frame { Type = p[0], Id = p[1] };
            int macLen = f.Type == E ? Math.Min(8, len) : 0;
            for (int i = 0; i < macLen; i++)
                f.Mac |= (ulong)p[3 + i] << (8 * i);
            f.Data = p[(3 + macLen)..(3 + len)];
            return f;
        }

        /// <summary>Reads one frame from the stream, skipping keep-alive and stray bytes; null at end of stream.</summary>
        public static Frame Read(Stream s, Action<string> bad = null)
        {
            byte[] p = new byte[260];
            while (true)
            {
                if (!Fill(s, p, 0, 1))
                    return null;
                if (p[0] != B && p[0] != E)
                    continue;
                if (!Fill(s, p, 1, 2) || !Fill(s, p, 3, p[2] + 2))
                    return null;
                var f = Parse(p);
                if (f != null)
                    return f;
                bad?.Invoke($"CRC error {Convert.ToHexString(p, 0, p[2] + 5)}");
            }
        }

        static bool Fill(Stream s, byte[] p, int at, int n)
        {
            while (n > 0)
            {
                int r = s.Read(p, at, n);
                if (r <= 0)
                    return false;
                at += r; n -= r;
            }
            return true;
        }

        public static string MacText(ulong mac, int bytes = 6) =>
            string.Join(":", Enumerable.Range(0, bytes).Select(i => ((byte)(mac >> (8 * (bytes - 1 - i)))).ToString("X2")));

        public static ulong ParseMac(string s) =>
            s.Split(':', '-').Aggregate(0UL, (v, b) => v << 8 | Convert.ToByte(b, 16));

        public override string ToString() =>
            (Type == B ? "B " + (BsId)Id : "E " + (EslId)Id + " " + MacText(Mac)) + (Data.Length > 0 ? " " + Convert.ToHexString(Data) : "");
    }
}
