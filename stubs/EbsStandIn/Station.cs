// Stand-in for an EBS-30/40/41/50 base station device, for local tests only: a TCP server on 127.0.0.1
// that keeps the station settings in memory, answers the host's 'B' commands (empty payload = query,
// payload = set, reply with the same id), sends the 'P' keep-alive, acks SOFTWARE_DATA frames
// (.hex firmware upload) and carries 'E' frames to and from its simulated labels (SimLabel).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EbsStandIn
{
    public sealed class Station : IDisposable
    {
        public string Version = "IBUV0070";     // "IBU…" = EBS-40/41, "IBM…" = EBS-30
        public string LoadedLabelFirmware = "";
        public ulong Mac = 0x001AB6000001;
        public string Name = "EBS stand-in";
        public byte Channel = 11, DynamicPoll = 1, Radio = 0;
        public ushort PanId = 0x1234, LanId = 0x0001, MinLoad = 0, MaxLoad = 500;
        public int PollSeconds = 5, PingSeconds = 10;
        public int SoftwareFrames;
        public readonly List<SimLabel> Labels = new();
        /// <summary>Every line printed: "RX …" per received frame, "TX …" per sent frame, connection events.</summary>
        public readonly ConcurrentQueue<string> Lines = new();
        public event Action<string> Line;

        TcpListener listener;
        CancellationTokenSource cts;
        volatile Link link;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Station AddLabels(params string[] macs)
        {
            foreach (string m in macs)
                Labels.Add(new SimLabel(Frame.ParseMac(m.Trim())));
            return this;
        }

        /// <summary>Listens on 127.0.0.1:port (0 = any free port, see Port).</summary>
        public Station Start(int port = 0)
        {
            cts = new CancellationTokenSource();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoop(cts.Token);
            _ = TickLoop(cts.Token);
            return this;
        }

        public void Stop()
        {
            cts?.Cancel();
            listener?.Stop();
            link?.Close();
        }

        public void Dispose() => Stop();

        internal void Log(string s)
        {
            Lines.Enqueue(s);
            Line?.Invoke(s);
        }

        void Send(Link l, Frame f)
        {
            Log("TX " + f);
            l.Write(f.ToBytes());
        }

        async Task AcceptLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(ct); }
                catch { return; }
                link?.Close();      // one host at a time: a reconnecting host replaces the old link
                var l = new Link(c);
                foreach (var lb in Labels)
                    lb.Reported = false;
                link = l;
                Log("CONNECT " + c.Client.RemoteEndPoint);
                _ = Task.Run(() => Serve(l));
            }
        }

        void Serve(Link l)
        {
            try
            {
                Frame f;
                while ((f = Frame.Read(l.Stream, Log)) != null)
                {
                    Log("RX " + f);
                    if (f.Type == Frame.B)
                        OnBaseStationCommand(l, f);
                    else
                    {
                        Send(l, Frame.Bs(BsId.ACKNOWLEDGED));
                        var lb = Labels.Find(x => x.Mac == f.Mac);
                        if (lb != null)
                            foreach (var r in lb.Handle(this, f))
                                Send(l, r);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            l.Close();
            Log("DISCONNECT");
        }

        static byte[] Be(ushort v) => new[] { (byte)(v >> 8), (byte)v };
        static ushort U16(byte[] d, int i) => (ushort)(d[i] << 8 | d[i + 1]);

        void OnBaseStationCommand(Link l, Frame f)
        {
            byte[] d = f.Data, r = d;   // unknown ids (PURGE, PING, ENABLE_ENCRYPTION …) are echoed
            switch ((BsId)f.Id)
            {
                case BsId.RESET:        // no reply: the station reboots and the connection drops
                    l.Close();
                    return;
                case BsId.VERSION:
                    r = d.Length > 0 && d[0] == 2 ? [2, .. Encoding.ASCII.GetBytes(LoadedLabelFirmware)] : Encoding.ASCII.GetBytes(Version);
                    break;
                case BsId.RF_CHANNEL:
                    if (d.Length == 1)
                        Channel = d[0];
                    r = [Channel];
                    l.HasChannel = true;
                    break;
                case BsId.PAN_ID:
                    if (d.Length == 2)
                        PanId = U16(d, 0);
                    r = Be(PanId);
                    l.HasPan = true;
                    break;
                case BsId.LAN_ID:
                    if (d.Length == 2)
                        LanId = U16(d, 0);
                    r = Be(LanId);
                    break;
                case BsId.LOCAL_NAME:
                    if (d.Length > 0)
                        Name = Encoding.ASCII.GetString(d);
                    r = Encoding.ASCII.GetBytes(Name);
                    break;
                case BsId.MAC_ADDRESS:
                    if (d.Length >= 6)
                        Mac = d.Take(6).Aggregate(0UL, (v, b) => v << 8 | b);
                    r = new byte[8];
                    for (int i = 0; i < 6; i++)
                        r[i] = (byte)(Mac >> (40 - 8 * i));
                    break;
                case BsId.ENERGY_SCAN:  // one energy byte per channel
                    int from = d.Length >= 3 ? d[1] : 11, to = d.Length >= 3 ? d[2] : 26;
                    r = Enumerable.Range(from, Math.Max(0, to - from + 1)).Select(ch => (byte)(0x20 + ch)).ToArray();
                    break;
                case BsId.SOFTWARE_DATA:   // [seq] + data: ack with [seq]
                    SoftwareFrames++;
                    r = d.Length > 0 ? [d[0]] : d;
                    break;
                case BsId.SOFTWARE_EXECUTE:    // reply, then reboot into the new firmware
                    r = [];
                    Task.Delay(1000).ContinueWith(_ => Send(l, Frame.Bs(BsId.BOOT_EVENT)));
                    break;
                case BsId.ACTIVATE:     // [time(, variant, lan id, MAC range)]: reply the number of labels, 0 when stopping
                    r = [(byte)(d.Length > 0 && d[0] == 0 ? 0 : Labels.Count)];
                    break;
                case BsId.RF_TEST:
                    r = [0];
                    break;
                case BsId.MEMORY_STATS:
                    r = [0, 1, 0, 0];
                    break;
                case BsId.MIN_MAX_ESL_COUNT:
                    if (d.Length >= 4)
                    {
                        MinLoad = U16(d, 0);
                        MaxLoad = U16(d, 2);
                    }
                    r = [.. Be(MinLoad), .. Be(MaxLoad), (byte)Labels.Count];
                    break;
                case BsId.REPORT_ALL_ESLS:
                    r = Be((ushort)Labels.Count);
                    break;
                case BsId.DYNAMIC_POLL_INT_CMD:
                    if (d.Length == 1)
                        DynamicPoll = d[0];
                    r = [DynamicPoll];
                    break;
                case BsId.SELECT_RADIO_CMD:
                    if (d.Length == 1)
                        Radio = d[0];
                    r = [Radio];
                    break;
            }
            Send(l, Frame.Bs((BsId)f.Id, r));
            if (f.Id == (byte)BsId.REPORT_ALL_ESLS)
                foreach (var lb in Labels.Where(x => x.Associated))
                    Send(l, lb.Info());
        }

        /// <summary>Sends a label's input event (a button press) to the host; false when no host is connected or the label is unknown.</summary>
        public bool SendInput(string mac, byte input = 1)
        {
            var l = link;
            var lb = Labels.Find(x => x.Mac == Frame.ParseMac(mac.Trim()));
            if (l == null || l.Closed || lb == null)
                return false;
            Send(l, lb.Input(input));
            return true;
        }

        /// <summary>Keep-alive 'P' every PingSeconds; label reports every PollSeconds once the host knows channel and PAN id.</summary>
        async Task TickLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try { await Task.Delay(200, ct); }
                catch { return; }
                var l = link;
                if (l == null || l.Closed)
                    continue;
                var now = DateTime.UtcNow;
                if (PingSeconds > 0 && now - l.LastPing >= TimeSpan.FromSeconds(PingSeconds))
                {
                    l.LastPing = now;
                    l.Write([Frame.P]);
                }
                if (l.HasChannel && l.HasPan && now - l.LastPoll >= TimeSpan.FromSeconds(PollSeconds))
                {
                    l.LastPoll = now;
                    foreach (var lb in Labels.ToArray())
                        foreach (var f in lb.Tick(this))
                            Send(l, f);
                }
            }
        }

        sealed class Link
        {
            readonly TcpClient client;
            public readonly NetworkStream Stream;
            public volatile bool HasChannel, HasPan, Closed;
            public DateTime LastPing = DateTime.UtcNow, LastPoll = DateTime.MinValue;

            public Link(TcpClient c)
            {
                client = c;
                c.NoDelay = true;
                Stream = c.GetStream();
            }

            public void Write(byte[] b)
            {
                lock (this)
                {
                    try { Stream.Write(b); }
                    catch { Close(); }
                }
            }

            public void Close()
            {
                Closed = true;
                client.Close();
            }
        }
    }
}
