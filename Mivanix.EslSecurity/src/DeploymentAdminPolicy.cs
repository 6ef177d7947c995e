using System;

namespace Mivanix.EslSecurity;

/// <summary>
/// Central policy for the recovery administrator that exists only in cloud deployments.
/// </summary>
public static class DeploymentAdminPolicy
{
    public const string Username = "admin";

    /// <summary>
    /// Username match trims and ignores case, so " Admin " qualifies. Outside cloud profiles this
    /// never grants access.
    /// </summary>
    public static bool CanAuthenticate(string? profile, string? username, bool databaseAvailable, bool usersTableEmpty)
    {
        if (!DeploymentProfile.IsCloudProfile(profile) ||
            !string.Equals(username?.Trim(), Username, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // A cloud installation must remain recoverable even if the database is
        // unavailable or its users table is empty.
        return !databaseAvailable || usersTableEmpty;
    }
}
