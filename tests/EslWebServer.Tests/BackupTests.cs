using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class BackupTests
    {
        private static async Task<HttpResponseMessage> Restore(HttpClient admin, byte[] zip)
        {
            using MultipartFormDataContent form = new() { { new ByteArrayContent(zip), "file", "backup.zip" }, { new StringContent("false"), "importSystemSpecificSettings" } };
            return await admin.PostAsync("/Backup/ImportBackupFromZip", form);
        }

        [Fact]
        public async Task RestoringADownloadedBackupUndoesLaterChanges()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("id=\"exportBackupButton\"", await admin.GetStringAsync("/Backup"));
            Settings.Default.CurrencySymbol = "£";
            SettingsManager.Save();
            byte[] backup = await admin.GetByteArrayAsync("/Backup/ExportBackup");

            Settings.Default.CurrencySymbol = "$";
            SettingsManager.Save();
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Account/Register",
                Form(("username", "bob"), ("password", "Secret-123"), ("passwordConfirm", "Secret-123"), ("role", "User")))).StatusCode);
            Assert.Contains(TableHelper.Users.Rows.Cast<System.Data.DataRow>(), r => (string)r["USER"] == "bob");

            HttpResponseMessage reply = await Restore(admin, backup);
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.True(JsonDocument.Parse(await reply.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean());
            Assert.Equal("£", Settings.Default.CurrencySymbol);
            Assert.DoesNotContain(TableHelper.Users.Rows.Cast<System.Data.DataRow>(), r => (string)r["USER"] == "bob");
            Assert.Equal(HttpStatusCode.BadRequest, (await (await factory.CreateBrowserAsync()).PostAsync("/Account/Authenticate",
                Form(("Username", "bob"), ("Password", "Secret-123")))).StatusCode);
            await factory.SignInAsync("admin1", "Secret-123");
        }

        [Fact]
        public async Task CorruptOrForeignZipIsRefused()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Settings.Default.CurrencySymbol = "€";
            Assert.Equal(HttpStatusCode.BadRequest, (await Restore(admin, new byte[] { 1, 2, 3, 4 })).StatusCode);

            using MemoryStream foreign = new();
            using (ZipArchive zip = new(foreign, ZipArchiveMode.Create, true))
            {
                using StreamWriter writer = new(zip.CreateEntry("settings.json").Open());
                writer.Write("{\"CurrencySymbol\":\"X\"}");
            }
            HttpResponseMessage reply = await Restore(admin, foreign.ToArray());
            Assert.False(JsonDocument.Parse(await reply.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean());
            Assert.Equal("€", Settings.Default.CurrencySymbol);
        }

        [Fact]
        public async Task SftpBackupSettingsAreSavedAndAnUnreachableServerIsReported()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            HttpResponseMessage connect = await admin.PostAsync("/Backup/ConnectSFTP", Form(("Ssh.Host", "127.0.0.1"), ("Ssh.Port", closedPort.ToString()),
                ("Ssh.UserName", "backup"), ("Ssh.Password", "pw")));
            Assert.Equal(HttpStatusCode.BadRequest, connect.StatusCode);

            HttpResponseMessage complete = await admin.PostAsJsonAsync("/Backup/CompleteSFTPSetup",
                new { Hostname = "127.0.0.1", Port = closedPort, Username = "backup", Path = "/backups", IntervalValue = 2, IntervalUnit = (int)TemplateHelper.IntervalUnits.Hours });
            Assert.Equal(HttpStatusCode.OK, complete.StatusCode);
            Settings saved = JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsManager.FilePath))!;
            Assert.Equal((true, "/backups", 2, "Hours"), (saved.BackupSFTPEnabled, saved.BackupSFTPFolder, saved.BackupSFTPIntervalValue, saved.BackupSFTPIntervalUnit));
            Assert.Contains("\"Host\": \"127.0.0.1\"", File.ReadAllText(DatabaseSettings.FilePath));
            Assert.Equal(closedPort, DatabaseSettings.Default.BackupConnection.Ssh.Port);

            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/Backup/BackupToSftp", null)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/Backup/GetSftpConfigfiles")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Backup/SetSFTPBackup", Form(("SFTPBackupEnabled", "false")))).StatusCode);
            Assert.False(JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsManager.FilePath))!.BackupSFTPEnabled);
        }
    }
}
