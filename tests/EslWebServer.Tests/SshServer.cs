using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Debian's OpenSSH server (/usr/sbin/sshd, package openssh-server) on a free loopback port, with its own
    /// config, host key, authorized key and SFTP start folder under a temporary folder. The current user logs
    /// in with the key in ClientKeyFile; SFTP sessions start in DataFolder.
    /// </summary>
    public sealed class SshServer : IDisposable
    {
        private readonly Process _sshd;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "sshd-test-" + Guid.NewGuid().ToString("N"));

        public string DataFolder => Path.Combine(Folder, "data");

        public string ClientKeyFile => Path.Combine(Folder, "client_key");

        public string UserName { get; } = Environment.UserName;

        public int Port { get; }

        /// <summary>The host key's fingerprint as `ssh-keygen -l` prints it ("SHA256:...").</summary>
        public string HostKeyFingerprint { get; }

        public SshServer()
        {
            Directory.CreateDirectory(DataFolder);
            Run("/usr/bin/ssh-keygen", "-q", "-t", "ed25519", "-N", "", "-f", Path.Combine(Folder, "host_key"));
            Run("/usr/bin/ssh-keygen", "-q", "-t", "ed25519", "-N", "", "-f", ClientKeyFile);
            HostKeyFingerprint = Run("/usr/bin/ssh-keygen", "-l", "-f", Path.Combine(Folder, "host_key.pub")).Split(' ')[1];
            if (Environment.UserName == "root")
            {
                Directory.CreateDirectory("/run/sshd"); // sshd's privilege separation folder, made by its service on a system
            }
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = Path.Combine(Folder, "sshd_config");
            File.WriteAllLines(config, new[]
            {
                "ListenAddress 127.0.0.1:" + Port, "HostKey " + Path.Combine(Folder, "host_key"), "PidFile none",
                "AuthorizedKeysFile " + ClientKeyFile + ".pub", "UsePAM no", "StrictModes no",
                "Subsystem sftp internal-sftp -d " + DataFolder,
            });
            string log = Path.Combine(Folder, "sshd.log");
            _sshd = Process.Start("/usr/sbin/sshd", new[] { "-D", "-E", log, "-f", config });
            for (int i = 0; !Accepts(Port); i++)
            {
                if (i == 100 || _sshd.HasExited)
                {
                    throw new InvalidOperationException("sshd did not start: " + (File.Exists(log) ? File.ReadAllText(log) : ""));
                }
                Thread.Sleep(100);
            }
        }

        private static bool Accepts(int port)
        {
            try
            {
                using TcpClient client = new("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string Run(string file, params string[] args)
        {
            using Process process = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        /// <summary>The SFTP/SSH form of the data-source wizard for this server; the key file is a copy (the wizard moves it).</summary>
        public (string, string)[] Fields(string fingerprint)
        {
            string key = Path.Combine(Folder, "key-" + Guid.NewGuid().ToString("N"));
            File.Copy(ClientKeyFile, key);
            return new[] { ("Ssh.Host", "127.0.0.1"), ("Ssh.Port", Port.ToString()), ("Ssh.UserName", UserName), ("Ssh.UseKeyFile", "true"), ("Ssh.KeyFilePath", key),
                ("Ssh.VerifyHostKey", "true"), ("Ssh.HostKeyFingerprint", fingerprint) };
        }

        public void Dispose()
        {
            _sshd.Kill(true);
            _sshd.WaitForExit();
            _sshd.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
