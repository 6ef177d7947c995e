// Stand-in for the Cloud Dashboard (Settings.CloudEndpoint): the api/... calls CloudCommController
// makes. Every call but api/isalive needs the dashboard's default key (x-api-key). Systems are
// kept in memory by name, each with the key it was given, the licence fingerprint it registered
// with, its poll interval and the status it posted (a full status, then changes merged into it).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HttpStandIns
{
    public sealed class CloudDashboard : StandInServer
    {
        public sealed class CloudSystem
        {
            public string Key { get; set; } = NewKey();
            public string Fingerprint { get; set; }
            public string PollInterval { get; set; }
            public bool Upgrading { get; set; }
            /// <summary>The last full status with the changes posted since merged into it.</summary>
            public JsonObject Status { get; set; }
            public int StatusPosts { get; set; }
            public int PartialPosts { get; set; }
        }

        public string DefaultApiKey { get; }

        /// <summary>The slowest poll interval allowed; null answers api/minimumpollspeed with 404.</summary>
        public TimeSpan? MinimumPollSpeed { get; set; } = TimeSpan.FromMinutes(1);

        public ConcurrentDictionary<string, CloudSystem> Systems { get; } = new(StringComparer.OrdinalIgnoreCase);

        public CloudDashboard(string defaultApiKey = null)
        {
            DefaultApiKey = (defaultApiKey ?? Guid.NewGuid().ToString()).ToUpperInvariant();
        }

        private static string NewKey() => Guid.NewGuid().ToString("N").ToUpperInvariant();

        protected override void Configure(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                if (context.Request.Path != "/api/isalive" && !string.Equals(context.Request.Headers["x-api-key"], DefaultApiKey, StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsync("Unknown API key");
                    return;
                }
                await next();
            });
            app.MapGet("/api/isalive", () => "alive");
            app.MapPost("/api/register", (string name, HttpRequest request) =>
            {
                string fingerprint = request.Headers["x-fingerprint"];
                if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest("No system name");
                if (Systems.TryAdd(name, new CloudSystem { Fingerprint = fingerprint })) return Results.Text(Systems[name].Key);
                if (Systems[name].Fingerprint == fingerprint) return Results.Json(new[] { Systems[name].Key, name }, statusCode: 302);
                string other = Add(name, fingerprint);
                return Results.Json(new[] { Systems[other].Key, other, "Name created: " + other }, statusCode: 302);
            });
            app.MapGet("/api/checkclientkeyandfingerprint", (string name, HttpRequest request) =>
            {
                string fingerprint = request.Headers["x-fingerprint"];
                if (name == null || !Systems.TryGetValue(name, out CloudSystem system)) return Results.NotFound("Unknown system");
                if (system.Fingerprint != fingerprint)
                {
                    // A copy of a registered system on another machine gets a name of its own
                    string clone = Add(name, fingerprint);
                    return Results.Json(new[] { Systems[clone].Key, clone }, statusCode: 410);
                }
                return system.Key == request.Headers["x-client-key"] ? Results.Ok() : Results.Text(system.Key, statusCode: 308);
            });
            app.MapGet("/api/minimumpollspeed", () => MinimumPollSpeed == null ? Results.NotFound() : Results.Text(MinimumPollSpeed.Value.ToString("c")));
            app.MapGet("/api/doesnameexist", (string name) => name != null && Systems.ContainsKey(name) ? Results.Ok() : Results.NotFound());
            app.MapGet("/api/isnameunique", (string name) => name != null && Systems.ContainsKey(name) ? Results.Conflict("Name in use") : Results.Ok());
            app.MapMethods("/api/renamesystem", new[] { "PATCH" }, (string currentName, string newName) =>
            {
                if (string.IsNullOrWhiteSpace(newName)) return Results.BadRequest("No new name");
                if (currentName == null || !Systems.TryGetValue(currentName, out CloudSystem system)) return Results.NotFound("Unknown system");
                if (!Systems.TryAdd(newName, system)) return Results.Conflict("Name in use");
                Systems.TryRemove(currentName, out _);
                system.Key = NewKey();
                return Results.Text(system.Key);
            });
            app.MapDelete("/api/records", (string name) => name != null && Systems.TryRemove(name, out _) ? Results.Ok() : Results.NotFound("Unknown system"));
            app.MapPost("/api/pollinterval", (string name, string newpolltime) => Change(name, s => s.PollInterval = newpolltime));
            app.MapPost("/api/startingupgrade", (string name) => Change(name, s => s.Upgrading = true));
            app.MapPost("/api/status", async (HttpRequest request) => Post(request, await JsonNode.ParseAsync(request.Body) as JsonObject, false));
            app.MapPost("/api/partialstatus", async (HttpRequest request) => Post(request, await JsonNode.ParseAsync(request.Body) as JsonObject, true));
        }

        /// <summary>Registers the name, or the first free "name-2", "name-3"...; the name it got.</summary>
        private string Add(string name, string fingerprint)
        {
            for (int i = 2; ; i++)
            {
                if (Systems.TryAdd(name + "-" + i, new CloudSystem { Fingerprint = fingerprint })) return name + "-" + i;
            }
        }

        private IResult Change(string name, Action<CloudSystem> change)
        {
            if (name == null || !Systems.TryGetValue(name, out CloudSystem system)) return Results.NotFound("Unknown system");
            lock (system) change(system);
            return Results.Ok();
        }

        /// <summary>
        /// Stores a full status, or merges the changes of a partial one (424 before any full status).
        /// The system is the one with the client key and fingerprint.
        /// </summary>
        private IResult Post(HttpRequest request, JsonObject status, bool partial)
        {
            CloudSystem system = Systems.Values.FirstOrDefault(s => s.Key == request.Headers["x-client-key"] && s.Fingerprint == request.Headers["x-fingerprint"]);
            if (system == null) return Results.Text("Unknown system key or fingerprint", statusCode: 401);
            if (status == null) return Results.UnprocessableEntity("No status");
            lock (system)
            {
                if (!partial)
                {
                    system.Status = status;
                    system.StatusPosts++;
                    return Results.Ok();
                }
                if (system.Status == null) return Results.StatusCode(StatusCodes.Status424FailedDependency);
                foreach (var part in status)
                {
                    if (part.Value is not JsonObject changes) continue;
                    if (system.Status[part.Key] is not JsonObject stored) system.Status[part.Key] = stored = new JsonObject();
                    foreach (var change in changes.ToList())
                    {
                        stored[change.Key] = change.Value?.DeepClone();
                    }
                }
                system.PartialPosts++;
                return Results.Ok();
            }
        }
    }
}
