// Stand-in for an EBS-30/40/41/50 base station device, for local tests only: command line.
// dotnet run --project stubs/EbsStandIn -- --port 11002 --mac 00:1A:B6:00:00:01 --labels AA:BB:CC:DD:EE:01,AA:BB:CC:DD:EE:02
// While it runs, a line "input <label MAC> [input number, default 1]" on stdin sends that label's input event (button press).
namespace EbsStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var st = new Station();
            int port = 11002;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(v); break;
                    case "--mac": st.Mac = Frame.ParseMac(v); break;
                    case "--labels": st.AddLabels(v.Split(',', StringSplitOptions.RemoveEmptyEntries)); break;
                    case "--version": st.Version = v; break;
                    case "--name": st.Name = v; break;
                    case "--channel": st.Channel = byte.Parse(v); break;
                    case "--pan": st.PanId = Convert.ToUInt16(v, 16); break;
                    case "--lan": st.LanId = Convert.ToUInt16(v, 16); break;
                    case "--poll": st.PollSeconds = int.Parse(v); break;
                    case "--ping": st.PingSeconds = int.Parse(v); break;
                    default:
                        Console.Error.WriteLine("options: --port --mac --labels --version --name --channel --pan --lan --poll --ping");
                        return 2;
                }
            }
            st.Line += Console.WriteLine;
            st.Start(port);
            Console.WriteLine($"EBS stand-in {st.Version} {Frame.MacText(st.Mac)} listening on 127.0.0.1:{st.Port}");
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length >= 2 && words[0] == "input")
                        Console.WriteLine(st.SendInput(words[1], words.Length > 2 ? byte.Parse(words[2]) : (byte)1) ? "input sent" : "input not sent: no host or unknown label");
                }
            }) { IsBackground = true }.Start();
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            st.Stop();
            return 0;
        }
    }
}
