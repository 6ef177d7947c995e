/*
 * Carries one gateway status message to event subscribers; the constructor sets it once.
 */
namespace Mivanix.EslControl
{
    public class GatewayStatusMessageReceivedEventArgs : EventArgs
    {
        public GatewayStatusMessage Message { get; }

        public GatewayStatusMessageReceivedEventArgs(GatewayStatusMessage message)
        {
            Message = message;
        }
    }
}
