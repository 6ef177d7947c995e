/*
 * Wraps a serial port as an IClientPortComm. Open logs I/O and access errors instead of throwing,
 * so callers check IsOpen and retry; reads and writes go straight to the port with 5-second
 * timeouts.
 */
using System.IO.Ports;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The serial link to the radio of the EBS-50 the server runs on (115200 baud, 8N1).
    /// </summary>
    internal class TtyClientPortComm : IClientPortComm
    {
        private readonly SerialPort _port;

        public TtyClientPortComm(string ttyName)
        {
            _port = new SerialPort(ttyName, 115200, Parity.None, 8, StopBits.One) { ReadTimeout = 5000, WriteTimeout = 5000 };
        }

        public string GetName() => _port.PortName;

        public bool IsOpen() => _port.IsOpen;

        public void Open()
        {
            try
            {
                if (!_port.IsOpen)
                    _port.Open();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                EslNetworkController.LogMessage("Open " + _port.PortName + ": " + e.Message);
            }
        }

        public int BytesToRead() => _port.IsOpen ? _port.BytesToRead : 0;

        /// <summary>
        /// Throws TimeoutException when nothing arrives within 5 s, where the TCP link throws
        /// SocketException.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);

        public int Write(Cmd cmd)
        {
            byte[] packet = cmd.ToByteArray();
            _port.Write(packet, 0, packet.Length);
            // SerialPort.Write either queues every byte or throws, so the full length is the count
            // written.
            return packet.Length;
        }

        public void Flush() => _port.BaseStream.Flush();

        public void Close()
        {
            if (_port.IsOpen)
                _port.Close();
        }
    }
}
