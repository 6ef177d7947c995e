/*
 * Decides whether an HTTP request is authenticated, first from the "user" session value and then
 * from a single x-api-key header. The session check has three paths. A deployment admin session
 * rechecks its credential file and policy on every request. A session opened while the users table
 * was disconnected is ended once the database is available again. Any other user must exist in the
 * users table. A failed check clears the session, except when an exception interrupts it. A valid
 * API key writes the resolved username into the session and removes any deployment admin marker.
 */
using System;
using Microsoft.AspNetCore.Http;
using Mivanix.EslControl;

namespace EslCoreWebApplication.General
{
    public sealed class EwsRequestAuthenticator : IEwsRequestAuthenticator
    {
        private const string UserSessionKey = "user";
        /// <summary>
        /// A value of "1" records that the session was accepted while the users table was
        /// disconnected.
        /// </summary>
        internal const string FallbackUsersSessionKey = "ewsFallbackUsers";
        private const string ApiKeyHeader = "x-api-key";
        private readonly DeploymentAdminAuthentication _deploymentAdmin;
        private readonly DeploymentAdminBootstrap _deploymentAdminBootstrap;

        public EwsRequestAuthenticator(DeploymentAdminAuthentication deploymentAdmin,
                                       DeploymentAdminBootstrap deploymentAdminBootstrap)
        {
            _deploymentAdmin = deploymentAdmin;
            _deploymentAdminBootstrap = deploymentAdminBootstrap;
        }

        public bool TryAuthenticate(HttpContext context)
        {
            if (HasValidSession(context))
                return true;

            return HasValidApiKey(context);
        }

        private bool HasValidSession(HttpContext context)
        {
            string username;
            try
            {
                username = context.Session.GetString(UserSessionKey);
            }
            catch (InvalidOperationException)
            {
                // Without an available session the request is treated as anonymous.
                return false;
            }

            if (string.IsNullOrWhiteSpace(username))
                return false;

            try
            {
                var users = TableHelper.Users;
                var isDeploymentAdminSession = DeploymentAdminAuthentication.IsDeploymentAdminSession(context);
                // A disconnected table marks the session as fallback. With a connected table, a
                // fallback session is ended once the database is available.
                if (!isDeploymentAdminSession &&
                    DeploymentAdminAuthentication.IsDisconnectedUsersTable(users))
                {
                    context.Session.SetString(FallbackUsersSessionKey, "1");
                }
                else if (!isDeploymentAdminSession &&
                         InvalidateRecoveredFallbackSession(context, users))
                {
                    return false;
                }

                if (isDeploymentAdminSession)
                {
                    // Without a usable bootstrap credential, the whole session is cleared, not
                    // just the admin marker.
                    if (!_deploymentAdminBootstrap.HasUsableCredential)
                    {
                        context.Session.Clear();
                        return false;
                    }

                    DeploymentAdminCredentialStatus credentialStatus = _deploymentAdmin
                        .GetCredentialStatus(out string credentialError);
                    _deploymentAdmin.ReportCredentialStatus(credentialStatus, credentialError);
                    if (credentialStatus != DeploymentAdminCredentialStatus.Available)
                    {
                        context.Session.Clear();
                        return false;
                    }

                    // Same test as IsConnectedUsersTableEmpty: a connected table with zero rows.
                    bool hasConnectedAccounts = users != null &&
                        !DeploymentAdminAuthentication.IsDisconnectedUsersTable(users) &&
                        users.Rows.Count == 0;
                    // The policy is checked on each request, so an admin session ends as soon as
                    // the current profile and database state no longer allow it.
                    var resetActive = Mivanix.EslSecurity.DeploymentAdminPolicy.CanAuthenticate(
                        System.Environment.GetEnvironmentVariable("EWS_DEPLOYMENT_PROFILE"),
                        username,
                        DeploymentAdminAuthentication.IsDatabaseAvailable(users),
                        hasConnectedAccounts);
                    if (resetActive)
                    {
                        return true;
                    }

                    context.Session.Clear();
                    return false;
                }

                // While the table is disconnected, any non-blank username is accepted.
                if (DeploymentAdminAuthentication.IsDisconnectedUsersTable(users))
                    return true;

                // Rows.Contains searches by primary key and throws without one; that exception
                // lands in the catch below and rejects the request.
                if (users.Rows.Contains(username))
                    return true;

                // Preserve local disconnected mode when no accounts have been created yet.
                if (!Mivanix.EslSecurity.DeploymentProfile.IsCloud && users.Rows.Count == 0 &&
                    string.Equals(username, "admin", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch
            {
                // An exception rejects the request but leaves the session as it was.
                return false;
            }

            // Reached only for a username not found in a connected users table.
            context.Session.Clear();
            return false;
        }

        /// <summary>
        /// Acts only when the session carries the fallback marker and the database now reports
        /// available. The logout reason is written after Clear so it survives for the next page.
        /// </summary>
        internal static bool InvalidateRecoveredFallbackSession(HttpContext context, System.Data.DataTable users)
        {
            if (context.Session.GetString(FallbackUsersSessionKey) != "1" ||
                !DeploymentAdminAuthentication.IsDatabaseAvailable(users))
            {
                return false;
            }

            context.Session.Clear();
            context.Session.SetString("logoutReason", "databaseChanged");
            context.Session.SetString("databaseChangeType", "restored");
            return true;
        }

        private static bool HasValidApiKey(HttpContext context)
        {
            // Exactly one non-blank header value is required; repeated or empty headers are
            // refused.
            if (!context.Request.Headers.TryGetValue(ApiKeyHeader, out var apiKeys) || apiKeys.Count != 1 ||
                string.IsNullOrWhiteSpace(apiKeys[0]))
            {
                return false;
            }

            try
            {
                var username = AccountTableHelper.RetrieveApiUserName(apiKeys[0], out System.Data.DataRow apiUserRow);
                if (string.IsNullOrWhiteSpace(username) || apiUserRow == null)
                    return false;

                context.Session.SetString(UserSessionKey, username);
                // Removes any deployment admin marker left in the session, so an API-key user
                // cannot inherit that admin session.
                DeploymentAdminAuthentication.ClearDeploymentAdminSession(context);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
