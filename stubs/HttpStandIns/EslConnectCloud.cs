// Stand-in for the ESLConnect cloud (EslKeySyncHelper, Settings.EslConnectEndpoint): one workspace whose API key it
// was started with. GET api/workspace answers 200 for that key in x-api-key (401 otherwise); POST api/eslkeys
// {"macs":[...]} answers {"keys":{mac:key}} with a key for each label address asked for (derived from the address,
// so the same label always gets the same key), except those in Unclaimed.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HttpStandIns
{
    public sealed class EslConnectCloud : StandInServer
    {
        public EslConnectCloud(string workspaceKey)
        {
            WorkspaceKey = string.IsNullOrEmpty(workspaceKey) ? "ews_" + Guid.NewGuid().ToString("N") : workspaceKey;
        }

        public string WorkspaceKey { get; }

        /// <summary>Label addresses the workspace has not claimed: no key is given for them.</summary>
        public HashSet<string> Unclaimed { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The key the cloud gives a label.</summary>
        public static string KeyFor(string mac) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(mac.ToUpperInvariant()))).Substring(0, 32);

        protected override void Configure(WebApplication app)
        {
            bool Authorized(HttpRequest request) => request.Headers["x-api-key"] == WorkspaceKey;
            app.MapGet("/", () => "ESLConnect cloud");
            app.MapGet("/api/workspace", (HttpRequest request) => Authorized(request) ? Results.Json(new { workspace = "stand-in" }) : Results.Unauthorized());
            app.MapPost("/api/eslkeys", async (HttpRequest request) =>
            {
                if (!Authorized(request))
                    return Results.Unauthorized();
                using JsonDocument body = await JsonDocument.ParseAsync(request.Body);
                var keys = body.RootElement.GetProperty("macs").EnumerateArray().Select(m => m.GetString())
                    .Where(m => !Unclaimed.Contains(m)).Distinct().ToDictionary(m => m, KeyFor);
                return Results.Json(new { keys });
            });
        }
    }
}
