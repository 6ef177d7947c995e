/*
 * Checks that settings and users are saved in backup zips and brought back from them, whether the
 * zip is uploaded by hand or kept on an SFTP server. Restore posts a zip as multipart form data
 * with importSystemSpecificSettings off. The tests then compare Settings.Default and
 * TableHelper.Users before and after. The SFTP test starts a local SshServer first, so its key
 * file, port, user and host key fingerprint can be fed to the connect form.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class BackupTests
    {
        /// <summary>
        /// The zip goes in a field named file with the file name backup.zip. System-specific
        /// settings are always left out of the restores made here.
        /// </summary>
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
            // £ is saved before the export, so the backup carries it. The $ and the new user bob
            // come afterwards, and the restore must undo them.
            Settings.Default.CurrencySymbol = "£";
            SettingsManager.Save();
            byte[] backup = await admin.GetByteArrayAsync("/Backup/ExportBackup");

            Settings.Default.CurrencySymbol = "$";
            SettingsManager.Save();
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Account/Register",
                Form(("username", "bob"), ("password", "Secret-123"), ("passwordConfirm", "Secret-123"), ("role", "User")))).StatusCode);
            // bob is registered with role User and must be found in the users table before the
            // restore.
            Assert.Contains(TableHelper.Users.Rows.Cast<System.Data.DataRow>(), r => (string)r["USER"] == "bob");

            HttpResponseMessage reply = await Restore(admin, backup);
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.True(JsonDocument.Parse(await reply.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean());
            Assert.Equal("£", Settings.Default.CurrencySymbol);
            // After the restore, bob is gone from the table and signing in as bob from a new
            // browser gets 400. admin1 existed when the backup was made, so that account can still
            // sign in.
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
            // € is set but not saved, so the check at the end shows that neither refused zip
            // changed the in-memory settings.
            Settings.Default.CurrencySymbol = "€";
            // Four bytes that are no zip at all are refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Restore(admin, new byte[] { 1, 2, 3, 4 })).StatusCode);

            using MemoryStream foreign = new();
            // A real zip holding only a settings.json is still refused, with success false.
            // leaveOpen true keeps the stream usable for ToArray after the archive is disposed.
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
        public async Task BackupIsExportedToSftpListedAndImportedFromItAndAWrongHostKeyIsRefused()
        {
            using SshServer sshd = new();
            // The backups folder must exist on the server before the setup points at it.
            Directory.CreateDirectory(Path.Combine(sshd.DataFolder, "backups"));
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            string key = Path.Combine(factory.DataRoot, "upload_key");
            File.Copy(sshd.ClientKeyFile, key);
            // Login fills the connect form for key-file sign-in with host key checking turned on,
            // and takes the fingerprint to expect as its argument.
            FormUrlEncodedContent Login(string fingerprint) => Form(("Ssh.Host", "127.0.0.1"), ("Ssh.Port", sshd.Port.ToString()), ("Ssh.UserName", sshd.UserName),
                ("Ssh.UseKeyFile", "true"), ("Ssh.KeyFilePath", key), ("Ssh.VerifyHostKey", "true"), ("Ssh.HostKeyFingerprint", fingerprint));

            // SHA256: followed by 43 characters has the shape of a SHA-256 fingerprint but does
            // not match the server's key. The connection is refused with 400 and a message naming
            // the host key.
            HttpResponseMessage refused = await admin.PostAsync("/Backup/ConnectSFTP", Login("SHA256:" + new string('A', 43)));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Host key", await refused.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Backup/ConnectSFTP", Login(sshd.HostKeyFingerprint))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/Backup/CompleteSFTPSetup", new { Hostname = "127.0.0.1", sshd.Port,
                Username = sshd.UserName, Path = "backups", IntervalValue = 2, IntervalUnit = (int)TemplateHelper.IntervalUnits.Hours })).StatusCode);
            // The saved file is read back as Settings, and the interval unit is stored by its enum
            // name, Hours.
            Settings saved = JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsManager.FilePath))!;
            Assert.Equal((true, "backups", 2, "Hours"), (saved.BackupSFTPEnabled, saved.BackupSFTPFolder, saved.BackupSFTPIntervalValue, saved.BackupSFTPIntervalUnit));

            Settings.Default.CurrencySymbol = "£";
            SettingsManager.Save();
            HttpResponseMessage export = await admin.PostAsync("/Backup/BackupToSftp", null);
            Assert.Equal(HttpStatusCode.OK, export.StatusCode);
            // BackupToSftp answers with the name of the uploaded file. That file must exist in the
            // server's backups folder and be the only name listed.
            string name = await export.Content.ReadAsStringAsync();
            Assert.True(File.Exists(Path.Combine(sshd.DataFolder, "backups", name)));
            Assert.Equal(new[] { name }, await admin.GetFromJsonAsync<string[]>("/Backup/GetSftpConfigfiles"));

            // $ is set without saving, and loading the backup from SFTP must bring back the £ it
            // was made with.
            Settings.Default.CurrencySymbol = "$";
            HttpResponseMessage import = await admin.PostAsync("/Backup/LoadConfigFileFromSftp", Form(("configFileName", name), ("importSystemSpecificSettings", "false")));
            Assert.True(JsonDocument.Parse(await import.Content.ReadAsStringAsync()).RootElement.GetProperty("success").GetBoolean());
            Assert.Equal("£", Settings.Default.CurrencySymbol);
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Backup/SetSFTPBackup", Form(("SFTPBackupEnabled", "false")))).StatusCode);
            // Turning SFTP backup off must be written to the settings file, not only changed in
            // memory.
            Assert.False(JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsManager.FilePath))!.BackupSFTPEnabled);
        }
    }
}
