/*
 * Startup hook that passes the container's IHttpContextAccessor to ApiClientHelper.Configure.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace EslCoreWebApplication.Controllers
{
    public static class HttpContextExtensions
    {
        public static IApplicationBuilder UseHttpContext(this IApplicationBuilder app)
        {
            // GetRequiredService throws unless IHttpContextAccessor was registered in services
            // first.
            ApiClientHelper.Configure(app.ApplicationServices.GetRequiredService<IHttpContextAccessor>());
            // Returns the same builder so pipeline calls can chain.
            return app;
        }
    }
}
