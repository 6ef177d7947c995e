// Stand-in for any HTTP endpoint an event action calls (a webhook receiver), for local tests only: it answers
// every request with 200, prints its method, path and query, headers and body, and keeps them in Requests.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HttpStandIns
{
    public sealed class Receiver : StandInServer
    {
        public sealed record Request(string Method, string Path, Dictionary<string, string> Headers, string Body);

        public ConcurrentQueue<Request> Requests { get; } = new();

        protected override void Configure(WebApplication app)
        {
            app.Run(async context =>
            {
                string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                var request = new Request(context.Request.Method, context.Request.Path + context.Request.QueryString,
                    context.Request.Headers.ToDictionary(h => h.Key, h => h.Value.ToString(), StringComparer.OrdinalIgnoreCase), body);
                Requests.Enqueue(request);
                Console.WriteLine(request.Method + " " + request.Path + "\n" + string.Concat(request.Headers.Select(h => h.Key + ": " + h.Value + "\n")) + "\n" + body);
                await context.Response.WriteAsync("ok");
            });
        }
    }
}
