/*
 * Runs an endless accept loop on one TCP port and hands every accepted client to
 * ClientConnectedCallback on the thread pool. Progress and callback failures are reported as text
 * through the Message event. RunAsync returns only by throwing, and the listener is stopped on the
 * way out.
 */
using System.Net;
using System.Net.Sockets;

namespace Mivanix.EslControl
{
    /// <summary>Accepts TCP connections on IPAddress:Port and hands each to ClientConnectedCallback.</summary>
    public class AsyncTcpListener
    {
        public IPAddress IPAddress { get; set; } = IPAddress.IPv6Any;
        public int Port { get; set; }
        public Func<TcpClient, Task> ClientConnectedCallback { get; set; }
        public event EventHandler<AsyncTcpEventArgs> Message;

        public async Task RunAsync()
        {
            var listener = new TcpListener(IPAddress, Port);
            // Dual mode lets the default IPv6Any listener accept IPv4 clients as well.
            if (IPAddress.AddressFamily == AddressFamily.InterNetworkV6)
                listener.Server.DualMode = true;
            listener.Start();
            Message?.Invoke(this, new AsyncTcpEventArgs("Listening on " + listener.LocalEndpoint));
            try
            {
                // The loop has no exit condition; it ends only when Start or AcceptTcpClientAsync
                // throws, after which the finally block stops the listener.
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    Message?.Invoke(this, new AsyncTcpEventArgs("Client connected: " + client.Client.RemoteEndPoint));
                    // The task is discarded so the loop can accept the next client without waiting
                    // for this one to finish. A null callback, or any exception thrown from it,
                    // becomes a "Client error" message.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await ClientConnectedCallback(client);
                        }
                        catch (Exception e)
                        {
                            Message?.Invoke(this, new AsyncTcpEventArgs("Client error: " + e.Message));
                        }
                    });
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    public class AsyncTcpEventArgs : EventArgs
    {
        public string Message { get; }

        public AsyncTcpEventArgs(string message)
        {
            Message = message;
        }
    }
}
