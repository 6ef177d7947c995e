namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The health snapshot of GET api/health: overall status, BLE gateway and label counts, and
    /// the reasons for a degraded or maintenance state. Counts stay null until a policy fills them.
    /// </summary>
    public class CloudHealthResponse
    {
        public string Status { get; set; }
        public DateTimeOffset CheckedAtUtc { get; set; }
        public string ImageVersion { get; set; }
        public string ApplicationVersion { get; set; }
        public string GatewayStatus { get; set; }
        public string EslStatus { get; set; }
        public string MaintenanceStatus { get; set; }
        public int? GatewayCount { get; set; }
        public int? ConnectedGatewayCount { get; set; }
        public int? EslCount { get; set; }
        public int? ActiveEslCount { get; set; }
        public int? FailedImageEslCount { get; set; }
        public int? MaintenanceEslCount { get; set; }
        public int? OfflineEslCount { get; set; }
        public int? WeakSignalEslCount { get; set; }
        public int? LowBatteryEslCount { get; set; }
        public int? EmptyBatteryEslCount { get; set; }
        public int? ConfigurationIssueEslCount { get; set; }
        public string[] DegradationReasons { get; set; }
        public string[] MaintenanceReasons { get; set; }
        public string Error { get; set; }
        public string ErrorReference { get; set; }
    }
}
