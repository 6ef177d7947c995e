/*
 * Flattens a library notification into the shape the browser renders. From maps the notification
 * type to an icon class and a title, casts the importance enum to its number, and formats the time
 * as text.
 */
using Mivanix.EslControl;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// A notification as the browser shows it (_NotificationsPartial, the /userHub AddNotification message).
    /// </summary>
    public class NotificationModel
    {
        public int Id { get; set; }
        public int Importance { get; set; }
        /// <summary>The icon class (Material Design Iconic Font).</summary>
        public string Image { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string TimeAdded { get; set; }

        public static NotificationModel From(NotificationsHandler.Notification notification)
        {
            return new NotificationModel
            {
                Id = notification.Id,
                Importance = (int)notification.Importance,
                Image = notification.Type switch
                {
                    NotificationsHandler.NotificationType.Error => "zmdi-alert-octagon",
                    NotificationsHandler.NotificationType.Warning => "zmdi-alert-triangle",
                    _ => "zmdi-info",
                },
                Title = notification.Type.ToString(),
                Message = notification.Message,
                TimeAdded = notification.TimeAdded.ToString("yyyy-MM-dd HH:mm"),
            };
        }
    }
}
