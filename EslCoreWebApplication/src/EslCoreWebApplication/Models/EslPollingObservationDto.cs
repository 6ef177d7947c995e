/*
 * JSON shape of one polled ESL observation with camelCase property names; the nullable fields stay
 * null when the payload omits them.
 */
namespace EslCoreWebApplication.Models
{
    using Newtonsoft.Json;

    public sealed class EslPollingObservationDto
    {
        [JsonProperty("mac")]
        public string Mac { get; set; } = string.Empty;

        [JsonProperty("rssi")]
        public int? Rssi { get; set; }

        [JsonProperty("batteryPercent")]
        public int? BatteryPercent { get; set; }

        [JsonProperty("imageId")]
        public long? ImageId { get; set; }
    }
}
