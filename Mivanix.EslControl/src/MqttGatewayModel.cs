/*
 * Decides which MQTT gateway variant a gateway ID belongs to and how many image requests each
 * variant may take. IDs are normalized and then matched case-insensitively against a fixed set of
 * G3 IDs; anything else, including a null ID, is treated as G1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivanix.EslControl
{
    public static class MqttGatewayModel
    {
        private static readonly HashSet<string> KnownG3GatewayIds = new(StringComparer.OrdinalIgnoreCase)
        {
            "ac233fc26be2",
            "ac233fc26ad2",
            "ac233fc26aa2",
            "ac233fc26bb2",
            "ac233fc26aca"
        };

        private const int G1ImageRequestCapacity = 6;
        private const int G3ImageRequestCapacity = 10;

        public static EslBaseStationVariant ResolveVariant(string gatewayId)
        {
            string normalized = NormalizeGatewayId(gatewayId);
            // For example, "AC:23:3F:C2:6B:E2" normalizes to "AC233FC26BE2", which matches the set
            // ignoring case, so it resolves to G3.
            return KnownG3GatewayIds.Contains(normalized)
                ? EslBaseStationVariant.G3
                : EslBaseStationVariant.G1;
        }

        public static bool IsMqttGateway(EslBaseStationVariant variant)
        {
            return variant == EslBaseStationVariant.G1 || variant == EslBaseStationVariant.G3;
        }

        public static bool HasConfiguredGateway(IEnumerable<EslBaseStationVariant> variants)
        {
            // A null sequence yields false rather than throwing.
            return variants?.Any(IsMqttGateway) == true;
        }

        public static int GetImageRequestCapacity(EslBaseStationVariant variant)
        {
            // Every variant other than G3, including non-MQTT ones, gets the G1 capacity of 6.
            return variant == EslBaseStationVariant.G3 ? G3ImageRequestCapacity : G1ImageRequestCapacity;
        }

        private static string NormalizeGatewayId(string gatewayId)
        {
            return (gatewayId ?? string.Empty)
                .Trim()
                .Replace(":", string.Empty)
                .Replace("-", string.Empty)
                .Replace(".", string.Empty);
        }
    }
}
