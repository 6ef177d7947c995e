/*
 * Adds an application-builder step that hands services from the DI container to
 * CloudCommController and then starts cloud communication.
 */
using EslCoreWebApplication.Controllers;

namespace EslCoreWebApplication.Controllers
{
    public static class HttpCloudExtension
    {
        public static IApplicationBuilder UseCloudPosting(this IApplicationBuilder app)
        {
            // GetRequiredService throws if either service is unregistered, so startup stops before
            // cloud communication begins.
            var controllerInitializer = app.ApplicationServices.GetRequiredService<EslControllerInitializerSingleton>();
            var httpClientFactory = app.ApplicationServices.GetRequiredService<IHttpClientFactory>();
            CloudCommController.Configure(controllerInitializer, httpClientFactory);

            CloudCommController.RunCloudComm();

            return app;
        }
    }
}
