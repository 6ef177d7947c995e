/*
 * Drives the /Database wizard with the same requests its pages send. Most steps answer with the
 * name of the next step as a JSON string, such as "_AskFrequency", and each test follows that
 * chain: source, table and columns, schedule, where the generated tables go, write permission and
 * overwrite mode, ending with a page that points to /Account/Login. After each run the tests check
 * DatabaseSettings.Default and the loaded products through ProductTableHelper. MariaDbServer runs
 * a real mariadbd process on loopback for the SQL tests, and the SFTP and SSH tests use an
 * SshServer.
 */
using System.Net;
using System.Text.Json;
using Mivanix.EslControl;

namespace EslWebServer.Tests
{
    /// <summary>The data-source wizard of /Database, driven with the requests its pages send.</summary>
    [Collection("Statics")]
    public class DatabaseWizardTests
    {
        /// <summary>
        /// Builds a multipart body with the UTF-8 text as a file field named "file" called
        /// products.csv, plus any extra plain string fields.
        /// </summary>
        internal static MultipartFormDataContent CsvFile(string text, params (string Key, string Value)[] fields)
        {
            var content = new MultipartFormDataContent { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text)), "file", "products.csv" } };
            foreach (var (key, value) in fields)
            {
                content.Add(new StringContent(value), key);
            }
            return content;
        }

        /// <summary>The finish of every source: schedule, system tables kept locally, read-only with local changes kept.</summary>
        internal static async Task FinishAsync(HttpClient admin, string afterSchedule = "_AskGeneratedTables")
        {
            // A schedule of one hour; callers pass another expected step for sources that ask
            // something else after the schedule.
            HttpResponseMessage schedule = await admin.PostAsync("/Database/SubmitSchedule", AppFactory.Form(("freqNumber", "1"), ("freqUnit", "Hours"), ("start", "2026-01-01T00:00:00Z")));
            Assert.Equal(afterSchedule, JsonSerializer.Deserialize<string>(await schedule.Content.ReadAsStringAsync()));
            HttpResponseMessage location = await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(("location", "Local")));
            string step = await location.Content.ReadAsStringAsync();
            // The response body is the assertion message, so a failing step shows what the server
            // said.
            Assert.True(location.StatusCode == HttpStatusCode.OK, step);
            // Only some answers ask about write access; it is refused here, which leads on to the
            // overwrite-mode step.
            if (step.Contains("_AskReadOnly"))
            {
                HttpResponseMessage permission = await admin.PostAsync("/Database/SubmitWritePermission", AppFactory.Form(("permission", "false")));
                Assert.Equal("_AskLocalOverWriteMode", JsonSerializer.Deserialize<string>(await permission.Content.ReadAsStringAsync()));
            }
            HttpResponseMessage finish = await admin.PostAsync("/Database/SubmitWriteLocalOverWriteMode", AppFactory.Form(("localOverWriteMode", "Never")));
            string done = await finish.Content.ReadAsStringAsync();
            Assert.True(finish.StatusCode == HttpStatusCode.OK, done);
            // The last step answers with a pointer to /Account/Login, the sign that the wizard is
            // complete.
            Assert.Contains("/Account/Login", done);
        }

        /// <summary>An uploaded CSV becomes the product source (Output/dbase.csv); a change file is then imported into it.</summary>
        [Fact]
        public async Task UploadedCsvBecomesTheProductSourceAndTakesAChangeFile()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("/Database/CSV", await admin.GetStringAsync("/Database/NewConnectionWizard"));
            Assert.Contains("upload(event)", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_CsvUpload"));

            // The CSV test connection is set up before the upload that uses it.
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Database/InitializeCsvTestConnection", null)).StatusCode);
            // Semicolon-separated with decimal commas; isNewSource marks this file as the start of
            // a new source, not a change file.
            HttpResponseMessage preview = await admin.PostAsync("/Database/CSVUpload", CsvFile("SKU;NAME;PRICE\nA1;Apple;1,20\nB2;Banana;0,99\n", ("isNewSource", "true")));
            Assert.Contains("tablePreview", await preview.Content.ReadAsStringAsync());
            // The column indices count from zero: SKU (0) is the primary key and the id, NAME (1)
            // the name.
            HttpResponseMessage table = await admin.PostAsync("/Database/SubmitNewCSVTable", AppFactory.Form(("headers[]", "SKU"), ("headers[]", "NAME"), ("headers[]", "PRICE"),
                ("primaryKey[]", "0"), ("id", "0"), ("name", "1")));
            Assert.Equal("_AskFrequency", JsonSerializer.Deserialize<string>(await table.Content.ReadAsStringAsync()));
            await FinishAsync(admin);

            Assert.Equal(DataRefreshMethod.Csv, DatabaseSettings.Default.Settings.Data.RefreshMethod);
            Assert.True(File.Exists(Path.Combine(factory.DataRoot, "Output", "dbase.csv")));
            // An exact lookup of "B2" returns only the Banana row.
            Assert.Equal("Banana", ProductTableHelper.GetProductData("B2", exactMatch: true).Single()["NAME"]);

            // After the wizard the session has to sign in again, so a new admin client is made.
            admin = await factory.SignInAsync("admin1", "Secret-123");
            HttpResponseMessage change = await admin.PostAsync("/Database/CsvUploadChangeFile", CsvFile("SKU;NAME;PRICE\nC3;Cherry;3,10\n"));
            Assert.Equal("_OkNewImport", JsonSerializer.Deserialize<string>(await change.Content.ReadAsStringAsync()));
            // A count of 3 shows the change file's row C3 was added to the two existing rows, not
            // put in their place.
            Assert.Equal(3, ProductTableHelper.ProductTableCount);
        }

        /// <summary>An HTTP API answering CSV (with a key header) becomes the source; editing it reads it again.</summary>
        [Fact]
        public async Task HttpApiCsvBecomesTheProductSource()
        {
            string folder = Directory.CreateTempSubdirectory("ews-csvapi").FullName;
            File.WriteAllText(Path.Combine(folder, "products.csv"), "SKU,NAME\nA1,Apple\nB2,Banana\n");
            // The API serves the CSV from this folder and needs "k1" as its key.
            using var api = new HttpStandIns.CsvApi(folder, "k1").Start(0);
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            (string, string)[] connection = { ("ApiCsv.Url", api.Root + "products.csv"), ("ApiCsv.Headers[0].Name", "x-api-key"), ("ApiCsv.Headers[0].Value", "k1") };
            // Adding a header row answers markup holding the next index, Headers[1].
            Assert.Contains("ApiCsv.Headers[1].Name", await (await admin.PostAsync("/Database/AddApiCsvHeaderRow", AppFactory.Form(connection))).Content.ReadAsStringAsync());

            HttpResponseMessage preview = await admin.PostAsync("/Database/ConnectApiCsv", AppFactory.Form(connection));
            Assert.Contains("tablePreview", await preview.Content.ReadAsStringAsync());
            await admin.PostAsync("/Database/SubmitNewCSVTable", AppFactory.Form(("primaryKey[]", "0"), ("id", "0"), ("name", "1")));
            await FinishAsync(admin);
            Assert.Equal("Banana", ProductTableHelper.GetProductData("B2", exactMatch: true).Single()["NAME"]);

            admin = await factory.SignInAsync("admin1", "Secret-123");
            Assert.Contains(api.Root + "products.csv", await admin.GetStringAsync("/Database/EditApiCsvConnection"));
            // The served file is rewritten with a third row, so reading it again is visible in the
            // count.
            File.WriteAllText(Path.Combine(folder, "products.csv"), "SKU,NAME\nA1,Apple\nB2,Banana\nC3,Cherry\n");
            // Testing the edited connection reads the data again, and the product count grows from
            // 2 to 3.
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/Database/TestEditedApiCsv", AppFactory.Form(connection))).StatusCode);
            Assert.Equal(3, ProductTableHelper.ProductTableCount);
        }

        /// <summary>Manual (CMS) mode reads no product source.</summary>
        [Fact]
        public async Task ManualCmsModeHasNoProductSource()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("ConnectManualCMS", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_ManualCMS"));
            HttpResponseMessage next = await admin.PostAsync("/Database/ConnectManualCMS", null);
            // Manual mode skips table, schedule and permission steps and goes straight to where
            // the generated tables go, which already completes the wizard.
            Assert.Equal("_AskGeneratedTables", JsonSerializer.Deserialize<string>(await next.Content.ReadAsStringAsync()));
            HttpResponseMessage finish = await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(("location", "Local")));
            Assert.Contains("/Account/Login", await finish.Content.ReadAsStringAsync());
            Assert.Equal(DataRefreshMethod.Disabled, DatabaseSettings.Default.Settings.Data.RefreshMethod);
            // The mode is checked both in memory and in the settings file read back from
            // DatabaseSettings.FilePath.
            Assert.Equal(DataRefreshMethod.Disabled, DatabaseSettings.FromJson(File.ReadAllText(DatabaseSettings.FilePath)).Settings.Data.RefreshMethod);
        }

        /// <summary>On an uploaded CSV source the id column is changed, the data read again, the connection re-applied; schedule and table status shown.</summary>
        [Fact]
        public async Task CurrentSourceIsChangedReloadedAndRepaired()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            await admin.PostAsync("/Database/InitializeCsvTestConnection", null);
            await admin.PostAsync("/Database/CSVUpload", CsvFile("SKU,NAME\nA1,Apple\nB2,Banana\n", ("isNewSource", "true")));
            await admin.PostAsync("/Database/SubmitNewCSVTable", AppFactory.Form(("primaryKey[]", "0"), ("id", "0"), ("name", "1")));
            await FinishAsync(admin);
            admin = await factory.SignInAsync("admin1", "Secret-123");

            Assert.Contains("Settings.Data.Columns.Id", await admin.GetStringAsync("/Database/ChangeDatabaseSettings"));
            // The id column becomes NAME while SKU stays the primary key.
            HttpResponseMessage saved = await admin.PostAsync("/Database/SaveSettings", AppFactory.Form(("Settings.Data.Columns.Id", "NAME"), ("Settings.Data.Columns.Description", "NAME"),
                ("Settings.Data.PrimaryKey", "SKU")));
            Assert.True(saved.StatusCode == HttpStatusCode.OK, await saved.Content.ReadAsStringAsync());
            // After the change, the exact lookup is by name: "Banana" finds the row whose SKU is
            // B2.
            Assert.Equal("B2", ProductTableHelper.GetProductData("Banana", exactMatch: true).Single()["SKU"]);

            Assert.Contains("Database synced", await (await admin.PostAsync("/Database/ReloadProductData", null)).Content.ReadAsStringAsync());
            JsonElement sync = JsonDocument.Parse(await admin.GetStringAsync("/Database/GetSynchronizationDetails")).RootElement;
            // The one-hour schedule from FinishAsync shows up as 3600 seconds.
            Assert.Equal(3600, sync.GetProperty("refreshScheduleIntervalSeconds").GetDouble());
            // The staging and trigger status lists the ESL_LINKS table.
            Assert.Contains("ESL_LINKS", await admin.GetStringAsync("/Database/StagingNTriggerStatus"));
            HttpResponseMessage reapplied = await admin.PostAsync("/Database/ReloadConnection", null);
            Assert.True(reapplied.StatusCode == HttpStatusCode.OK, await reapplied.Content.ReadAsStringAsync());
            // Re-applying the connection loads the same two rows again.
            Assert.Equal(2, ProductTableHelper.ProductTableCount);
        }

        /// <summary>The CSV on an SFTP server (OpenSSH, key login, host key checked) becomes the source; its status page tests it.</summary>
        [Fact]
        public async Task SftpCsvBecomesTheProductSource()
        {
            using var sftp = new SshServer();
            File.WriteAllText(Path.Combine(sftp.DataFolder, "products.csv"), "SKU,NAME\nA1,Apple\nB2,Banana\n");
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("Ssh.HostKeyFingerprint", await admin.GetStringAsync("/Database/LoadStep?LoadStep=SFTPConn"));
            // A host key fingerprint that does not match the server's is refused with 400.
            HttpResponseMessage refused = await admin.PostAsync("/Database/ConnectSFTP", AppFactory.Form(sftp.Fields("SHA256:not-a-fingerprint")));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            HttpResponseMessage connected = await admin.PostAsync("/Database/ConnectSFTP", AppFactory.Form(sftp.Fields(sftp.HostKeyFingerprint)));
            // The step name comes back as a raw JSON string, quotes included.
            Assert.Equal("\"_FileSelection\"", await connected.Content.ReadAsStringAsync());
            // The folder listing on the server shows the CSV file.
            Assert.Contains("products.csv", await admin.GetStringAsync("/Database/SftpRequestFolder?path=" + Uri.EscapeDataString(sftp.DataFolder)));
            HttpResponseMessage preview = await admin.PostAsync("/Database/SftpProcessSelectedCSVFile", AppFactory.Form(("path", sftp.DataFolder + "/products.csv")));
            Assert.Contains("tablePreview", await preview.Content.ReadAsStringAsync());
            await admin.PostAsync("/Database/SubmitNewCSVTable", AppFactory.Form(("primaryKey[]", "0"), ("id", "0"), ("name", "1")));
            await FinishAsync(admin);
            Assert.Equal("Banana", ProductTableHelper.GetProductData("B2", exactMatch: true).Single()["NAME"]);

            admin = await factory.SignInAsync("admin1", "Secret-123");
            Assert.Contains("SpecificServerStatus", await admin.GetStringAsync("/Database/SftpServersStatus"));
            Assert.Contains("Connected", await admin.GetStringAsync("/Database/SpecificServerStatus?source=data"));
            // a lost key file is repaired through the login form with a new one
            File.Delete(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath);
            Assert.Contains("keyFileMissing=True", await admin.GetStringAsync("/Database/SpecificServerStatus?source=data"));
            Assert.Contains("Ssh.KeyFilePath", await admin.GetStringAsync("/Database/EditSftpCredentials?source=data&keyFileMissing=True"));
            (string, string)[] repair = sftp.Fields(sftp.HostKeyFingerprint).Where(f => f.Item1 != "Ssh.UseKeyFile").Append(("source", "data")).Append(("keyFileMissing", "true")).ToArray();
            Assert.Equal(HttpStatusCode.Accepted, (await admin.PostAsync("/Database/EditSftpCredentials", AppFactory.Form(repair))).StatusCode);
            Assert.Contains("Connected", await admin.GetStringAsync("/Database/SpecificServerStatus?source=data"));
            // a changed server that does not answer keeps the stored key file
            (string, string)[] moved = sftp.Fields(sftp.HostKeyFingerprint).Select(f => f.Item1 == "Ssh.Port" ? (f.Item1, "9") : f).Append(("source", "data")).ToArray();
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("/Database/EditSftpCredentials", AppFactory.Form(moved))).StatusCode);
            // The refused edit does not remove the key file that is already stored.
            Assert.True(File.Exists(DatabaseSettings.Default.DataConnection.Ssh.KeyFilePath));
        }

        /// <summary>A MariaDB table (reached over SSH) becomes the product source; a wrong password is refused with the server's message.</summary>
        [Fact]
        public async Task MariaDbTableBecomesTheProductSource()
        {
            using var db = new MariaDbServer();
            // The product table has two rows in the shop database made by MariaDbServer.
            db.Sql("CREATE TABLE shop.products (sku VARCHAR(20) PRIMARY KEY, name VARCHAR(50), price DECIMAL(6,2)); INSERT INTO shop.products VALUES ('A1','Apple',1.20),('B2','Banana',0.99);");
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Contains("Sql.Host", await admin.GetStringAsync("/Database/SQLConn?Conn=Data"));

            HttpResponseMessage refused = await admin.PostAsync("/Database/ConnectSQL", AppFactory.Form(db.Fields("wrong")));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // The 400 body passes on the server's own "Access denied" message.
            Assert.Contains("Access denied", await refused.Content.ReadAsStringAsync());
            // the server reached through an SSH server's forwarded port
            using var ssh = new SshServer();
            (string, string)[] overSsh = db.Fields("pw").Where(f => f.Item1 != "Sql.ConnectionMethod" && f.Item1 != "Sql.Port")
                .Concat(new[] { ("Sql.ConnectionMethod", "OverSSH"), ("Sql.InitPort", db.Port.ToString()) }).Concat(ssh.Fields(ssh.HostKeyFingerprint)).ToArray();
            HttpResponseMessage connected = await admin.PostAsync("/Database/ConnectSQL", AppFactory.Form(overSsh));
            Assert.Equal("\"_TableSelection\"", await connected.Content.ReadAsStringAsync());
            Assert.Contains("products", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_TableSelection"));
            // Connecting again directly means the later steps use the direct connection.
            connected = await admin.PostAsync("/Database/ConnectSQL", AppFactory.Form(db.Fields("pw")));
            Assert.Equal("\"_TableSelection\"", await connected.Content.ReadAsStringAsync());
            Assert.Contains("From database", await admin.GetStringAsync("/Database/PreviewSQLTable?tableName=products"));
            // An empty table choice answers with a prompt to select a product table instead of the
            // next step.
            Assert.Contains("Select a product table", await (await admin.PostAsync("/Database/SubmitNewSQLTable", AppFactory.Form(("id", "0"), ("name", "1"), ("selectedTable", ""), ("primaryKey[]", "0")))).Content.ReadAsStringAsync());
            HttpResponseMessage table = await admin.PostAsync("/Database/SubmitNewSQLTable", AppFactory.Form(("id", "0"), ("name", "1"), ("selectedTable", "products")));
            Assert.Equal("_AskFrequency", JsonSerializer.Deserialize<string>(await table.Content.ReadAsStringAsync()));
            HttpResponseMessage bandwidth = await admin.PostAsync("/Database/SubmitSchedule", AppFactory.Form(("freqNumber", "1"), ("freqUnit", "Hours"), ("start", "2026-01-01T00:00:00Z")));
            // For a SQL source the schedule is followed by a bandwidth question, not by the
            // generated-tables step FinishAsync expects.
            Assert.Equal("_AskBandwidth", JsonSerializer.Deserialize<string>(await bandwidth.Content.ReadAsStringAsync()));
            await admin.PostAsync("/Database/SubmitDataOption", AppFactory.Form(("option", "None"), ("caching", "true")));
            // Keeping the system tables in the same database, shop, leads to the read-only
            // question.
            HttpResponseMessage location = await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(("location", "Same"), ("database", "shop")));
            Assert.Contains("_AskReadOnly", await location.Content.ReadAsStringAsync());
            // or into another database of another SQL server (here the same server under another name)
            Assert.Contains("Sql.Host", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_AskGeneratedTables"));
            // The other database has to exist, and user ews needs rights on it, before the wizard
            // can use it.
            db.Sql("CREATE DATABASE logs; GRANT ALL ON logs.* TO 'ews'@'localhost';");
            // The same login form, with Sql.Database set to logs, is sent together with location
            // Other.
            location = await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(db.Fields("pw").Select(f => f.Item1 == "Sql.Database" ? (f.Item1, "logs") : f).Append(("location", "Other")).ToArray()));
            Assert.Contains("_AskReadOnly", await location.Content.ReadAsStringAsync());
            // Granting write permission finishes the wizard.
            string finish = await (await admin.PostAsync("/Database/SubmitWritePermission", AppFactory.Form(("permission", "true")))).Content.ReadAsStringAsync();
            Assert.True(finish.Contains("/Account/Login"), finish);

            Assert.Equal("products", DatabaseSettings.Default.Settings.Tables.Data);
            Assert.Equal("Banana", ProductTableHelper.GetProductData("B2", exactMatch: true).Single()["name"]);
            // the system tables now live in the other database
            EslController.LogUserAction("admin1", "switched the source");
            // The logged action is read as root over the socket straight from logs.EVENTLOG.
            Assert.Contains("switched the source", MariaDbServer.Run("mariadb", "--no-defaults -S " + db.Socket + " -u root -e \"SELECT ACTION FROM logs.EVENTLOG\""));
            Assert.True(LinkTableHelper.LinkStagingAndTriggersOK);
        }

        /// <summary>Staging: "Make them now" makes the staging table, then the trigger (its own step), which carries staging rows to the products.</summary>
        [Fact]
        public async Task MariaDbStagingTableAndTriggerAreMadeThroughTheWizard()
        {
            using var db = new MariaDbServer();
            db.Sql("CREATE TABLE shop.products (sku VARCHAR(20) PRIMARY KEY, name VARCHAR(50)); INSERT INTO shop.products VALUES ('A1','Apple');");
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            await admin.PostAsync("/Database/ConnectSQL", AppFactory.Form(db.Fields("pw")));
            await admin.GetStringAsync("/Database/PreviewSQLTable?tableName=products");
            await admin.PostAsync("/Database/SubmitNewSQLTable", AppFactory.Form(("id", "0"), ("name", "1"), ("selectedTable", "products")));
            await admin.PostAsync("/Database/SubmitSchedule", AppFactory.Form(("freqNumber", "1"), ("freqUnit", "Hours"), ("start", "2026-01-01T00:00:00Z")));
            // The PermissionStaging data option makes the wizard ask for a staging table after the
            // location step.
            await admin.PostAsync("/Database/SubmitDataOption", AppFactory.Form(("option", "PermissionStaging"), ("caching", "true")));
            Assert.Contains("_AskPermissionStaging", await (await admin.PostAsync("/Database/SubmitGeneratedTableLocation", AppFactory.Form(("location", "Local")))).Content.ReadAsStringAsync());
            // Making the staging table answers with the step from which the trigger is made.
            Assert.Equal("\"_CreateStagingTriggersError\"", await (await admin.PostAsync("/Database/CreateStaging", null)).Content.ReadAsStringAsync());
            Assert.Contains("id=\"_CreateStagingTriggersError\"", await admin.GetStringAsync("/Database/SQL")); // the wizard page holds the step
            Assert.Contains("CheckStagingTriggers", await admin.GetStringAsync("/Database/LoadStep?LoadStep=_CreateStagingTriggersError"));

            // Checking the staging triggers leads on to the read-only question.
            HttpResponseMessage trigger = await admin.PostAsync("/Database/CheckStagingTriggers", null);
            Assert.Equal("\"_AskReadOnly\"", await trigger.Content.ReadAsStringAsync());
            // A row marked 'U' carries Banana into the products and a row marked 'D' removes
            // Apple, so only B2 is left.
            db.Sql("INSERT INTO shop.products_staging VALUES ('B2','Banana','U'); INSERT INTO shop.products_staging VALUES ('A1','Apple','D');");
            // -N leaves out the column header, and Trim drops the trailing newline.
            Assert.Equal("B2", MariaDbServer.Run("mariadb", "--no-defaults -S " + db.Socket + " -u root -N -e \"SELECT sku FROM shop.products\"").Trim());
        }
    }

    /// <summary>A MariaDB server of its own (Debian mariadb-server) on a free loopback port, data in a temporary folder;
    /// database shop, user ews with password pw.</summary>
    internal sealed class MariaDbServer : IDisposable
    {
        /// <summary>
        /// A new Guid per instance gives each server its own data folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ews-mariadb-" + Guid.NewGuid().ToString("N"));
        private readonly System.Diagnostics.Process _server;

        public int Port { get; }

        public string Socket => _folder + "/sock";

        public MariaDbServer()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(_folder);
            // Sets up the system tables in the data folder, with root using normal authentication.
            Run("mariadb-install-db", "--no-defaults --datadir=" + _folder + "/data --user=root --auth-root-authentication-method=normal");
            _server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mariadbd",
                "--no-defaults --datadir=" + _folder + "/data --port=" + Port + " --bind-address=127.0.0.1 --socket=" + _folder + "/sock --user=root --skip-log-bin")
            { RedirectStandardError = true, RedirectStandardOutput = true });
            // An empty handler together with BeginErrorReadLine keeps reading the server's error
            // output in the background.
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            // Waits at most 100 × 100 ms for the socket file; if it never appears, the next Sql
            // call fails its exit-code check.
            for (int i = 0; i < 100 && !File.Exists(_folder + "/sock"); i++)
            {
                Thread.Sleep(100);
            }
            // Makes database shop and user ews with password pw, allowed everything on shop.
            Sql("CREATE DATABASE shop; CREATE USER 'ews'@'localhost' IDENTIFIED BY 'pw'; GRANT ALL ON shop.* TO 'ews'@'localhost';");
        }

        /// <summary>
        /// Runs SQL as root over the socket; the text is wrapped in double quotes, so statements
        /// use single-quoted strings.
        /// </summary>
        public void Sql(string sql)
        {
            Run("mariadb", "--no-defaults -S " + _folder + "/sock -u root -e \"" + sql + "\"");
        }

        /// <summary>The SQL connection form of the wizard for this server.</summary>
        public (string, string)[] Fields(string password)
        {
            return new[] { ("Sql.SqlConnectionFormat", "Generic"), ("Sql.Host", "127.0.0.1"), ("Sql.Port", Port.ToString()), ("Sql.Database", "shop"),
                ("Sql.UserName", "ews"), ("Sql.Password", password), ("Sql.ConnectionMethod", "NoSSH") };
        }

        /// <summary>
        /// Runs a program to completion and returns its standard output; a non-zero exit fails the
        /// test, with standard error in the message.
        /// </summary>
        internal static string Run(string file, string arguments)
        {
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + ": " + error);
            return output;
        }

        /// <summary>
        /// Stops the server and waits for it to exit, then deletes the data folder with all its
        /// files.
        /// </summary>
        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
