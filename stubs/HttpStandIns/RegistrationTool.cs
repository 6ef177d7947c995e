// Stand-in for the licence registration tool (Settings.LicenseRegistrationToolUrl): it refuses
// every request (activation of a code, fetching a licence), so no licence is issued here.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HttpStandIns
{
    public sealed class RegistrationTool : StandInServer
    {
        protected override void Configure(WebApplication app)
        {
            app.Run(async context =>
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                await context.Response.WriteAsync("Refused: this registration tool issues no licences.");
            });
        }
    }
}
