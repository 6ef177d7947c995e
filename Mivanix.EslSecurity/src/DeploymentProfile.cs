using System;

namespace Mivanix.EslSecurity;

/// <summary>
/// Central interpretation of the ESL deployment profile. Cloud is exceptional; local
/// and unknown values deliberately retain the ordinary on-premises authentication policy.
/// </summary>
public static class DeploymentProfile
{
    public const string EnvironmentVariableName = "EWS_DEPLOYMENT_PROFILE";

    public const string Cloud = "cloud";

    /// <summary>
    /// Read on every access, so changes to the variable take effect without a restart.
    /// </summary>
    public static bool IsCloud => IsCloudProfile(Environment.GetEnvironmentVariable(EnvironmentVariableName));

    /// <summary>
    /// Null, blank or any other value is not cloud; " CLOUD " is.
    /// </summary>
    public static bool IsCloudProfile(string? profile) =>
        string.Equals(profile?.Trim(), Cloud, StringComparison.OrdinalIgnoreCase);
}
