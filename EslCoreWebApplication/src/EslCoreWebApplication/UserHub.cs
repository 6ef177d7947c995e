using Microsoft.AspNetCore.SignalR;

namespace EslCoreWebApplication
{
    /// <summary>
    /// The signed-in user's live channel (/userHub, _UserUpdater.cshtml): notifications, idle
    /// timeout and the server's heartbeat. Each connection joins the group of its session user.
    /// </summary>
    public class UserHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            string user = Context.GetHttpContext()?.Session.GetString("user");
            if (!string.IsNullOrEmpty(user))
            {
                await Groups.AddToGroupAsync(Context.ConnectionId, GroupOf(user));
            }
            await base.OnConnectedAsync();
        }

        internal static string GroupOf(string user)
        {
            return "user:" + (user ?? string.Empty).ToLowerInvariant();
        }
    }
}
