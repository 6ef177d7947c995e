// Stand-in for the labels an EBS base station reaches over its radio, for local tests only: each label
// reports itself (ASSOCIATE + INFO), then polls, and answers the host's label commands as
// Mivanix.EslControl/src/RfEslLabel.cs (ProcessEslCommand) expects.
namespace EbsStandIn
{
    public sealed class SimLabel
    {
        public ulong Mac;
        public byte ImageId, Lqi = 200, DisplayVariant = 0x41;   // INFO tag 0: 0x40 = black/white, low 5 bits = letter 'A'
        public ushort FirmwareVersion = 150, PollInterval = 60, Battery = 300;
        public bool Associated = true, Reported;
        public int ImagesDone;
        uint inputSeq;
        readonly Dictionary<byte, HashSet<ushort>> packets = new();

        public SimLabel(ulong mac) => Mac = mac;

        Frame R(EslId id, params byte[] d) => Frame.Esl(Mac, id, d);

        /// <summary>INFO tags: display variant, version, battery (1/100 V), poll interval, image id.</summary>
        public Frame Info() => R(EslId.INFO, 0, DisplayVariant, 1, (byte)(FirmwareVersion >> 8), (byte)FirmwareVersion,
            2, (byte)(Battery >> 8), (byte)Battery, 4, (byte)(PollInterval >> 8), (byte)PollInterval, 7, ImageId);

        /// <summary>An input event (button press): [input, input &lt;&lt; 4 | ack/nak 0, sequence number (4 bytes, big-endian)].</summary>
        public Frame Input(byte input)
        {
            uint seq = ++inputSeq;
            return R(EslId.INPUT_EVENT, input, (byte)(input << 4), (byte)(seq >> 24), (byte)(seq >> 16), (byte)(seq >> 8), (byte)seq);
        }

        Frame Joined(Station st) => R(EslId.ASSOCIATE, 1, st.Channel, (byte)(st.PanId >> 8), (byte)st.PanId);

        internal IEnumerable<Frame> Tick(Station st)
        {
            if (!Associated)
                yield break;
            if (!Reported)
            {
                Reported = true;
                yield return Joined(st);
                yield return Info();
            }
            else
                yield return R(EslId.POLL, Lqi);
        }

        internal IEnumerable<Frame> Handle(Station st, Frame f)
        {
            byte[] d = f.Data;
            var id = (EslId)f.Id;
            switch (id)
            {
                case EslId.ASSOCIATE:   // [0, ch, pan, lan] associate, [2, lan] set LAN id: joined; [1(, scans)] leave
                    Associated = d.Length == 0 || d[0] != 1;
                    yield return Associated ? Joined(st) : R(id, 2);
                    break;
                case EslId.INFO:        // empty = query; else tag/value settings
                    for (int i = 0; i + 2 < d.Length && d[i] is 3 or 4 or 8; i += 3)
                        if (d[i] == 4)
                            PollInterval = (ushort)(d[i + 1] << 8 | d[i + 2]);
                    yield return Info();
                    break;
                case EslId.IMAGE_UPDATE_REQ:    // no memory shortage, 16384 packets free
                    yield return R(id, 0, 0, 0, 0, 0, 0, 0x40, 0);
                    break;
                case EslId.IMAGE_DATA:
                case EslId.IMAGE_DATA_NEW:      // [image id, packet nr, …]
                    if (d.Length >= 3)
                    {
                        if (!packets.TryGetValue(d[0], out var set))
                            packets[d[0]] = set = new HashSet<ushort>();
                        set.Add((ushort)(d[1] << 8 | d[2]));
                    }
                    break;
                case EslId.VERIFY_IMAGE:
                case EslId.VERIFY_N_REFRESH:    // [image id, packet count, …]
                    if (d.Length < 3)
                        break;
                    byte img = d[0];
                    int count = d[1] << 8 | d[2];
                    var got = packets.GetValueOrDefault(img) ?? new HashSet<ushort>();
                    var missing = Enumerable.Range(0, count).Where(p => !got.Contains((ushort)p)).Take(60).ToList();
                    if (missing.Count > 0)
                    {
                        yield return R(EslId.ERROR_REPORT, [4, img, .. missing.SelectMany(p => new[] { (byte)(p >> 8), (byte)p })]);
                        break;
                    }
                    packets.Remove(img);
                    if ((img & 0x80) == 0)
                        ImageId = img;
                    ImagesDone++;
                    st.Log($"IMAGE {Frame.MacText(Mac)} {img} {count} packets");
                    yield return R(EslId.IMAGE_DATA, img, d[1], d[2]);
                    yield return R(id, img);
                    break;
                case EslId.IMAGE_REFRESH:       // [image id, page]
                    if (d.Length > 0 && (d[0] & 0x80) == 0)
                        ImageId = d[0];
                    yield return R(id, d.Length > 0 ? d[0] : ImageId);
                    break;
                case EslId.FIRMWARE_UPDATE_REQ:
                case EslId.FIRMWARE_UPDATE_REQ_OLD:
                    yield return R(id);
                    yield return R(EslId.FIRMWARE_UPDATE_DONE);
                    break;
                case EslId.LED_CONTROL_CMD:
                case EslId.SOUND_CONTROL_CMD:
                case EslId.VIBRATE_CONTROL_CMD:
                case EslId.MIDI_SOUND_CMD:
                case EslId.NFC_WRITE_CMD:
                case EslId.NFC_SETTINGS_CMD:    // acked by echoing the command's id byte
                    if (d.Length > 0)
                        yield return R(id, d[0]);
                    break;
                case EslId.RF_TEST:
                    yield return R(id, 0);
                    break;
                case EslId.ADDR_CHANGE:         // [new MAC, 8 bytes, least significant first]
                    if (d.Length != 8)
                        break;
                    yield return R(id, d);
                    Mac = Enumerable.Range(0, 8).Aggregate(0UL, (v, i) => v | (ulong)d[i] << (8 * i));
                    Reported = false;
                    break;
                case EslId.RESET:
                case EslId.ACTIVE_POLL_INTERVAL:
                case EslId.IMAGE_CLEAR:
                case EslId.STORE_IMAGE:
                case EslId.PURGE_CMD:
                    yield return R(id, d);
                    break;
            }
        }
    }
}
