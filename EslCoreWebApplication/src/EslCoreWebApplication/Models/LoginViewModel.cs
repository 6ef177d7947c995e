/*
 * Login page state, made of flags passed through the primary constructor or set afterwards, plus
 * live checks of the logging database connection and of whether any user rows exist.
 */
namespace EslCoreWebApplication.Models
{
    using Mivanix.EslControl;

    public class LoginViewModel(bool timedOut, bool firstUserCreated = false, bool databaseChanged = false)
    {
        public bool DatabaseConnected => LogTableHelper.LoggingConnectionOK;
        public bool TimedOut { get; set; } = timedOut;
        public bool FirstUserCreated { get; set; } = firstUserCreated;
        public bool RecoveryPasswordSet { get; set; }
        public bool DatabaseChanged { get; set; } = databaseChanged;
        public bool DatabaseRestored { get; set; }
        public bool DatabaseCachingReEnabled { get; set; }
        /// <summary>
        /// False when the users table is null, because the lifted comparison null &gt; 0 is false.
        /// </summary>
        public bool HasUsers => TableHelper.Users?.Rows.Count > 0;
        public bool DeploymentAdminSignInRequired { get; set; }
        public bool DeploymentAdminBootstrapPending { get; set; }
        /// <summary>
        /// Since DeploymentAdminCredentialAvailable defaults to true, this stays false until a
        /// caller both requires sign-in and clears availability.
        /// </summary>
        public bool DeploymentAdminCredentialUnavailable =>
            this.DeploymentAdminSignInRequired && !this.DeploymentAdminCredentialAvailable;
        public bool DeploymentAdminCredentialAvailable { get; set; } = true;
    }
}
