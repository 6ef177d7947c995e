/*
 * Pushes notification changes and periodic liveness signals to every SignalR client of UserHub.
 * StartAsync attaches three handlers to NotificationsHandler's static events before the base class
 * starts the ping loop, and StopAsync detaches them; new notifications go to every client, while
 * removals go only to the affected user's group. ExecuteAsync wakes every PingInterval, pings
 * everyone, and, unless session timeouts are disabled, tells each user idle past
 * SessionIdleTimeout that the timeout has been reached.
 */
using EslCoreWebApplication.General;
using EslCoreWebApplication.Models;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends to the /userHub clients: new and dismissed notifications as they happen, and every
    /// PingInterval a ServerPing to all and TimeoutReached to the users idle past the timeout.
    /// </summary>
    public sealed class UserHubNotifier : BackgroundService
    {
        public static readonly TimeSpan PingInterval = TimeSpan.FromSeconds(15);
        private readonly IHubContext<UserHub> _hub;

        public UserHubNotifier(IHubContext<UserHub> hub)
        {
            _hub = hub;
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            // The events are static, so they hold a reference to this instance; the matching
            // removals in StopAsync keep a stopped notifier from receiving and sending more
            // events.
            NotificationsHandler.NotificationAdded += OnAdded;
            NotificationsHandler.NotificationRemoved += OnRemoved;
            NotificationsHandler.NotificationsRemoved += OnAllRemoved;
            return base.StartAsync(cancellationToken);
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            NotificationsHandler.NotificationAdded -= OnAdded;
            NotificationsHandler.NotificationRemoved -= OnRemoved;
            NotificationsHandler.NotificationsRemoved -= OnAllRemoved;
            return base.StopAsync(cancellationToken);
        }

        private void OnAdded(NotificationsHandler.Notification notification)
        {
            // The send task is not awaited, so the code raising the event does not wait for
            // delivery to the clients.
            _hub.Clients.All.SendAsync("AddNotification", NotificationModel.From(notification));
        }

        private void OnRemoved(string user, int id)
        {
            // Only connections in the user's group hear about the removal, whereas new
            // notifications are broadcast to all clients.
            _hub.Clients.Group(UserHub.GroupOf(user)).SendAsync("RemoveNotification", id);
        }

        private void OnAllRemoved(string user)
        {
            _hub.Clients.Group(UserHub.GroupOf(user)).SendAsync("RemoveNotifications");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using var timer = new PeriodicTimer(PingInterval);
            // The loop runs until stoppingToken is cancelled, at which point WaitForNextTickAsync
            // throws OperationCanceledException and the loop ends.
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                await _hub.Clients.All.SendAsync("ServerPing", stoppingToken);
                // Pings are still sent when timeouts are disabled; only the idle check is skipped.
                if (SessionTimeoutHelper.IsDisabled)
                {
                    continue;
                }
                // The same user matches on every tick while still idle, so TimeoutReached repeats
                // every 15 seconds; with a 10-minute timeout, it starts once 10 minutes have
                // passed since that user's last request.
                foreach (var user in AccountService.LastUserRequestReceived.Where(u => u.Value.Elapsed >= SessionTimeoutHelper.SessionIdleTimeout))
                {
                    await _hub.Clients.Group(UserHub.GroupOf(user.Key)).SendAsync("TimeoutReached", stoppingToken);
                }
            }
        }
    }
}
