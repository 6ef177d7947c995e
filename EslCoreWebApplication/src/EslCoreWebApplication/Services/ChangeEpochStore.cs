using System.Collections.Concurrent;

namespace EslCoreWebApplication.Services
{
    /// <summary>
    /// The moment of the latest change per change channel ("products-changes", "links-changes"),
    /// in Unix milliseconds, for clients that poll instead of holding an SSE stream open.
    /// </summary>
    public class ChangeEpochStore
    {
        private readonly ConcurrentDictionary<string, long> _lastUpdated = new();

        /// <summary>The latest change on the channel; 0 while there was none since the start.</summary>
        public long GetLastUpdated(string channel)
        {
            return _lastUpdated.TryGetValue(channel, out long last) ? last : 0;
        }

        /// <summary>Records a change now; the value always grows, also for changes within one millisecond.</summary>
        public long Touch(string channel)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return _lastUpdated.AddOrUpdate(channel, now, (_, last) => Math.Max(now, last + 1));
        }
    }
}
