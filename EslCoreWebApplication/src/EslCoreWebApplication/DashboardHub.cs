/*
 * SignalR hub for dashboard clients that only reports connects and disconnects to the shared
 * DashboardHubMethods, whose counter lets its timers skip pushing updates while nobody is
 * connected.
 */
using Microsoft.AspNetCore.SignalR;

namespace EslCoreWebApplication
{
    public class DashboardHub : Hub
    {
        private readonly DashboardHubMethods _dashboardHubMethods;

        public DashboardHub(DashboardHubMethods dashboardHubMethods)
        {
            _dashboardHubMethods = dashboardHubMethods;
        }

        public override async Task OnConnectedAsync()
        {
            _dashboardHubMethods.ClientConnected();
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            _dashboardHubMethods.ClientDisconnected();
            await base.OnDisconnectedAsync(exception);
        }
    }
}
