/*
 * Pushes periodic dashboard data to every client of DashboardHub over SignalR. Two timers run from
 * construction until Dispose. Every 10 seconds a fresh OverViewModel is sent as UpdateDashboard.
 * Every second the time left until the next database synchronization is sent, together with the
 * synchronizing and paused flags. Both handlers do nothing while the connection count is zero;
 * DashboardHub keeps that count through ClientConnected and ClientDisconnected.
 */
using Microsoft.AspNetCore.SignalR;
using System.Data;
using System.Timers;
using Mivanix.EslControl;
using DataRow = System.Data.DataRow;
using EslCoreWebApplication.Models;

namespace EslCoreWebApplication
{
    public class DashboardHubMethods : IDisposable
    {
        private readonly IHubContext<DashboardHub> _hubContext;
        private System.Timers.Timer dashboardUpdateTimer;
        private System.Timers.Timer databaseSynchronizationTimer;
        /// <summary>
        /// This is changed only through Interlocked and read with Volatile.Read, because hub
        /// callbacks and timer callbacks run on different threads.
        /// </summary>
        private int _connectedUsers;

        public int ConnectedUsers => Volatile.Read(ref _connectedUsers);

        internal void ClientConnected() => Interlocked.Increment(ref _connectedUsers);
        internal void ClientDisconnected() => Interlocked.Decrement(ref _connectedUsers);

        public DashboardHubMethods(IHubContext<DashboardHub> hubContext)
        {
            _hubContext = hubContext;
            
            dashboardUpdateTimer = new System.Timers.Timer();
            dashboardUpdateTimer.Interval = 10000; // 10 seconds
            dashboardUpdateTimer.Elapsed += OnDashboardTimedUpdateEvent;

            dashboardUpdateTimer.Start();

            databaseSynchronizationTimer = new System.Timers.Timer();
            databaseSynchronizationTimer.Interval = 1000; // 1 second
            databaseSynchronizationTimer.Elapsed += OnDatabaseSynchronizationTimedUpdateEvent;

            databaseSynchronizationTimer.Start();
        }

        public void Dispose()
        {
            dashboardUpdateTimer.Dispose();
            databaseSynchronizationTimer.Dispose();
        }

        private void OnDashboardTimedUpdateEvent(Object source, ElapsedEventArgs e)
        {
            if (ConnectedUsers == 0) { return; }
            OverViewModel overView = new OverViewModel();
            _hubContext.Clients.All.SendAsync("UpdateDashboard", overView);
        }

        private void OnDatabaseSynchronizationTimedUpdateEvent(Object source, ElapsedEventArgs e)
        {
            if (ConnectedUsers == 0) { return; }
            // TimeToUpdate is compared with the current Unix time in seconds, so the result is the
            // number of seconds remaining; it goes negative once the scheduled time has passed.
            int timeToUpdate = EslDatabaseWatcher.TimeToUpdate - (int)DateTimeOffset.Now.ToUnixTimeSeconds();
            bool synchronizing = ProductTableHelper.Synchronizing;
            bool paused = DatabaseHelper.Paused;
            // Splits the seconds into hours, minutes and seconds; for example, 3725 gives 1 hour,
            // 2 minutes and 5 seconds, sent as 01:02:05.
            int hours = timeToUpdate / 3600;
            timeToUpdate -= hours * 3600;
            int minutes = timeToUpdate / 60;
            timeToUpdate -= minutes * 60;
            // A negative seconds part, such as -5 from a time five seconds past, reports
            // synchronizing even when the helper flag is false.
            if (timeToUpdate < 0)
            {
                synchronizing = true;
            }
            string textTimeToUpdate = string.Format("{0}:{1}:{2}", hours.ToString("D2"), minutes.ToString("D2"), timeToUpdate.ToString("D2"));
            _hubContext.Clients.All.SendAsync("UpdateDatabaseSynchronizationTime", textTimeToUpdate, synchronizing, paused);
        }
    }
}
