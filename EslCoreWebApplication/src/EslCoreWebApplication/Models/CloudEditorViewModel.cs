/*
 * Models the cloud dashboard configuration form and the metadata reported alongside it. Each
 * property is seeded from stored application settings and live system state when an instance is
 * created. CloudConfigViewModel inherits the snapshot fields of ClientMetaData, so one object
 * carries both the editable endpoint and keys and the client status. ExtraMetaData instead
 * recomputes every value each time it is read.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;
    using Mivanix.EslControl.Properties;
    using System;
    using System.ComponentModel.DataAnnotations;

    public class CloudConfigViewModel : ClientMetaData
    {
        /// <summary>
        /// Falls back to a built-in endpoint when the stored setting is null, empty or whitespace.
        /// </summary>
        private string _cloudDashboardEndpoint = string.IsNullOrWhiteSpace(Settings.Default.CloudEndpoint) ? "https://eslcloud.example" : Settings.Default.CloudEndpoint;
        public string CloudDashboardEndpoint
        {
            get
            {
                // Both accessors trim every trailing slash and append exactly one, so "host/api//"
                // and "host/api" both read back as "host/api/".
                return _cloudDashboardEndpoint.TrimEnd('/') + "/";
            }
            set
            {
                _cloudDashboardEndpoint = value.TrimEnd('/') + "/";
            }
        }

        [RegularExpression(@"^[{|(]?([0-9a-fA-F]{8}[-]([0-9a-fA-F]{4}[-]){3}[0-9a-fA-F]{12})|([0-9a-fA-F]{32})[)|}]?$")]
        public string? CloudDashboardDefaultApiKey { get; set; } = Settings.Default.CloudDefaultApiKey.DecryptString().ToInsecureString();

        public string? SystemApiKey { get; set; } = Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString();
    }

    public class ClientMetaData
    {
        public TimeSpan TimeUntilNextPoll { get; set; } = Settings.Default.CloudPushInterval;
        /// <summary>
        /// These initializers run once per instance, so the send time and the offset record the
        /// moment of construction, not of serialization.
        /// </summary>
        public DateTime TimeOfSendingUtc { get; set; } = DateTime.UtcNow;
        public TimeSpan TimeZoneOffset { get; set; } = DateTimeOffset.Now.Offset;
        public string? SystemName { get; set; } = Settings.Default.CloudSystemName;
        public int LicenseRemainingDays { get; set; } = LicenseController.DaysUntilExpiry;
        public bool Active { get; set; } = Settings.Default.CloudActive;
        public string Version { get; set; } = "V1.5";
    }

    public class ExtraMetaData
    {
        /// <summary>
        /// Both IP values are empty strings unless the host is an EBS50.
        /// </summary>
        public string CurrentEthIP => SystemHelper.HostedOnEBS50 ? SystemHelper.GetIPAddress() : string.Empty;
        public string CurrentVPNIP => SystemHelper.HostedOnEBS50 ? SystemHelper.GetVPNIPAddress() : string.Empty;
        public bool IsEbs50 => SystemHelper.HostedOnEBS50;
        public string SoftwareVersion => EslCoreWebApplication.General.SystemUpdateHelper.CurrentSoftwareVersion;
        /// <summary>
        /// True only when both items of the firmware check tuple are true.
        /// </summary>
        public bool SoftwareUpdateAvailable => EslCoreWebApplication.General.SystemUpdateHelper.LatestFirmwareCheck.Item1
            && EslCoreWebApplication.General.SystemUpdateHelper.LatestFirmwareCheck.Item2;
    }
}
