// Base of the HTTP stand-ins (software update server, licence registration tool): a small web
// server on 127.0.0.1 that writes one line per request to stdout.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace HttpStandIns
{
    public abstract class StandInServer : IDisposable
    {
        private WebApplication _app;

        /// <summary>The server's address, ending in '/'.</summary>
        public string Root { get; private set; }

        /// <summary>Starts listening on the port (0 picks a free one).</summary>
        public StandInServer Start(int port)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            _app = builder.Build();
            _app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine(GetType().Name + " " + context.Request.Method + " " + context.Request.Path + " " + context.Response.StatusCode);
            });
            Configure(_app);
            _app.StartAsync().GetAwaiter().GetResult();
            Root = _app.Urls.First().TrimEnd('/') + "/";
            return this;
        }

        protected abstract void Configure(WebApplication app);

        /// <summary>Blocks until the server is told to stop (Ctrl+C, SIGTERM).</summary>
        public void WaitForShutdown()
        {
            _app.WaitForShutdown();
        }

        public void Dispose()
        {
            _app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
