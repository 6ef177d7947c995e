/*
 * Provides a built-in "admin" login for cloud deployment profiles, checked against a password hash
 * read from a file. TryAuthenticate first asks DeploymentAdminPolicy whether the login is allowed,
 * from the profile, username, database availability and whether the connected users table has no
 * rows. Only then does it read the hash file and verify the password. Credential-file problems are
 * logged once per distinct status and message, using a field guarded by a lock. Static helpers
 * classify the users table, set, test and clear the session marker, and resolve the hash file
 * location.
 */
using Microsoft.AspNetCore.Http;
using Mivanix.EslControl;
using Mivanix.EslSecurity;

namespace EslCoreWebApplication.General
{
    public sealed class DeploymentAdminAuthentication
    {
        public const string HashPathEnvironmentVariable = "EWS_FALLBACK_PASSWORD_HASH_PATH";
        public const string PersistentDataEnvironmentVariable = "EWS_PERSISTENT_DATA_DIR";
        /// <summary>
        /// IsDeploymentAdminSession also requires the "user" session value to equal Username, so
        /// this marker alone does not grant the admin session.
        /// </summary>
        public const string SessionKey = "ews-cloud-recovery-admin";
        public const string Username = "admin";
        private const string SessionValue = "true";
        private const string DefaultHashRelativePath = "secrets/recovery-admin.hash";
        private readonly string _profile;
        private readonly string _hashPath;
        /// <summary>
        /// Serializes the compare-and-set of _lastLoggedCredentialError in ReportCredentialStatus.
        /// </summary>
        private readonly object _credentialLogLock = new object();
        // Logs a repeated credential problem only once.
        private string _lastLoggedCredentialError;

        public DeploymentAdminAuthentication() : this(null, null)
        {
        }

        /// <summary>
        /// A null profile falls back to EWS_DEPLOYMENT_PROFILE, and a null or blank hashPath uses
        /// the lookup order in ResolveHashPath.
        /// </summary>
        public DeploymentAdminAuthentication(string profile, string hashPath)
        {
            _profile = profile ?? Environment.GetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE");
            _hashPath = ResolveHashPath(hashPath);
        }

        public bool IsEnabled => DeploymentProfile.IsCloudProfile(_profile);

        public string HashPath => _hashPath;

        /// <summary>
        /// Each step returns false on failure, in this order: policy, blank password, credential
        /// file, hash check. The file status is reported on every attempt that reaches it.
        /// </summary>
        public bool TryAuthenticate(string username, string password, System.Data.DataTable users,
                                    bool databaseAvailable)
        {
            // True only for a connected users table with zero rows.
            bool hasConnectedAccounts = IsConnectedUsersTableEmpty(users);
            if (!DeploymentAdminPolicy.CanAuthenticate(_profile, username, databaseAvailable, hasConnectedAccounts))
                return false;

            if (string.IsNullOrWhiteSpace(password))
                return false;

            DeploymentAdminCredentialStatus credentialStatus = GetCredentialStatus(
                out string encodedHash, out string credentialError);
            ReportCredentialStatus(credentialStatus, credentialError);
            if (credentialStatus != DeploymentAdminCredentialStatus.Available)
                return false;

            return PasswordHasher.Verify(password, encodedHash);
        }

        /// <summary>
        /// Public form that discards the hash text and exposes only the status and error message.
        /// </summary>
        public DeploymentAdminCredentialStatus GetCredentialStatus(out string error)
        {
            return GetCredentialStatus(out _, out error);
        }

        /// <summary>
        /// Available clears the memory so the next failure logs again. Missing, Missing, Available,
        /// Missing logs twice.
        /// </summary>
        public void ReportCredentialStatus(DeploymentAdminCredentialStatus status, string error)
        {
            lock (_credentialLogLock)
            {
                if (status == DeploymentAdminCredentialStatus.Available)
                {
                    _lastLoggedCredentialError = null;
                    return;
                }

                string messageIdentity = $"{status}: {error}";
                if (string.Equals(_lastLoggedCredentialError, messageIdentity, StringComparison.Ordinal))
                    return;

                _lastLoggedCredentialError = messageIdentity;
                EslController.LogException(
                    "Deployment administrator credential is unavailable at '" + _hashPath + "': " + error);
            }
        }

        /// <summary>
        /// Needs a connected users table and a true LoggingConnectionOK; any exception from that
        /// check counts as unavailable.
        /// </summary>
        public static bool IsDatabaseAvailable(System.Data.DataTable users)
        {
            if (users == null || IsDisconnectedUsersTable(users))
                return false;

            try
            {
                return LogTableHelper.LoggingConnectionOK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null table, or one whose name contains "(disconnected)" in any case, is treated as the
        /// disconnected placeholder.
        /// </summary>
        public static bool IsDisconnectedUsersTable(System.Data.DataTable users)
        {
            return users == null ||
                   users.TableName?.IndexOf("(disconnected)", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsConnectedUsersTableEmpty(System.Data.DataTable users)
        {
            return users != null && !IsDisconnectedUsersTable(users) && users.Rows.Count == 0;
        }

        /// <summary>
        /// False for a null context, outside the cloud profile, or when the marker or the "admin"
        /// user (any case) is missing.
        /// </summary>
        public static bool IsDeploymentAdminSession(Microsoft.AspNetCore.Http.HttpContext context)
        {
            return DeploymentProfile.IsCloud &&
                   context?.Session.GetString(SessionKey) == SessionValue &&
                   string.Equals(context.Session.GetString("user"), Username,
                                 StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets only the marker; the "user" session value must also be "admin" for
        /// IsDeploymentAdminSession to accept it.
        /// </summary>
        public static void SetDeploymentAdminSession(Microsoft.AspNetCore.Http.HttpContext context)
        {
            context.Session.SetString(SessionKey, SessionValue);
        }

        public static void ClearDeploymentAdminSession(Microsoft.AspNetCore.Http.HttpContext context)
        {
            context.Session.Remove(SessionKey);
        }

        /// <summary>
        /// Builds the admin account in memory with the Admin role and an empty notification list,
        /// without reading the users table.
        /// </summary>
        public static EslCoreWebApplication.Models.User CreateDeploymentAdminUser()
        {
            return new EslCoreWebApplication.Models.User
            {
                Username = Username,
                Role = "Admin",
                AutoUpdate = true,
                Notifications = new System.Collections.Generic.List<EslCoreWebApplication.Models.NotificationModel>()
            };
        }

        /// <summary>
        /// An explicit path beats the environment variable. A rooted value is used as is, and a
        /// relative one joins the persistent data root or local app data; "keys/a.hash" with root
        /// "/data" gives "/data/keys/a.hash". With no value, the default lands under the data root,
        /// else under LocalAppData/EslConnect.
        /// </summary>
        public static string ResolveHashPath(string configuredPath = null)
        {
            string dataRoot = PathHelper.GetPersistentDataRoot();
            string value = string.IsNullOrWhiteSpace(configuredPath)
                ? Environment.GetEnvironmentVariable(HashPathEnvironmentVariable)
                : configuredPath;
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Trim();
                if (Path.IsPathRooted(value))
                    return value;

                if (!string.IsNullOrWhiteSpace(dataRoot))
                    return Path.Combine(dataRoot, value);

                return Path.Combine(GetLocalDataRoot(), value);
            }

            if (!string.IsNullOrWhiteSpace(dataRoot))
                return Path.Combine(dataRoot, DefaultHashRelativePath);

            return Path.Combine(GetLocalDataRoot(), "EslConnect", DefaultHashRelativePath);
        }

        private static string GetLocalDataRoot()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Uses the application base directory when no local application data folder is
            // available.
            return string.IsNullOrWhiteSpace(path) ? AppContext.BaseDirectory : path;
        }

        /// <summary>
        /// The content is trimmed, so a whitespace-only file reports Empty. Only access and I/O
        /// errors become Unreadable; other exceptions propagate to the caller.
        /// </summary>
        private DeploymentAdminCredentialStatus GetCredentialStatus(out string encodedHash, out string error)
        {
            encodedHash = null;
            error = null;

            if (!File.Exists(_hashPath))
            {
                error = "password hash file does not exist";
                return DeploymentAdminCredentialStatus.Missing;
            }

            try
            {
                encodedHash = File.ReadAllText(_hashPath).Trim();
                if (string.IsNullOrWhiteSpace(encodedHash))
                {
                    error = "password hash file is empty";
                    return DeploymentAdminCredentialStatus.Empty;
                }

                return DeploymentAdminCredentialStatus.Available;
            }
            catch (UnauthorizedAccessException ex)
            {
                error = "password hash file cannot be read: " + ex.Message;
                return DeploymentAdminCredentialStatus.Unreadable;
            }
            catch (IOException ex)
            {
                error = "password hash file cannot be read: " + ex.Message;
                return DeploymentAdminCredentialStatus.Unreadable;
            }
        }
    }
}
