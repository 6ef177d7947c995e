/*
 * Builds and runs the web host. CreateApp registers services, builds the app and then configures
 * the pipeline; that order is required because the pipeline resolves registered singletons.
 * ConfigurePipeline first forces several singletons and static constructors to run, which starts
 * their background work and event subscriptions before any request. It then adds middleware in an
 * order that later steps depend on. MainService is one static instance shared by the whole
 * process.
 */
using System.Globalization;
using System.Threading.RateLimiting;
using Asp.Versioning;
using EslCoreWebApplication.Controllers;
using EslCoreWebApplication.General;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.FileProviders;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Starts the web server: registrations and the request pipeline.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The service behind the REST API; the API controllers read it when they are made.
        /// </summary>
        public static Mivanix.EslControl.EslService MainService { get; } = new Mivanix.EslControl.EslService();

        public static void Main(string[] args)
        {
            // Run blocks until the host shuts down.
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            ConfigureServices(builder.Services);
            WebApplication app = builder.Build();
            ConfigurePipeline(app);
            return app;
        }

        public static void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews().AddViewLocalization()
                .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new StringMatrixJsonConverter()));
            services.AddSignalR();
            services.AddHttpClient("EWSClient");
            services.AddHttpContextAccessor();
            services.AddDistributedMemoryCache();
            // The session cookie can't be read by scripts, and IsEssential lets it be set even
            // when cookie consent policies block non-essential cookies.
            services.AddSession(options =>
            {
                options.Cookie.HttpOnly = true;
                options.Cookie.IsEssential = true;
            });
            services.AddLocalization();
            services.Configure<RequestLocalizationOptions>(options =>
            {
                // Only English and Dutch are accepted; a request asking for any other culture
                // falls back to English.
                CultureInfo[] cultures = { new("en"), new("nl") };
                options.DefaultRequestCulture = new RequestCulture("en");
                options.SupportedCultures = cultures;
                options.SupportedUICultures = cultures;
            });
            services.AddSingleton<EslControllerInitializerSingleton>();
            services.AddSingleton<DashboardHubMethods>();
            services.AddSingleton<EBSHubMethods>();
            services.AddSingleton<ESLHubMethods>();
            services.AddTransient<IRazorPartialToStringRenderer, RazorPartialToStringRenderer>();
            services.AddScoped<AccountService>();
            // This single instance is shared by ProductsHubMethods and LinksHubMethods through
            // their constructors.
            services.AddSingleton<ChangeEpochStore>();
            services.AddSingleton<ProductsHubMethods>();
            services.AddScoped<ProductsCsvUploadService>();
            services.AddSingleton<LinksHubMethods>();
            services.AddScoped<LinksCsvUploadService>();
            services.AddSingleton(_ => new DeploymentAdminAuthentication());
            services.AddSingleton<DeploymentAdminBootstrap>();
            services.AddSingleton<IEwsRequestAuthenticator, EwsRequestAuthenticator>();
            services.AddHostedService<UserHubNotifier>();
            // A rejected request gets 429 with Retry-After of 60 seconds, which matches the
            // one-minute window below.
            services.AddRateLimiter(options =>
            {
                options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
                options.OnRejected = (context, _) =>
                {
                    context.HttpContext.Response.Headers.RetryAfter = "60";
                    return ValueTask.CompletedTask;
                };
                // Each client IP gets its own fixed window of 20 requests per minute. Requests
                // without a remote address all share the empty-string partition. The policy only
                // limits endpoints that ask for "loginlimit" by name.
                options.AddPolicy("loginlimit", context => RateLimitPartition.GetFixedWindowLimiter(
                    context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
                    _ => new FixedWindowRateLimiterOptions { PermitLimit = 20, Window = TimeSpan.FromMinutes(1) }));
            });
            services.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new ApiVersion(1, 0);
                // Requests without a version are treated as 1.0, and responses report the
                // supported versions in headers.
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.ReportApiVersions = true;
            }).AddMvc();
        }

        public static void ConfigurePipeline(WebApplication app)
        {
            // Product changes reach the SSE clients and the change epochs from the first reading on.
            app.Services.GetRequiredService<ProductsHubMethods>();
            // Resolving the singleton runs its constructor, which subscribes to the link-table
            // events.
            app.Services.GetRequiredService<LinksHubMethods>();
            // New links in the library's API service count against the licence's label limit.
            Mivanix.EslControl.EslService.SetEslLimitCheck(LicenseController.LicenseESLLimitReached);
            // Starts the controller at once instead of at the first request.
            app.Services.GetRequiredService<EslControllerInitializerSingleton>();
            Controllers.CalendarCommController.Start();
            // Attaches the midnight software version check (SystemUpdateHelper's static constructor).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(SystemUpdateHelper).TypeHandle);

            app.UseHttpContext();
            // The handler answers a failed request; the logging middleware inside it sees the exception first.
            app.UseExceptionHandler("/Home/Error");
            app.UseMiddleware<RequestExceptionLoggingMiddleware>();
            app.UseStaticFiles();
            // The /lib files are served only when node_modules exists under the content root;
            // otherwise those paths return 404.
            string nodeModules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
            if (Directory.Exists(nodeModules))
            {
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(nodeModules),
                    RequestPath = "/lib",
                });
                // The role hierarchy view loads touch-punch from /lib itself.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(Path.Combine(nodeModules, "jquery-ui-touch-punch")),
                    RequestPath = "/lib",
                });
            }
            // UseRouting comes before the rate limiter, so the limiter can read the endpoint's
            // named policy.
            app.UseRouting();
            app.UseRequestLocalization();
            app.UseSession();
            // This runs after UseSession, so the session is available when the activity is
            // recorded.
            app.Use(async (context, next) =>
            {
                SessionTimeoutHelper.UpdateActivity(context);
                await next();
            });
            // Controller initialization and authentication run before rate limiting, so a request
            // rejected there never counts against a limit.
            app.UseMiddleware<EslControllerInitializerMiddleware>();
            app.UseMiddleware<AuthenticationMiddleware>();
            app.UseRateLimiter();
            // Starts the cloud posting thread (once the controller is up and CloudActive is set).
            app.UseCloudPosting();
            // A bare path maps to Home/Index, and the id segment is optional.
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.MapHub<UserHub>("/userHub");
            app.MapHub<DashboardHub>("/dashboardHub");
            app.MapHub<EBSHub>("/EBSHub");
            app.MapHub<ESLHub>("/ESLHub");
        }
    }
}
