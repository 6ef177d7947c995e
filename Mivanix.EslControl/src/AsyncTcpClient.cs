using System.Net.Sockets;

namespace Mivanix.EslControl
{
    /// <summary>
    /// One accepted TCP connection served by callbacks: received bytes go to ByteBuffer and
    /// ReceivedCallback; TransmitCallback is called whenever the line is idle so the owner can send.
    /// </summary>
    public class AsyncTcpClient
    {
        private const int IdleMs = 10;
        private NetworkStream _stream;

        public TcpClient ServerTcpClient { get; set; }
        public ByteBuffer ByteBuffer { get; } = new ByteBuffer();
        /// <summary>(client, isReconnected) when the connection is up.</summary>
        public Func<AsyncTcpClient, bool, Task> ConnectedCallback { get; set; }
        /// <summary>(client, remote) when the connection closed; remote when the other side closed it.</summary>
        public Func<AsyncTcpClient, bool, Task> ClosedCallback { get; set; }
        /// <summary>(client, number of buffered bytes) after bytes arrived.</summary>
        public Func<AsyncTcpClient, int, Task> ReceivedCallback { get; set; }
        public Func<AsyncTcpClient, Task> TransmitCallback { get; set; }

        public async Task RunAsync()
        {
            TcpClient client = ServerTcpClient;
            _stream = client.GetStream();
            bool remote = true;
            var buffer = new byte[1024];
            try
            {
                if (ConnectedCallback != null)
                    await ConnectedCallback(this, false);
                Task<int> read = null;
                while (client.Connected)
                {
                    read ??= _stream.ReadAsync(buffer, 0, buffer.Length);
                    if (await Task.WhenAny(read, Task.Delay(IdleMs)) == read)
                    {
                        int n = await read;
                        read = null;
                        if (n == 0)
                            break;
                        ByteBuffer.Enqueue(buffer, 0, n);
                        if (ReceivedCallback != null)
                            await ReceivedCallback(this, ByteBuffer.Count);
                    }
                    else if (TransmitCallback != null)
                    {
                        await TransmitCallback(this);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                remote = false;
            }
            finally
            {
                client.Dispose();
                if (ClosedCallback != null)
                    await ClosedCallback(this, remote);
            }
        }

        public Task Send(ArraySegment<byte> data) => _stream.WriteAsync(data.Array, data.Offset, data.Count);
    }
}
