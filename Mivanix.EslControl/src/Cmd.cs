/*
 * Models a base station command packet: Create picks the subclass for a received packet, the
 * byte-array constructor parses it, and ToByteArray builds the outgoing frame ending in a CRC16.
 */
using System;
using System.Text;

namespace Mivanix.EslControl {
  internal class Cmd {
    #region private member
    #endregion

    #region internal properties
    internal const int MAX_PACKET_SIZE = 102;
    internal const int HEADER_LENGTH = 3;
    internal CmdType Type;
    internal Int32 CmdId;
    internal Byte[] Data; // Variable amount of data
    internal Byte[] TxPacket;
    #endregion

    #region Constructors

    /// <summary>
    /// Only the first byte is checked: 0x45 there yields an EslCmd, and any other value yields a
    /// BaseStationCmd.
    /// </summary>
    internal static Cmd Create(byte[] packet) {
      if (packet[0] == 0x45)
        return new EslCmd(packet);
      else
        return new BaseStationCmd(packet);
    }

    internal Cmd() {
    }

    /// <summary>
    /// Constructor for sending a Base Station Command
    /// </summary>
    internal Cmd (CmdType Id, Int32 Cmd, Byte [] data) {
      Type = Id;
      CmdId = Cmd;
      Data = data;
    }

    /// <summary>
    /// Constructor to receiving a Base Station Command
    /// </summary>
    internal Cmd (Byte[] cmd) {
      // The layout is type, command id, payload length, then payload; a packet shorter than 3 plus
      // the length byte makes Array.Copy throw.
      Type   = (CmdType)cmd[0];
      CmdId  = cmd[1];
      Data   = new byte[cmd[2]];
      Array.Copy(cmd, 3, Data, 0, Data.Length);
    }
    #endregion

    #region Member methods (Helpers)
    // Convert to byte Array
    internal virtual Byte [] ToByteArray () {
      CrcTool tool = new CrcTool(CrcTool.CrcCodeTypes.Crc16);

      // The frame is 3 header bytes, the payload and 2 CRC bytes; with 4 data bytes it is 9 long,
      // the CRC covers bytes 0 to 6, and it goes into bytes 7 and 8, low byte first.
      TxPacket = new Byte[ Data.Length + 5 ];
      TxPacket[0] = (byte)Type;
      TxPacket[1] = (byte)CmdId;
      TxPacket[2] = (byte)Data.Length;
      System.Array.Copy (Data, 0, TxPacket, 3, Data.Length);

      UInt64 newCrc = tool.ComputeCRC16 (TxPacket, TxPacket.Length - 2, 0) & 0xFFFF;

      // Setup CRC
      TxPacket[TxPacket.Length - 2] = (Byte)(newCrc & 0xFF);
      TxPacket[TxPacket.Length - 1] = (Byte)(newCrc >> 8);

      return TxPacket;
    }

    internal virtual int Length {
      get {
        if (Type == CmdType.ESL)
          return ((EslCmd)this).Length;
        else
          return Data.Length + 5;
      }
    }

    public override string ToString() {
      StringBuilder s = new StringBuilder();
      // A null or empty payload prints only the id; otherwise each byte follows as two hex digits.
      if (Data?.Length > 0) {
        s.AppendFormat("Cmd {0}, Data: ", (BsCmdId)CmdId);
        foreach(var b in Data)
          s.AppendFormat("{0:x2}", b);
      }
      else {
        s.AppendFormat("Cmd {0}", (BsCmdId)CmdId);
      }
      return s.ToString();
    }
    #endregion


  }
}
