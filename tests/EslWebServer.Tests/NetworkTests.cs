/*
 * Exercises the base-station link and MAC address parsing against in-process peers. The first test
 * plays the station end itself over a loopback listener and feeds it hand-built frames, the second
 * runs a whole image update against EbsStandIn.Station, and the third checks MAC_Address text
 * handling on its own. Before adding a station, the network tests point the persistent data folder
 * at a fresh temporary directory. They remove or stop what they started, so the static controllers
 * hold nothing for the next test in the shared collection.
 */
using System.Net;
using System.Net.Sockets;
using Mivanix.EslControl;
using SkiaSharp;

namespace EslWebServer.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, which keeps these tests from
    /// racing on process-wide statics and environment variables.
    /// </summary>
    [Collection("Statics")]
    public class NetworkTests
    {
        [Fact]
        public void FrameWithBadCrcIsRejected()
        {
            var crc = new CrcTool(CrcTool.CrcCodeTypes.Crc16);
            // Pins the checksum of a fixed nine-byte input, so a wrong CrcTool setup fails here
            // rather than showing up as a rejected frame below.
            Assert.Equal(0xBB3DUL, crc.ComputeCRC16("123456789"u8.ToArray(), 9, 0));

            Environment.SetEnvironmentVariable(PathHelper.PersistentDataEnvironmentVariable, Directory.CreateTempSubdirectory("ews-net-").FullName);
            // Port 0 lets the system choose a free port. The controller is then told to connect to
            // it, so the test holds the station end of the link.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)((IPEndPoint)listener.LocalEndpoint).Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
            try
            {
                using TcpClient station = listener.AcceptTcpClient();
                NetworkStream stream = station.GetStream();
                // The last two bytes are checksum slots filled in below. The checksum covers the
                // first five bytes and is stored low byte first, and 0x12, 0x34 is the payload
                // that the test later expects as PanId 0x1234.
                byte[] panReply = { 0x42, (byte)BsCmdId.PAN_ID, 2, 0x12, 0x34, 0, 0 };
                ulong sum = crc.ComputeCRC16(panReply, 5, 0);
                byte[] corrupt = (byte[])panReply.Clone();
                // Both checksum bytes are made wrong: a complement never equals its byte, and XOR
                // with a non-zero value always changes it, so the frame fails whatever the sum is.
                corrupt[5] = (byte)~sum;
                corrupt[6] = (byte)((sum >> 8) ^ 0x5A);
                panReply[5] = (byte)sum;
                panReply[6] = (byte)(sum >> 8);

                stream.Write(corrupt);
                // A rejected frame leaves nothing to poll for, so a fixed wait gives the receiver
                // time to read and count it before the negative checks.
                Thread.Sleep(1000);
                Assert.False(bs.Connected);
                Assert.Null(bs.PanId);
                Assert.Contains("CS Error: 1", bs.GetStats());

                // The same frame with the right checksum is then accepted on the same connection,
                // so one bad frame does not end the link.
                stream.Write(panReply);
                SpinWait.SpinUntil(() => bs.PanId != null, 3000);
                Assert.Equal((ushort)0x1234, bs.PanId);
                Assert.True(bs.Connected);
            }
            finally
            {
                // Takes the station out of the static controller state so later tests start
                // without it.
                EbsController.RemoveBaseStation(bs);
                listener.Stop();
            }
        }

        [Fact]
        public void StationConnectsAndALabelTakesAnImage()
        {
            Environment.SetEnvironmentVariable(PathHelper.PersistentDataEnvironmentVariable, Directory.CreateTempSubdirectory("ews-net-").FullName);
            using var ebs = new EbsStandIn.Station().AddLabels("AA:BB:CC:DD:EE:01").Start(0);
            var labelMac = new MAC_Address(0xAABBCCDDEE01UL);
            var done = new ManualResetEventSlim();
            // Only completed updates signal, so progress events that arrive earlier do not end the
            // wait.
            Action<EslBaseStation, EslEventArgs> onImage = (b, e) =>
            {
                if (e.ImageUpdateCompleted)
                    done.Set();
            };
            EslController.Start(false, "test");
            EslNetworkController.EslImageUpdateEvent += onImage;
            try
            {
                EbsController.AddBaseStation(IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
                EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
                // Waits, for at most 15 seconds, until the station has reported version, channel
                // and PAN id and the image updater lists the label.
                Assert.True(SpinWait.SpinUntil(() => bs.Version != null && bs.Channel != null && bs.PanId != null
                    && EslImageUpdater.EslList.ContainsKey(labelMac), 15000));
                Assert.Equal(new MAC_Address("00:1A:B6:00:00:01"), bs.MAC);
                Assert.Equal("IBUV0070", bs.Version);
                Assert.Equal((ushort)11, bs.Channel);
                Assert.Equal((ushort)0x1234, bs.PanId);

                EslLabel esl = EslImageUpdater.EslList.GetItem(labelMac).Esl;
                // The bitmap takes the label variant's size, and a black square on white gives the
                // image visible content.
                using var bitmap = new SKBitmap(esl.Variant.Width, esl.Variant.Height);
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);
                    canvas.DrawRect(10, 10, 40, 40, new SKPaint { Color = SKColors.Black });
                }
                // A copy is handed over because the local bitmap is disposed when the test leaves
                // its scope.
                Assert.Equal(1, esl.AddImage(new EslImage { Id = 5, Bitmap = bitmap.Copy() }));
                esl.StartImageUpdate();
                Assert.True(done.Wait(30000));
                Assert.Equal(1, ebs.Labels[0].ImagesDone);
                Assert.True(EslImageUpdater.EslList.GetItem(labelMac).ImageStatus.HasFlag(UpdateFlags.Complete));
            }
            finally
            {
                // Unsubscribing before Stop keeps this handler from firing into a later test
                // through the static event.
                EslNetworkController.EslImageUpdateEvent -= onImage;
                EslController.Stop();
            }
        }

        [Fact]
        public void MacAddressRejectsMalformedTextAndRoundTrips()
        {
            // Colons, hyphens and dots are all accepted as separators, and hex digits are accepted
            // in either case.
            var mac = new MAC_Address("00:1a:B6-00.00:01");
            Assert.True(mac.IsValidEbs);
            Assert.Equal(0x001AB6000001UL, mac.Int64);
            Assert.Equal(mac, new MAC_Address(mac.ToHex48String()));
            Assert.Equal(mac, new MAC_Address(mac.ToString()));

            // A non-hex digit and a five-group address are both invalid. The last address parses
            // but is not accepted by IsValidEbs.
            Assert.False(new MAC_Address("00:1A:B6:00:00:0G").IsValid);
            Assert.False(new MAC_Address("00:1A:B6:00:01").IsValid);
            Assert.False(new MAC_Address("01:00:5E:00:00:01").IsValidEbs);
        }
    }
}
