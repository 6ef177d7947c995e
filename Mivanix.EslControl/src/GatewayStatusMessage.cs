using System.Text.Json.Serialization;
using Mivanix.EslControl.JsonConverters;

namespace Mivanix.EslControl
{
    /// <summary>A gateway's status report (topic /gw/{id}/status): the label advertisements it heard.</summary>
    public class GatewayStatusMessage
    {
        public string GatewayId { get; set; }
        [JsonConverter(typeof(FlexibleNullableDateTimeConverter))]
        public DateTime? Timestamp { get; set; }
        public List<Advertisement> Advertisements { get; set; }
    }
}
