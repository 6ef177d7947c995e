namespace Mivanix.EslControl
{
    /// <summary>A message received from a gateway, waiting to be handled.</summary>
    internal sealed record G1MqttInboundMessage(string GatewayId, G1MqttMessageType MessageType, string Json);
}
