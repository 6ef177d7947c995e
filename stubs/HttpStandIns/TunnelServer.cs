// Stand-in for the remote-access tunnel (balancer) server of RemoteAccessModel: it answers on its root, and on
// api/systemname/{name} accepts a name unless it is in Taken (409 with a reason).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HttpStandIns
{
    public sealed class TunnelServer : StandInServer
    {
        public HashSet<string> Taken { get; } = new(StringComparer.OrdinalIgnoreCase);

        protected override void Configure(WebApplication app)
        {
            app.MapGet("/", () => "tunnel server");
            app.MapGet("/api/systemname/{name}", (string name) => Taken.Contains(name)
                ? Results.Text("The name " + name + " is in use.", statusCode: StatusCodes.Status409Conflict) : Results.Text("ok"));
        }
    }
}
