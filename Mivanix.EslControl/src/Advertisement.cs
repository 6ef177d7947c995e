using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A BLE advertisement a gateway heard from a label. The kind comes from "type" ("ds" image
    /// state, "infoV3" battery and screen, "ib" beacon), or, without it, from the fields present.
    /// </summary>
    [JsonConverter(typeof(AdvertisementConverter))]
    public class Advertisement
    {
        public string Type { get; set; }
        public string Mac { get; set; }
        public int Rssi { get; set; }
    }

    /// <summary>Image state of a label: the image it shows and the error of its last update.</summary>
    public class DsAdvertisement : Advertisement
    {
        public int? ImgId { get; set; }
        public int Error { get; set; }
    }

    /// <summary>Label information: battery in percent and the screen code (hex).</summary>
    public class InfoV3Advertisement : Advertisement
    {
        public int Battery { get; set; }
        public string Screen { get; set; }
    }

    public class IbAdvertisement : Advertisement
    {
    }

    internal sealed class AdvertisementConverter : JsonConverter<Advertisement>
    {
        public override Advertisement Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using JsonDocument doc = JsonDocument.ParseValue(ref reader);
            JsonElement e = doc.RootElement;
            if (e.ValueKind != JsonValueKind.Object)
                return null;
            var fields = e.EnumerateObject().ToDictionary(p => p.Name.ToLowerInvariant(), p => p.Value);
            string type = fields.TryGetValue("type", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString().ToLowerInvariant() : "";
            Type kind = type switch
            {
                "ds" => typeof(DsAdvertisement),
                "infov3" => typeof(InfoV3Advertisement),
                "ib" => typeof(IbAdvertisement),
                _ when fields.ContainsKey("imgid") => typeof(DsAdvertisement),
                _ when fields.ContainsKey("battery") || fields.ContainsKey("screen") => typeof(InfoV3Advertisement),
                _ => null
            };
            if (kind != null)
                return (Advertisement)e.Deserialize(kind, options);
            return new Advertisement
            {
                Type = type,
                Mac = fields.TryGetValue("mac", out var m) && m.ValueKind == JsonValueKind.String ? m.GetString() : null,
                Rssi = fields.TryGetValue("rssi", out var r) && r.TryGetInt32(out int rssi) ? rssi : 0
            };
        }

        public override void Write(Utf8JsonWriter writer, Advertisement value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, (object)value, value.GetType() == typeof(Advertisement) ? typeof(object) : value.GetType(), options);
    }
}
