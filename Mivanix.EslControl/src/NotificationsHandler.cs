/*
 * Keeps one shared, capped list of notifications and, per user name, the set of ids that user
 * dismissed. Adding assigns an id and an importance and appends under a lock. Reading filters the
 * list by the caller's dismissed set. Dismissing records ids rather than deleting anything, so
 * other users still see those notifications. Each change raises its event after the lock is
 * released.
 */
namespace Mivanix.EslControl
{
    /// <summary>
    /// Notifications shown to every signed-in user until that user dismisses them. The web side
    /// listens to the events to push them to the browsers.
    /// </summary>
    public static class NotificationsHandler
    {
        public enum NotificationType
        {
            Info,
            Warning,
            Error,
        }

        /// <summary>How urgent a notification is; the badge colour follows the most urgent one.</summary>
        public enum Importance
        {
            ESL_STATUS,
            WARNINGS,
            ERRORS,
        }

        public sealed class Notification
        {
            public int Id { get; init; }
            public NotificationType Type { get; init; }
            public Importance Importance { get; init; }
            public string Message { get; init; }
            public DateTime TimeAdded { get; init; }
        }

        /// <summary>
        /// When a 101st notification arrives, the oldest is dropped for everyone; dismissed ids are
        /// not pruned.
        /// </summary>
        private const int MaxNotifications = 100;
        private static readonly object Lock = new();
        private static readonly List<Notification> Notifications = new();
        /// <summary>
        /// User names compare case-insensitively, and a null name is stored under the empty string.
        /// </summary>
        private static readonly Dictionary<string, HashSet<int>> Dismissed = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Incremented with Interlocked, so ids are unique and start at 1.
        /// </summary>
        private static int _lastId;

        public static event Action<Notification> NotificationAdded;
        public static event Action<string, int> NotificationRemoved;
        public static event Action<string> NotificationsRemoved;

        public static void AddNotification(string message, NotificationType type)
        {
            // Error maps to ERRORS, Warning to WARNINGS and Info to ESL_STATUS.
            var notification = new Notification
            {
                Id = Interlocked.Increment(ref _lastId),
                Type = type,
                Importance = type == NotificationType.Error ? Importance.ERRORS : type == NotificationType.Warning ? Importance.WARNINGS : Importance.ESL_STATUS,
                Message = message,
                TimeAdded = DateTime.Now,
            };
            lock (Lock)
            {
                Notifications.Add(notification);
                if (Notifications.Count > MaxNotifications)
                {
                    Notifications.RemoveAt(0);
                }
            }
            // The event is raised outside the lock, so handlers can call back into this class
            // without blocking other callers.
            NotificationAdded?.Invoke(notification);
        }

        /// <summary>The notifications the user has not dismissed, newest last.</summary>
        public static List<Notification> GetNotifications(string username)
        {
            lock (Lock)
            {
                Dismissed.TryGetValue(username ?? string.Empty, out HashSet<int> dismissed);
                // Returns a new list, so callers can keep it while notifications change.
                return Notifications.Where(n => dismissed == null || !dismissed.Contains(n.Id)).ToList();
            }
        }

        public static void RemoveNotification(string username, int notificationId)
        {
            lock (Lock)
            {
                // The id is not checked against the list, so dismissing an unknown id just records
                // it.
                GetDismissed(username).Add(notificationId);
            }
            NotificationRemoved?.Invoke(username, notificationId);
        }

        public static void RemoveNotifications(string username)
        {
            lock (Lock)
            {
                // Only ids present now are dismissed; notifications added later still show.
                GetDismissed(username).UnionWith(Notifications.Select(n => n.Id));
            }
            NotificationsRemoved?.Invoke(username);
        }

        private static HashSet<int> GetDismissed(string username)
        {
            username ??= string.Empty;
            if (!Dismissed.TryGetValue(username, out HashSet<int> dismissed))
            {
                Dismissed[username] = dismissed = new HashSet<int>();
            }
            return dismissed;
        }
    }
}
