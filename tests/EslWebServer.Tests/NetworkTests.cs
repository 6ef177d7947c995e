using System.Net;
using System.Net.Sockets;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class NetworkTests
    {
        [Fact]
        public void FrameWithBadCrcIsRejected()
        {
            var crc = new CrcTool(CrcTool.CrcCodeTypes.Crc16);
            Assert.Equal(0xBB3DUL, crc.ComputeCRC16("123456789"u8.ToArray(), 9, 0));

            Environment.SetEnvironmentVariable(PathHelper.PersistentDataEnvironmentVariable, Directory.CreateTempSubdirectory("ews-net-").FullName);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)((IPEndPoint)listener.LocalEndpoint).Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
            try
            {
                using TcpClient station = listener.AcceptTcpClient();
                NetworkStream stream = station.GetStream();
                byte[] panReply = { 0x42, (byte)BsCmdId.PAN_ID, 2, 0x12, 0x34, 0, 0 };
                ulong sum = crc.ComputeCRC16(panReply, 5, 0);
                byte[] corrupt = (byte[])panReply.Clone();
                corrupt[5] = (byte)~sum;
                corrupt[6] = (byte)((sum >> 8) ^ 0x5A);
                panReply[5] = (byte)sum;
                panReply[6] = (byte)(sum >> 8);

                stream.Write(corrupt);
                Thread.Sleep(1000);
                Assert.False(bs.Connected);
                Assert.Null(bs.PanId);
                Assert.Contains("CS Error: 1", bs.GetStats());

                stream.Write(panReply);
                SpinWait.SpinUntil(() => bs.PanId != null, 3000);
                Assert.Equal((ushort)0x1234, bs.PanId);
                Assert.True(bs.Connected);
            }
            finally
            {
                EbsController.RemoveBaseStation(bs);
                listener.Stop();
            }
        }

        [Fact]
        public void MacAddressRejectsMalformedTextAndRoundTrips()
        {
            var mac = new MAC_Address("00:1a:B6-00.00:01");
            Assert.True(mac.IsValidEbs);
            Assert.Equal(0x001AB6000001UL, mac.Int64);
            Assert.Equal(mac, new MAC_Address(mac.ToHex48String()));
            Assert.Equal(mac, new MAC_Address(mac.ToString()));

            Assert.False(new MAC_Address("00:1A:B6:00:00:0G").IsValid);
            Assert.False(new MAC_Address("00:1A:B6:00:01").IsValid);
            Assert.False(new MAC_Address("01:00:5E:00:00:01").IsValidEbs);
        }
    }
}
