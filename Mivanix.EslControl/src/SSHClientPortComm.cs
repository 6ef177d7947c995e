/*
 * Runs text on a remote shell over SSH through SSH.NET. The constructor only stores the address,
 * port and credentials; Open connects and opens one interactive shell stream, and the write, read
 * and availability methods all go through that stream. Open must succeed before any data flows,
 * and Close disconnects the client. If nothing was opened, the read, write and status methods
 * return false, 0 or null instead of throwing.
 */
using Renci.SshNet;

namespace Mivanix.EslControl
{
    internal class SSHClientPortComm
    {
        System.Net.IPAddress Ip;
        UInt16 Port;
        string Name;
        ShellStream shellCli;
        string Pass;
        string Login;
        SshClient sshClient = null;

        public SSHClientPortComm(System.Net.IPAddress ip, UInt16 port, string login, string pass)
        {
            Ip = ip;
            Port = port;
            // A null address gives a name of just ":" followed by the port.
            Name = Ip?.ToString() + ":" + port.ToString();
            Login = login;
            Pass = pass;
        }

        public string GetName()
        {
            return Name;
        }

        public bool Open()
        {
            try
            {
                // The address, stored Port, login and password reach the client here, so it
                // connects on the port given to the constructor.
                sshClient = new SshClient(Ip.ToString(), Port, Login, Pass);
                sshClient.Connect();

                // The shell is requested with the address as the terminal name, 80 columns, 24
                // rows, 800 by 600 pixels and a 1024-byte buffer.
                shellCli = sshClient.CreateShellStream(Ip.ToString(), 80, 24, 800, 600, 1024);
                return true;
            }
            catch (Exception ex)
            {
                // A null address or a failed connection ends here: the error is logged and false
                // is returned, and any client already created stays in sshClient.
                EslNetworkController.LogException("OpeningSSH Client: " + ex.Message);
                return false;
            }
        }

        public void Close()
        {
            try
            {
                sshClient?.Disconnect();
            }
            catch (Exception ex)
            {
                EslNetworkController.LogException("Closing SSHClient: " + ex.Message);
            }
        }

        public bool IsOpen()
        {
            try
            {
                if (sshClient != null)
                    return sshClient.IsConnected;
                else
                    return false;
            }
            catch (Exception ex)
            {
                EslNetworkController.LogMessage("IsOpen: " + ex.Message);
                return false;
            }
        }

        public bool WriteCommand(string command)
        {
            // If both the client and the stream are missing, this returns false. A client without
            // a stream makes the write throw, and the catch turns that into false as well.
            if (sshClient == null && shellCli == null)
                return false;
            try
            {
                shellCli.WriteLine(command);
                return true;
            }
            catch (Exception ex)
            {
                EslNetworkController.LogMessage("WriteCommand: " + ex.Message);
                return false;
            }
        }

        public void Write(string data)
        {
            if (sshClient != null && shellCli != null)
                shellCli.Write(data);
        }

        public void Write(byte[] buffer, int len)
        {
            if (sshClient != null && shellCli != null)
                shellCli.Write(buffer, 0, len);
        }

        public bool DataAvailable()
        {
            try
            {
                if (sshClient != null && shellCli != null)
                    return shellCli.DataAvailable;
                else
                    return false;
            }
            catch (Exception ex)
            {
                EslNetworkController.LogMessage("DataAvailable: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null rather than an empty string when nothing was opened, so a caller can tell a
        /// missing connection from missing text.
        /// </summary>
        public string Read()
        {
            if (sshClient != null && shellCli != null)
                return shellCli.Read();
            else
                return null;
        }

        public int Read(byte[] dest, int offset, int maxlen)
        {
            if (sshClient != null && shellCli != null)
            {
                int len = shellCli.Read(dest, offset, maxlen);
                return len;
            }
            else
                return 0;
        }


    }
}
