using System.Collections.Concurrent;

namespace EslCoreWebApplication.General
{
    /// <summary>
    /// Locks a user name for one address after repeated failed sign-ins; together with the
    /// "loginlimit" rate limit on Account/Authenticate it slows password guessing.
    /// </summary>
    public static class LoginAttemptTracker
    {
        public const int MaxFailures = 5;
        public static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(5);
        private static readonly ConcurrentDictionary<string, (int Failures, DateTime LastFailure)> Attempts = new();

        /// <summary>
        /// How long the sign-in stays locked, or null when it is not.
        /// </summary>
        public static TimeSpan? GetRetryAfter(string remoteIp, string username)
        {
            string key = Key(remoteIp, username);
            if (!Attempts.TryGetValue(key, out var attempts) || attempts.Failures < MaxFailures)
            {
                return null;
            }
            TimeSpan left = attempts.LastFailure + LockoutDuration - DateTime.UtcNow;
            if (left > TimeSpan.Zero)
            {
                return left;
            }
            Attempts.TryRemove(key, out _);
            return null;
        }

        /// <summary>
        /// Counts a failure; failures older than the lockout time are forgotten.
        /// </summary>
        public static void RecordFailure(string remoteIp, string username)
        {
            DateTime now = DateTime.UtcNow;
            Attempts.AddOrUpdate(Key(remoteIp, username), _ => (1, now),
                (_, a) => (now - a.LastFailure > LockoutDuration ? 1 : a.Failures + 1, now));
        }

        public static void RecordSuccess(string remoteIp, string username)
        {
            Attempts.TryRemove(Key(remoteIp, username), out _);
        }

        private static string Key(string remoteIp, string username)
        {
            return (remoteIp ?? string.Empty) + "|" + (username ?? string.Empty).Trim().ToLowerInvariant();
        }
    }
}
