/*
 * Keeps one TCP connection to a base station behind IClientPortComm. Open and Close replace the
 * socket field under one lock. Read, Write and BytesToRead copy the field to a local first and
 * return 0 when it is null, so a closed link reads as no data rather than throwing.
 */
using System.Net;
using System.Net.Sockets;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The TCP link to a base station. Open never throws: a station that cannot be reached leaves
    /// the link closed and the station's I/O thread tries again.
    /// </summary>
    internal class TcpClientPortComm : IClientPortComm, IDisposable
    {
        private const int ConnectTimeout = 3000;
        /// <summary>
        /// Applies to sends and receives alike: a Receive or Send that blocks longer than 5 s
        /// throws a SocketException.
        /// </summary>
        private const int ReadTimeout = 5000;
        private readonly IPAddress _ip;
        private readonly ushort _port;
        private readonly EbsBaseStation _ebs;
        private readonly object _lock = new object();
        /// <summary>
        /// Null while closed; only a socket that finished connecting is ever stored here.
        /// </summary>
        private Socket _socket;

        public TcpClientPortComm(IPAddress ip, ushort port, EbsBaseStation ebs)
        {
            _ip = ip;
            _port = port;
            _ebs = ebs;
        }

        public IPAddress LocalIp => (_socket?.LocalEndPoint as IPEndPoint)?.Address;

        public string GetName() => _ip + ":" + _port;

        /// <summary>
        /// Connected reflects the last operation, so a peer that dropped can still look open until
        /// BytesToRead or a failed read notices.
        /// </summary>
        public bool IsOpen() => _socket?.Connected == true;

        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen())
                    return;
                CloseSocket();
                var socket = new Socket(_ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true, ReceiveTimeout = ReadTimeout, SendTimeout = ReadTimeout };
                try
                {
                    // A connect failure comes out of Wait as an AggregateException, which is why
                    // the log uses InnerException; a timeout throws its own exception so it
                    // reaches the same catch.
                    if (!socket.ConnectAsync(_ip, _port).Wait(ConnectTimeout))
                        throw new TimeoutException("connect timed out");
                    _socket = socket;
                }
                catch (Exception e)
                {
                    socket.Dispose();
                    EslNetworkController.LogMessage(_ebs, "Connect " + GetName() + ": " + (e.InnerException ?? e).Message);
                }
            }
        }

        /// <summary>Bytes waiting; a connection the station closed is closed here.</summary>
        public int BytesToRead()
        {
            Socket s = _socket;
            if (s == null)
                return 0;
            int available = s.Available;
            // Poll is also true when data is waiting, so "readable" with still zero bytes means
            // the peer closed its side; closing here turns IsOpen false, so the next Open
            // reconnects.
            if (available == 0 && s.Poll(0, SelectMode.SelectRead) && s.Available == 0)
                Close();
            return available;
        }

        /// <summary>Blocks until at least one byte arrives (up to the read timeout); 0 when the connection is gone.</summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            Socket s = _socket;
            return s == null ? 0 : s.Receive(buffer, offset, count, SocketFlags.None);
        }

        public int Write(Cmd cmd)
        {
            Socket s = _socket;
            if (s == null)
                return 0;
            byte[] packet = cmd.ToByteArray();
            return s.Send(packet);
        }

        public void Flush()
        {
        }

        public void Close()
        {
            lock (_lock)
                CloseSocket();
        }

        private void CloseSocket()
        {
            try
            {
                // Shutdown throws on a reset or disposed socket; ignoring that lets Dispose and
                // the null assignment still run.
                _socket?.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            _socket?.Dispose();
            _socket = null;
        }

        public void Dispose() => Close();
    }
}
