/*
 * Holds back requests until EslController has started. Each request starts initialization in the
 * background if no run is underway. While the controller is not initialized, health-check routes,
 * static files and two Home actions go through. Other requests are redirected to /Home/Waiting, or
 * to /Home/BootFailed once retries are exhausted.
 */
namespace EslCoreWebApplication
{
    /// <summary>
    /// Initializes EWS, and redirects the user if initialization is not yet complete.
    /// </summary>
    public class EslControllerInitializerMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly EslControllerInitializerSingleton _instance;

        public EslControllerInitializerMiddleware(RequestDelegate next, EslControllerInitializerSingleton instance)
        {
            _next = next;
            _instance = instance;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // The run is started without being awaited, so the request is not delayed by start-up.
            if (!_instance.InitializationUnderway)
            {
                Task.Run(() => _instance.InitializeAsync());
            }

            if (!_instance.IsInitialized)
            {
                if (IsCloudHealthRequest(context.Request.Path))
                {
                    await _next(context);
                    return;
                }
                // Requests that are not redirected, such as static files or the Waiting page
                // itself, fall through to the rest of the pipeline.
                ProcessRedirection(ref context);
                // A redirected request ends here, so no page runs before the controller is up.
                if (context.Response.StatusCode == StatusCodes.Status302Found) { return; }
            }
            await _next(context);
        }

        internal static bool IsCloudHealthRequest(PathString path)
        {
            // Let health-check routes (api/health and api/v{version}/health) through while start-up is still in progress.
            string pathValue = path.Value?.Trim('/') ?? string.Empty;
            string[] segments = pathValue.Split('/', StringSplitOptions.RemoveEmptyEntries);

            // Examples: /api/health/ splits into api and health and matches. /api/v2.1/health
            // matches because 2.1 parses as a version. /api/health/extra has three segments but
            // fails, because its middle segment does not start with v.
            if (segments.Length == 2)
            {
                return string.Equals(segments[0], "api", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(segments[1], "health", StringComparison.OrdinalIgnoreCase);
            }

            return segments.Length == 3 &&
                string.Equals(segments[0], "api", StringComparison.OrdinalIgnoreCase) &&
                segments[1].StartsWith("v", StringComparison.OrdinalIgnoreCase) &&
                System.Version.TryParse(segments[1][1..], out _) &&
                string.Equals(segments[2], "health", StringComparison.OrdinalIgnoreCase);
        }

        private void ProcessRedirection(ref HttpContext context)
        {
            if (System.IO.Path.HasExtension(context.Request.Path) || // Don't mess around with static resources.
                context.Request.Path.Equals(PathString.FromUriComponent("/Home/CheckIfRetryPossible")) || // Naughty navigation URLs to avoid.
                context.Request.Path.Equals(PathString.FromUriComponent("/Home/RestartEslController"))) { return; }

            // After the retries are used up, the boot-failure page replaces the waiting page; the
            // target page itself is not redirected, which avoids a redirect loop.
            if (_instance.RetryCountExceeded)
            {
                if (!context.Request.Path.Equals(PathString.FromUriComponent("/Home/BootFailed")))
                {
                    context.Response.Redirect("/Home/BootFailed");
                }
            }
            else if (!context.Request.Path.Equals(PathString.FromUriComponent("/Home/Waiting")))
            {
                context.Response.Redirect("/Home/Waiting");
            }
        }
    }
}
