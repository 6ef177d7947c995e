using Microsoft.AspNetCore.Http;
using Mivanix.EslSecurity;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// First setup of the cloud recovery administrator. The deployment provisions a password hash
    /// file (DeploymentAdminAuthentication.HashPath); until the administrator has set a recovery
    /// password of their own, the sign-in is a bootstrap session that may only set it. A marker
    /// file beside the hash records that this was done.
    /// </summary>
    public sealed class DeploymentAdminBootstrap
    {
        private const string SessionKey = "ews-cloud-recovery-bootstrap";
        private readonly DeploymentAdminAuthentication _authentication = new();

        public string LastError { get; private set; }

        private string MarkerPath
        {
            get { return _authentication.HashPath + ".configured"; }
        }

        public DeploymentAdminBootstrapState State
        {
            get
            {
                if (!_authentication.IsEnabled)
                {
                    return DeploymentAdminBootstrapState.Disabled;
                }
                return _authentication.GetCredentialStatus(out _) switch
                {
                    DeploymentAdminCredentialStatus.Available => File.Exists(MarkerPath) ? DeploymentAdminBootstrapState.RecoveryConfigured : DeploymentAdminBootstrapState.BootstrapPending,
                    DeploymentAdminCredentialStatus.Missing => DeploymentAdminBootstrapState.NotInitialized,
                    _ => DeploymentAdminBootstrapState.Invalid,
                };
            }
        }

        public bool HasUsableCredential
        {
            get { return State is DeploymentAdminBootstrapState.BootstrapPending or DeploymentAdminBootstrapState.RecoveryConfigured; }
        }

        public bool IsCurrentPassword(string password)
        {
            try
            {
                return PasswordHasher.Verify(password, File.ReadAllText(_authentication.HashPath).Trim());
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the hash file with the hash of the new password and marks the setup done.
        /// Throws when the files cannot be written; LastError tells of a lesser problem.
        /// </summary>
        public void SetRecoveryPassword(string password)
        {
            LastError = null;
            string temp = _authentication.HashPath + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(_authentication.HashPath));
            File.WriteAllText(temp, PasswordHasher.Hash(password));
            File.Move(temp, _authentication.HashPath, true);
            File.WriteAllText(MarkerPath, DateTime.UtcNow.ToString("O"));
            if (!OperatingSystem.IsWindows())
            {
                try
                {
                    File.SetUnixFileMode(_authentication.HashPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    LastError = "the access rights of the hash file could not be limited: " + ex.Message;
                }
            }
        }

        public static bool IsBootstrapSession(HttpContext context)
        {
            return context?.Session.GetString(SessionKey) == "true";
        }

        public static void SetBootstrapSession(HttpContext context)
        {
            context.Session.SetString(SessionKey, "true");
        }

        public static void ClearBootstrapSession(HttpContext context)
        {
            context.Session.Remove(SessionKey);
        }
    }
}
