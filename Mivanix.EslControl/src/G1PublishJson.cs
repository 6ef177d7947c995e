using System.Text.Json.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>An image request to a gateway (topic /gw/{id}/action): action 2, method "set_req".</summary>
    public class G1PublishJson
    {
        [JsonPropertyName("action")] public int Action { get; set; }
        [JsonPropertyName("version")] public int Version { get; set; }
        [JsonPropertyName("method")] public string Method { get; set; }
        [JsonPropertyName("req_id")] public int ReqId { get; set; }
        [JsonPropertyName("payload")] public G1PublishJsonPayload Payload { get; set; }
    }

    /// <summary>The label key, the image and the labels (details, by address) it is for.</summary>
    public class G1PublishJsonPayload
    {
        [JsonPropertyName("key")] public string Key { get; set; }
        [JsonPropertyName("opcode")] public int Opcode { get; set; }
        [JsonPropertyName("single")] public bool Single { get; set; }
        [JsonPropertyName("img_id")] public int ImgId { get; set; }
        [JsonPropertyName("images")] public List<G1PublishJsonImage> Images { get; set; }
        [JsonPropertyName("details")] public Dictionary<string, Dictionary<string, object>> Details { get; set; }
    }

    /// <summary>One picture: compression, the screens it goes to and the base64 data.</summary>
    public class G1PublishJsonImage
    {
        [JsonPropertyName("compress")] public string Compress { get; set; }
        [JsonPropertyName("screen")] public List<string> Screen { get; set; }
        [JsonPropertyName("data")] public string Data { get; set; }
    }
}
