/*
 * Carries one gateway response message to event subscribers; the constructor sets it once.
 */
namespace Mivanix.EslControl
{
    public class GatewayResponseMessageReceivedEventArgs : EventArgs
    {
        public GatewayResponseMessage Message { get; }

        public GatewayResponseMessageReceivedEventArgs(GatewayResponseMessage message)
        {
            Message = message;
        }
    }
}
