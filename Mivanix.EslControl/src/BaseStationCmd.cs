namespace Mivanix.EslControl
{
    /// <summary>
    /// A 'B' frame: a base-station command. An empty payload queries a setting, a payload sets it;
    /// the station answers with the same id.
    /// </summary>
    internal class BaseStationCmd : Cmd
    {
        internal BaseStationCmd(BsCmdId id) : base(CmdType.BS, (int)id, Array.Empty<byte>()) { }

        internal BaseStationCmd(BsCmdId id, int length) : base(CmdType.BS, (int)id, new byte[length]) { }

        internal BaseStationCmd(BsCmdId id, byte[] data) : base(CmdType.BS, (int)id, data) { }

        /// <summary>Parses a received frame: type, id, length, payload (CRC already checked).</summary>
        internal BaseStationCmd(byte[] packet) : base(packet) { }

        internal new BsCmdId CmdId => (BsCmdId)base.CmdId;
    }
}
