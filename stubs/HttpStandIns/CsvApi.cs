// Stand-in for an HTTP API that answers a product CSV file (the "HTTP API" data source, Connection.ApiCsv):
// serves the files of a folder (GET /products.csv); with a key, a request without the header x-api-key
// holding it is answered 401.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

namespace HttpStandIns
{
    public sealed class CsvApi : StandInServer
    {
        private readonly string _folder;
        private readonly string _key;

        public CsvApi(string folder, string key = null)
        {
            _folder = Path.GetFullPath(folder);
            _key = key;
        }

        protected override void Configure(WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                if (_key != null && context.Request.Headers["x-api-key"] != _key)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(_folder), ServeUnknownFileTypes = true });
        }
    }
}
