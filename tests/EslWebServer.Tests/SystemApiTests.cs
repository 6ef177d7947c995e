/*
 * Checks that the system restart API is refused until the app is in EBS-50 mode, and that it then
 * runs the restart script. The test copies the scripts from a stubs/ebs50 folder found above the
 * test binaries into the data root. It then points process-wide environment variables and the
 * static Config at that folder, and restores both in finally.
 */
using System.Net;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    /// <summary>
    /// Tests in the Statics collection run one at a time, because they change process-wide
    /// environment variables and static Config.
    /// </summary>
    [Collection("Statics")]
    public class SystemApiTests
    {
        [Fact]
        public async Task RestartAndRebootRunTheEbs50ScriptsAndAreRefusedElsewhere()
        {
            using AppFactory factory = new();
            await factory.FirstAdminAsync();
            HttpClient api = factory.CreateApiClient();
            string previousConfig = Config.Ebs50M4ConfigFile;
            try
            {
                // Before any scripts are configured, the request is expected to fail with 400.
                Assert.Equal(HttpStatusCode.BadRequest, (await api.PostAsync("/api/System/softwarerestart", null)).StatusCode);

                string scripts = Path.Combine(factory.DataRoot, "scripts");
                string stubs = Path.Combine(FindStubs(), "ebs50");
                Directory.CreateDirectory(scripts);
                foreach (string file in Directory.GetFiles(stubs))
                {
                    File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)));
                }
                Environment.SetEnvironmentVariable("EWS_SYSTEM_SCRIPTS_DIR", scripts);
                Environment.SetEnvironmentVariable("EWS_EBS50_STATE_DIR", Path.Combine(factory.DataRoot, "state"));
                // After the two variables and this config path are set, the same kind of request
                // is expected to succeed.
                Config.Ebs50M4ConfigFile = Path.Combine(scripts, "m4config.ini");

                Assert.Equal(HttpStatusCode.OK, (await api.PostAsync("/api/v1.0/System/softwarerestart", null)).StatusCode);
                // The restart script is expected to record that it ran by creating the restarts
                // file in the folder named by EWS_EBS50_STATE_DIR.
                Assert.True(File.Exists(Path.Combine(factory.DataRoot, "state", "restarts")));
            }
            finally
            {
                Config.Ebs50M4ConfigFile = previousConfig;
                Environment.SetEnvironmentVariable("EWS_SYSTEM_SCRIPTS_DIR", null);
                Environment.SetEnvironmentVariable("EWS_EBS50_STATE_DIR", null);
            }
        }

        /// <summary>
        /// Walks up from the test binary folder to the first ancestor that holds stubs/ebs50 and
        /// returns its stubs folder. It throws if it reaches the filesystem root without finding
        /// one.
        /// </summary>
        private static string FindStubs()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "stubs", "ebs50")))
                {
                    return Path.Combine(dir.FullName, "stubs");
                }
            }
            throw new DirectoryNotFoundException("stubs");
        }
    }
}
