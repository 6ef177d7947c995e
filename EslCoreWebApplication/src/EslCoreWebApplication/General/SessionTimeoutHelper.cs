using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using System.Diagnostics;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// Helper class for tracking and managing user session idle timeout.
    /// </summary>
    public static class SessionTimeoutHelper
    {
        /// <summary>
        /// Minimum allowed timeout value in seconds to prevent premature logouts.
        /// Any configured value below this will be treated as disabled.
        /// </summary>
        private const int MinimumTimeoutSeconds = 1;

        /// <summary>
        /// Records user activity timestamp for session timeout tracking.
        /// </summary>
        /// <param name="username">The username whose activity to record</param>
        public static void RecordActivity(string username)
        {
            // Replaces any earlier timer, so the idle time always counts from the latest recorded
            // request.
            EslCoreWebApplication.Services.AccountService.LastUserRequestReceived[username] = Stopwatch.StartNew();
        }

        /// <summary>
        /// Checks if user session has exceeded idle timeout and updates or clears session.
        /// Called on every request to track user activity and enforce timeout policy.
        /// Does not update timestamp for SignalR hub connections (polling traffic).
        /// </summary>
        /// <param name="context">The HTTP context for the current request</param>
        public static void UpdateActivity(HttpContext context)
        {
            // Get username from session
            string? username = context.Session.GetString("user");
            // Requests without a session user are neither timed out nor recorded.
            if (!string.IsNullOrEmpty(username))
            {
                // Check if timeout has been exceeded (only if timeout is enabled)
                if (AccountService.LastUserRequestReceived.TryGetValue(username, out Stopwatch? timer) &&
                    !IsDisabled &&
                    timer.Elapsed >= SessionIdleTimeout)
                {
                    // Clear the session - idle timeout exceeded
                    context.Session.Clear();
                }
                else
                {
                    // Check if this is a request to a SignalR hub
                    // Hub connections (e.g., /uiHub, /hub) should not reset the idle timeout
                    // because they poll frequently from the browser even when the user is idle
                    Endpoint? endpoint = context.GetEndpoint();
                    
                    // First check if endpoint has hub metadata
                    HubMetadata? hubMetadata = endpoint?.Metadata.GetMetadata<HubMetadata>();
                    // Hub traffic is skipped so the browser's frequent hub calls cannot keep an
                    // idle session alive.
                    if (hubMetadata != null)
                    {
                        // This is a hub connection request - don't update timestamp
                        // This prevents the frequent browser polling from keeping the session alive
                        return;
                    }
                    
                    // Update last activity time for non-hub requests
                    RecordActivity(username);
                }
            }
        }

        /// <summary>
        /// Property to check if timeout is disabled
        /// </summary>
        public static bool IsDisabled
        {
            // Zero or a negative value turns the idle timeout off.
            get { return Settings.Default.IdleTimeoutSeconds <= 0; }
        }

        /// <summary>
        /// The effective timeout value in seconds, respecting minimum limit.
        /// </summary>
        public static int EffectiveTimeoutSeconds
        {
            get
            {
                int timeout = Settings.Default.IdleTimeoutSeconds;
                // int.MaxValue seconds is about 68 years, so an elapsed timer never reaches the
                // limit.
                if (timeout <= 0) return int.MaxValue; // Effectively timeout becomes Int32.MaxValue (will never reach limit)
                // Positive values are at least 1 already, so this raises nothing unless the
                // minimum constant is changed.
                return Math.Max(MinimumTimeoutSeconds, timeout);
            }
        }

        /// <summary>
        /// Session idle timeout as TimeSpan (read-only property).
        /// </summary>
        public static TimeSpan SessionIdleTimeout
        {
            get { return TimeSpan.FromSeconds(EffectiveTimeoutSeconds); }
        }
    }
}
