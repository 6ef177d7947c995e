using System.Globalization;
using EslCoreWebApplication.General;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.FileProviders;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Starts the web server: registrations and the request pipeline.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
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
            services.AddControllersWithViews().AddViewLocalization();
            services.AddSignalR();
            services.AddHttpClient("EWSClient");
            services.AddHttpContextAccessor();
            services.AddDistributedMemoryCache();
            services.AddSession(options =>
            {
                options.Cookie.HttpOnly = true;
                options.Cookie.IsEssential = true;
            });
            services.AddLocalization();
            services.Configure<RequestLocalizationOptions>(options =>
            {
                CultureInfo[] cultures = { new("en"), new("nl") };
                options.DefaultRequestCulture = new RequestCulture("en");
                options.SupportedCultures = cultures;
                options.SupportedUICultures = cultures;
            });
            services.AddSingleton<EslControllerInitializerSingleton>();
        }

        public static void ConfigurePipeline(WebApplication app)
        {
            // Starts the controller at once instead of at the first request.
            app.Services.GetRequiredService<EslControllerInitializerSingleton>();

            app.UseMiddleware<RequestExceptionLoggingMiddleware>();
            app.UseExceptionHandler("/Home/Error");
            app.UseStaticFiles();
            string nodeModules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
            if (Directory.Exists(nodeModules))
            {
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(nodeModules),
                    RequestPath = "/lib",
                });
            }
            app.UseRouting();
            app.UseRequestLocalization();
            app.UseSession();
            app.UseMiddleware<EslControllerInitializerMiddleware>();
            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
        }
    }
}
