/// <summary>
/// An internal enum with two members, Status (0) and Response (1).
/// </summary>
internal enum G1MqttMessageType
{
    Status,
    Response
}
