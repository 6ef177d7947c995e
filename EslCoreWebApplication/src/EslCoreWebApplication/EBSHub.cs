/*
 * SignalR hub for the station list page. On connect it records the connection's UI culture with
 * EBSHubMethods and sends the rendered list straight away. On disconnect it forgets the
 * connection. Clients can call OnBaseStationAction to have the list re-sent to themselves.
 */
using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;
using System.Threading;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    public class EBSHub : Hub
    {
        private readonly EBSHubMethods _EBSHubMethods;

        public EBSHub(EBSHubMethods EBSHubMethods)
        {
            _EBSHubMethods = EBSHubMethods;
        }

        public override async Task OnConnectedAsync()
        {
            // The culture is stored per connection so that later timer-driven updates render in
            // the same language.
            _EBSHubMethods.SetLanguageForConnection(Context.ConnectionId, Thread.CurrentThread.CurrentUICulture.Name);
            await base.OnConnectedAsync();
            // immediately send the first payload once the client is connected
            await _EBSHubMethods.SendEBSList(Context.ConnectionId);
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            _EBSHubMethods.RemoveClient(Context.ConnectionId);
            await base.OnDisconnectedAsync(exception);
        }

        public async Task OnBaseStationAction()
        {
            await _EBSHubMethods.SendEBSList(Context.ConnectionId);
        }
    }
}
