// Stand-in for the software update server (Settings.SoftwareDownloadRoot): serves the files of a
// folder laid out as SystemUpdateHelper reads them: "EBS-50/", "ESL Web Server/" and
// "ESL Web Server (BLE)/", each with version.txt ("<runtime id>:<a.b.c.d>;", on the EBS-50 also
// "latest-mender:<version>;") and, for the EBS-50, ebs-50-<version>.mender and ebs-50-<version>.sha256.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;

namespace HttpStandIns
{
    public sealed class UpdateServer : StandInServer
    {
        private readonly string _folder;

        public UpdateServer(string folder)
        {
            _folder = Path.GetFullPath(folder);
        }

        protected override void Configure(WebApplication app)
        {
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(_folder), ServeUnknownFileTypes = true });
        }
    }
}
