/*
 * Checks an API key header against a configured key, and turns lists of gateways and labels into a
 * health summary on a CloudHealthResponse. IsAuthorized compares the single header value with the
 * configured key in fixed time. CloudHealthPolicy.Apply drops gateways and labels named in the
 * configured ignore lists, keeping only BLE devices. It counts connected gateways, then maps each
 * linked label's severity flags into failure and maintenance categories. Finally it writes counts,
 * status strings and reason messages onto the response. Ignore-list entries and device MACs both
 * pass through NormalizeId, so they match regardless of separators or case.
 */
using System.Security.Cryptography;
using System.Text;
using EslCoreWebApplication.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Mivanix.EslControl;

namespace EslCoreWebApplication.General
{
    public static class CloudHealthAuthentication
    {
        public const string HeaderName = "X-API-Key";
        public const string ConfigurationKey = "CloudHealth:ApiKey";

        /// <summary>
        /// A key that is only whitespace counts as not configured, and a null configuration gives
        /// false.
        /// </summary>
        public static bool IsConfigured(IConfiguration configuration)
            => !string.IsNullOrWhiteSpace(configuration?[ConfigurationKey]);

        /// <summary>
        /// Rejects the request when the key is unconfigured, the header is absent, or the header
        /// carries more than one value, so a request repeating X-API-Key is refused even if one
        /// copy is correct.
        /// </summary>
        public static bool IsAuthorized(Microsoft.AspNetCore.Http.IHeaderDictionary headers,
                                        IConfiguration configuration)
        {
            var expected = configuration?[ConfigurationKey];
            if (string.IsNullOrWhiteSpace(expected) ||
                headers == null ||
                !headers.TryGetValue(HeaderName, out var provided) ||
                provided.Count != 1)
            {
                return false;
            }

            var actual = provided[0];
            if (string.IsNullOrWhiteSpace(actual))
                return false;

            // The length check returns early on a mismatch, so the fixed-time comparison runs only
            // on equal-length arrays and its timing does not reveal where the bytes first differ.
            byte[] expectedBytes = Encoding.UTF8.GetBytes(expected);
            byte[] actualBytes = Encoding.UTF8.GetBytes(actual);
            return expectedBytes.Length == actualBytes.Length &&
                CryptographicOperations.FixedTimeEquals(expectedBytes, actualBytes);
        }
    }

    internal static class CloudHealthPolicy
    {
        /// <summary>
        /// Product, authentication and key problems form the configuration category; they are also
        /// folded into MaintenanceIssues.
        /// </summary>
        private const EslImageInfo.TotalStatusSeverity ConfigurationIssues =
            EslImageInfo.TotalStatusSeverity.ProductMissing |
            EslImageInfo.TotalStatusSeverity.AuthenticationError |
            EslImageInfo.TotalStatusSeverity.AssociationKeyMismatch;
        /// <summary>
        /// Every severity bit that counts toward maintenance; MaintenanceFlags drops any other bits
        /// of a label's status.
        /// </summary>
        private const EslImageInfo.TotalStatusSeverity MaintenanceIssues =
            EslImageInfo.TotalStatusSeverity.LinkedButOffline |
            EslImageInfo.TotalStatusSeverity.WeakConnectionCondition |
            EslImageInfo.TotalStatusSeverity.LowBattery |
            EslImageInfo.TotalStatusSeverity.EmptyBattery |
            EslImageInfo.TotalStatusSeverity.LabelForcedInactive |
            ConfigurationIssues;

        /// <summary>
        /// A gateway is BLE when the BleFlag bit is set in its variant, whatever other bits it
        /// carries.
        /// </summary>
        internal static bool IsBleGateway(EslBaseStationVariant variant) =>
            (variant & EslBaseStationVariant.BleFlag) != 0;

        /// <summary>
        /// True when at least one BLE gateway is not the EslConnectAPGateway variant; a null
        /// sequence makes ?. yield null, and the == true turns that into false.
        /// </summary>
        internal static bool HasFixedBleGateway(IEnumerable<EslBaseStationVariant> variants) =>
            variants?.Any(variant => IsBleGateway(variant) && variant != EslBaseStationVariant.EslConnectAPGateway) == true;

        /// <summary>
        /// Example: LinkedButOffline|LowBattery plus an unrelated bit, with no fixed BLE gateway,
        /// masks to LinkedButOffline|LowBattery and then to LowBattery alone.
        /// </summary>
        internal static EslImageInfo.TotalStatusSeverity MaintenanceFlags(EslImageInfo.TotalStatusSeverity status,
                                                                           bool hasFixedBleGateway)
        {
            status &= MaintenanceIssues;
            // Without a fixed BLE gateway, an offline label is not counted as a maintenance item.
            if (!hasFixedBleGateway)
                status &= ~EslImageInfo.TotalStatusSeverity.LinkedButOffline;
            return status;
        }

        /// <summary>
        /// ProductTypeMissing on an image counts only when the label lacks ProductMissing, which is
        /// counted as a configuration issue instead. Error counts only without Success or
        /// PendingUpdate, so Error|PendingUpdate is no failure. An empty image list gives false.
        /// </summary>
        internal static bool HasImageFailure(IEnumerable<UpdateFlags> imageStatuses, bool productMissing)
        {
            return imageStatuses.Any(status =>
                (!productMissing && status.HasFlag(UpdateFlags.ProductTypeMissing)) ||
                (status.HasFlag(UpdateFlags.Error) && (status & (UpdateFlags.Success | UpdateFlags.PendingUpdate)) == 0));
        }

        /// <summary>
        /// Overwrites every summary field of response; null gateways or labels act as empty lists,
        /// but configuration must be non-null because IgnoredIds reads its sections directly.
        /// </summary>
        internal static void Apply(CloudHealthResponse response,
                                   IEnumerable<EslBaseStation> gateways,
                                   IEnumerable<EslImageInfo> labels,
                                   bool hasApiUsers,
                                   IConfiguration configuration)
        {
            var ignoredGateways = IgnoredIds(configuration, "IgnoredGatewayIds");
            var ignoredLabels = IgnoredIds(configuration, "IgnoredEslMacs");
            // A gateway is monitored when it is BLE and its normalized MAC is not ignored. The
            // EslConnectAPGateway variant also needs hasApiUsers, and an ignore entry of
            // "eslconnect" drops it.
            var monitoredGateways = (gateways ?? Enumerable.Empty<EslBaseStation>())
                .Where(bs => IsBleGateway(bs.Variant) &&
                             (bs.Variant != EslBaseStationVariant.EslConnectAPGateway || hasApiUsers) &&
                             !ignoredGateways.Contains(NormalizeId(bs.MAC?.ToHex48String()))
                             && !(bs.Variant == EslBaseStationVariant.EslConnectAPGateway && ignoredGateways.Contains("eslconnect")))
                .ToList();
            // Computed from monitored gateways only, so an ignored fixed gateway does not keep
            // offline labels counted.
            bool hasFixedBleGateway = HasFixedBleGateway(monitoredGateways.Select(bs => bs.Variant));

            response.GatewayCount = monitoredGateways.Count;
            response.ConnectedGatewayCount = monitoredGateways.Count(bs => bs.Connected);
            // Both counts were assigned just above, so .Value cannot throw; a single disconnected
            // gateway makes GatewayStatus "Error".
            int disconnectedGatewayCount = response.GatewayCount.Value - response.ConnectedGatewayCount.Value;
            response.GatewayStatus = disconnectedGatewayCount > 0 ? "Error" : "OK";

            int monitoredCount = 0, activeCount = 0, failedImageCount = 0;
            int maintenanceCount = 0, offlineCount = 0, weakSignalCount = 0;
            int lowBatteryCount = 0, emptyBatteryCount = 0, configurationIssueCount = 0, inactiveCount = 0;
            // All non-ignored BLE labels count as monitored, and active ones as active. Every
            // later counter sees only linked labels.
            foreach (var image in (labels ?? Enumerable.Empty<EslImageInfo>())
                         .Where(image => image.MAC?.IsBle == true &&
                                                     !ignoredLabels.Contains(NormalizeId(image.MAC.ToHex48String()))))
            {
                monitoredCount++;
                if (image.IsActive)
                    activeCount++;
                if (!image.IsLinked)
                    continue;

                var status = image.TotalStatus;
                bool productMissing = status.HasFlag(EslImageInfo.TotalStatusSeverity.ProductMissing);
                // A label with no images that is not an EslConnect-managed image is reported as
                // ProductMissing, which also puts it in the configuration category.
                bool missingSupportedImage = image.Images.Count == 0 && !image.IsEslConnectManagedImage;
                if (HasImageFailure(image.Images.Select(img => img.Status), productMissing))
                    failedImageCount++;
                var flags = MaintenanceFlags(status, hasFixedBleGateway);
                if (missingSupportedImage)
                    flags |= EslImageInfo.TotalStatusSeverity.ProductMissing;
                // A label adds one to maintenanceCount however many flags it has, but it can raise
                // several category counters, so their sum can exceed maintenanceCount.
                if (flags != EslImageInfo.TotalStatusSeverity.NoError)
                    maintenanceCount++;
                if (flags.HasFlag(EslImageInfo.TotalStatusSeverity.LinkedButOffline))
                    offlineCount++;
                if (flags.HasFlag(EslImageInfo.TotalStatusSeverity.WeakConnectionCondition))
                    weakSignalCount++;
                if (flags.HasFlag(EslImageInfo.TotalStatusSeverity.LowBattery))
                    lowBatteryCount++;
                if (flags.HasFlag(EslImageInfo.TotalStatusSeverity.EmptyBattery))
                    emptyBatteryCount++;
                if ((flags & ConfigurationIssues) != EslImageInfo.TotalStatusSeverity.NoError)
                    configurationIssueCount++;
                if (flags.HasFlag(EslImageInfo.TotalStatusSeverity.LabelForcedInactive))
                    inactiveCount++;
            }

            response.EslCount = monitoredCount;
            response.ActiveEslCount = activeCount;
            response.FailedImageEslCount = failedImageCount;
            response.EslStatus = failedImageCount > 0 ? "Error" : "OK";
            // Only disconnected gateways or failed images make the overall status "Degraded";
            // maintenance findings never change it.
            response.Status = disconnectedGatewayCount > 0 || failedImageCount > 0 ? "Degraded" : "Healthy";

            response.MaintenanceStatus = maintenanceCount > 0 ? "Required" : "OK";
            response.MaintenanceEslCount = maintenanceCount;
            response.OfflineEslCount = offlineCount;
            response.WeakSignalEslCount = weakSignalCount;
            response.LowBatteryEslCount = lowBatteryCount;
            response.EmptyBatteryEslCount = emptyBatteryCount;
            response.ConfigurationIssueEslCount = configurationIssueCount;

            // Only non-zero categories produce a message, so a healthy system gets empty reason
            // arrays rather than null.
            var degradationReasons = new List<string>();
            if (disconnectedGatewayCount > 0)
                degradationReasons.Add($"{disconnectedGatewayCount} monitored BLE gateway(s) disconnected.");
            if (failedImageCount > 0)
                degradationReasons.Add($"{failedImageCount} linked BLE label(s) have unresolved image failures.");
            response.DegradationReasons = degradationReasons.ToArray();

            var maintenanceReasons = new List<string>();
            if (offlineCount > 0)
                maintenanceReasons.Add($"{offlineCount} linked BLE label(s) offline.");
            if (weakSignalCount > 0)
                maintenanceReasons.Add($"{weakSignalCount} linked BLE label(s) have weak signal.");
            if (lowBatteryCount > 0)
                maintenanceReasons.Add($"{lowBatteryCount} linked BLE label(s) have low batteries.");
            if (emptyBatteryCount > 0)
                maintenanceReasons.Add($"{emptyBatteryCount} linked BLE label(s) have empty batteries.");
            if (configurationIssueCount > 0)
                maintenanceReasons.Add($"{configurationIssueCount} linked BLE label(s) have product, image or authentication/key configuration issues.");
            if (inactiveCount > 0)
                maintenanceReasons.Add($"{inactiveCount} linked BLE label(s) deactivated.");
            response.MaintenanceReasons = maintenanceReasons.ToArray();
        }

        /// <summary>
        /// A missing section gives an empty set. Entries that normalize to an empty string are
        /// skipped, so a blank entry cannot match a device whose MAC is null.
        /// </summary>
        private static HashSet<string> IgnoredIds(IConfiguration configuration, string key)
            => new(configuration.GetSection("CloudHealth:" + key).GetChildren()
                .Select(entry => NormalizeId(entry.Value))
                .Where(id => id.Length > 0), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Example: " 00:1A-2B.3C " becomes "001a2b3c", and null becomes an empty string.
        /// </summary>
        private static string NormalizeId(string id)
            => (id ?? string.Empty).Trim().Replace(":", "").Replace("-", "").Replace(".", "").ToLowerInvariant();
    }
}
