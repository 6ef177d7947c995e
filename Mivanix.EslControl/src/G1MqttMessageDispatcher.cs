using System.Threading.Channels;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Handles received gateway messages one at a time, in order, on a worker of its own. The
    /// queue is bounded: EnqueueAsync waits while it is full.
    /// </summary>
    internal sealed class G1MqttMessageDispatcher
    {
        private readonly Channel<G1MqttInboundMessage> _queue = Channel.CreateBounded<G1MqttInboundMessage>(
            new BoundedChannelOptions(1000) { SingleReader = true, FullMode = BoundedChannelFullMode.Wait });
        private readonly Func<G1MqttInboundMessage, Task> _handler;
        private readonly Action<string> _logException;
        private readonly Task _worker;

        public G1MqttMessageDispatcher(Func<G1MqttInboundMessage, Task> handler, Action<string> logException)
        {
            _handler = handler;
            _logException = logException;
            _worker = Task.Run(RunAsync);
        }

        /// <summary>Throws OperationCanceledException once the dispatcher is stopped.</summary>
        public async Task EnqueueAsync(G1MqttInboundMessage message)
        {
            try
            {
                await _queue.Writer.WriteAsync(message).ConfigureAwait(false);
            }
            catch (ChannelClosedException e)
            {
                throw new OperationCanceledException("The message queue is stopped", e);
            }
        }

        /// <summary>Takes no more messages and waits until the queued ones are handled.</summary>
        public Task StopAsync()
        {
            _queue.Writer.TryComplete();
            return _worker;
        }

        private async Task RunAsync()
        {
            await foreach (G1MqttInboundMessage message in _queue.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                try
                {
                    await _handler(message).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logException("Error handling message from gateway " + message.GatewayId + ": " + e.Message);
                }
            }
        }
    }
}
