namespace Mivanix.EslControl
{
    /// <summary>A gateway's answer (topic /gw/{id}/response), e.g. action 2 "set_rsp" to an image request.</summary>
    public class GatewayResponseMessage
    {
        public int action { get; set; }
        public string method { get; set; }
        public int req_id { get; set; }
        public object version { get; set; }
        public GatewayResponsePayload payload { get; set; }
    }

    /// <summary>The outcome: no error yet means an interim acknowledgement; details hold it per label address.</summary>
    public class GatewayResponsePayload
    {
        public int? code { get; set; }
        public int? error { get; set; }
        public string message { get; set; }
        public Dictionary<string, G1JsonResponseDetail> details { get; set; }
    }

    public class G1JsonResponseDetail
    {
        public int? code { get; set; }
        public int? error { get; set; }
        public string message { get; set; }
    }
}
