/*
 * Tests the settings layer against an empty temporary data directory. Settings and secrets must
 * survive a save and reload without any secret appearing in clear text on disk. Secret settings
 * must stay out of the settings API. The wizard's Test copy must be independent of Default and
 * survive a save and load. StringCaster must turn posted strings back into each setting's type.
 * The constructor points the data directory at this instance's folder and reloads all three
 * settings stores before each test, and Dispose deletes the folder. Being in the Statics
 * collection, these tests run one after another with the other classes that share the same static
 * settings.
 */
using System.Globalization;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class FoundationTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own folder and sees no
        /// files saved by another test.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ews-foundation-" + Guid.NewGuid().ToString("N"));

        public FoundationTests()
        {
            // The variable is set before the three loads below, so that they and every later save
            // use this instance's folder.
            Environment.SetEnvironmentVariable(PathHelper.PersistentDataEnvironmentVariable, _root);
            SettingsManager.Reload();
            SystemSettings.Load();
            DatabaseSettings.Load();
        }

        public void Dispose()
        {
            // The delete is recursive because the saves may write into subfolders, which the leak
            // check below also searches.
            Directory.Delete(_root, true);
        }

        [Fact]
        public void SettingsAndSecretsSurviveARestartAndNoSecretIsSavedInClear()
        {
            // There is one distinct marker per secret setting, so a failed check shows exactly
            // which secret reached the disk.
            string[] secrets = { "mqtt-pw-1", "eslconnect-key-2", "cloud-key-3", "wifi-pw-4", "ssh-pw-5", "sql-pw-6" };
            Settings.Default.DecryptedMqttPassword = secrets[0];
            Settings.Default.DecryptedEslConnectApiKey = secrets[1];
            // CloudSystemApiKey stores ciphertext, so the test encrypts the value here and
            // decrypts it again when checking; the Decrypted properties take clear text.
            Settings.Default.CloudSystemApiKey = secrets[2].ToSecureString().EncryptString();
            Settings.Default.CloudPushInterval = TimeSpan.FromMinutes(7);
            SystemSettings.Default.CurrentWifiPassword = secrets[3];
            DatabaseSettings.Default.DataConnection.Ssh.Password = secrets[4];
            DatabaseSettings.Default.DataConnection.Sql.Password = secrets[5];
            // Each of the three stores writes its own files, so all three are saved before the
            // folder is searched.
            SettingsManager.Save();
            SystemSettings.Default.Save();
            DatabaseSettings.Default.Save();

            // The contents of every file under the root, in any subfolder, are joined, so a secret
            // is caught whichever file it lands in.
            string saved = string.Concat(Directory.GetFiles(_root, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.All(secrets, s => Assert.DoesNotContain(s, saved));

            // Some values are cleared in memory first, so the checks below can only pass if the
            // reload really reads them back from disk.
            Settings.Default.DecryptedMqttPassword = "";
            Settings.Default.CloudSystemApiKey = "";
            Settings.Default.CloudPushInterval = TimeSpan.Zero;
            SettingsManager.Reload();
            SystemSettings.Load();
            DatabaseSettings.Load();

            Assert.Equal(secrets[0], Settings.Default.DecryptedMqttPassword);
            Assert.Equal(secrets[1], Settings.Default.DecryptedEslConnectApiKey);
            // The reloaded value is still ciphertext, so it is decrypted and made insecure again
            // before it is compared with the marker.
            Assert.Equal(secrets[2], Settings.Default.CloudSystemApiKey.DecryptString().ToInsecureString());
            Assert.Equal(TimeSpan.FromMinutes(7), Settings.Default.CloudPushInterval);
            Assert.Equal(secrets[3], SystemSettings.Default.CurrentWifiPassword);
            Assert.Equal(secrets[4], DatabaseSettings.Default.DataConnection.Ssh.Password);
            Assert.Equal(secrets[5], DatabaseSettings.Default.DataConnection.Sql.Password);
        }

        [Fact]
        public void SecretsAreHiddenFromTheSettingsApiAndReadOnly()
        {
            // No key listed by GetAllSettings may be a hidden setting or start with Decrypted.
            Assert.DoesNotContain(SettingsManager.GetAllSettings().Keys, k => SettingsManager.HiddenSettings.Contains(k) || k.StartsWith("Decrypted"));
            // The lowercase name fails with InvalidOperationException rather than
            // KeyNotFoundException, so the name is recognised but the write is refused.
            Assert.Throws<InvalidOperationException>(() => SettingsManager.SetPropertyValue("mqttpassword", "clear"));
            // The Decrypted property is not a key of the settings API at all, so reading it fails
            // as unknown.
            Assert.Throws<KeyNotFoundException>(() => SettingsManager.GetPropertyValue<object>("DecryptedMqttPassword"));
        }

        [Fact]
        public void WizardCopyLeavesDefaultUnchangedAndTheTreeSurvivesSaveAndLoad()
        {
            // These three checks fix the fresh defaults that Default must still hold after Test is
            // edited.
            Assert.Equal(DBaseType.SQLite, DatabaseSettings.Default.LoggingConnection.Sql.SqlFormat);
            Assert.Equal("esl", DatabaseSettings.Default.LoggingConnection.Sql.Database);
            Assert.Equal(DataRefreshMethod.Disabled, DatabaseSettings.Default.Settings.Data.RefreshMethod);

            // The edits that follow change only Test, and the three checks after them show that
            // Default kept its values, nested objects included.
            DatabaseSettingsHelper.InitializeDatabaseSettingsTestForDbWizard();
            DatabaseSettings.Test.Settings.Tables.Link = "OTHER_LINKS";
            DatabaseSettings.Test.Settings.Data.Columns.Id = "SKU";
            DatabaseSettings.Test.LoggingConnection.Sql.Database = "other";
            Assert.Equal("ESL_LINKS", DatabaseSettings.Default.Settings.Tables.Link);
            Assert.Equal("", DatabaseSettings.Default.Settings.Data.Columns.Id);
            Assert.Equal("esl", DatabaseSettings.Default.LoggingConnection.Sql.Database);

            // Values of several kinds are set: an enum, a schedule, an array, a flags enum, a char
            // and a nested connection object. This way the save-and-load round trip covers each
            // kind.
            DatabaseSettings.Test.Settings.Data.RefreshMethod = DataRefreshMethod.Sql;
            DatabaseSettings.Test.Settings.Data.RefreshSchedule = new RefreshSchedule(DateTimeOffset.UtcNow, TimeSpan.FromHours(2));
            DatabaseSettings.Test.Settings.Data.PrimaryKey = new[] { "SKU", "STORE" };
            DatabaseSettings.Test.Settings.Data.Option = DataOption.LoadOnlyLinked | DataOption.PermissionStaging;
            DatabaseSettings.Test.Settings.FieldSeparatorChar = ';';
            DatabaseSettings.Test.BackupConnection = new Connection { Ssh = new Ssh { Host = "127.0.0.1", KeyFilePath = "key" } };
            // Test becomes Default by reference. Save writes it, and Load then replaces Default
            // with a newly read object, as NotSame below confirms.
            DatabaseSettings.Default = DatabaseSettings.Test;
            // The JSON taken before saving is the baseline that the reloaded object must match
            // exactly.
            string before = Serialize.ToJson(DatabaseSettings.Default);
            DatabaseSettings.Default.Save();
            DatabaseSettings.Load();

            Assert.NotSame(DatabaseSettings.Test, DatabaseSettings.Default);
            Assert.Equal(before, Serialize.ToJson(DatabaseSettings.Default));
            Assert.False(DatabaseSettings.Default.Settings.Data.CachingEnabled);
        }

        [Fact]
        public void StringCasterConvertsEverySettingAsPostedAndRejectsBadValues()
        {
            // Each value is turned into the string a form would post, using the invariant culture
            // so that decimals and times do not depend on the machine. The string must cast back
            // to an equal value of the same runtime type.
            foreach (KeyValuePair<string, object> setting in SettingsManager.GetAllSettings())
            {
                string posted = Convert.ToString(setting.Value, CultureInfo.InvariantCulture);
                Assert.Equal(setting.Value, StringCaster.Cast(posted, setting.Value.GetType()));
            }
            // The value "on", which an HTML checkbox posts, reads as true.
            Assert.Equal(true, StringCaster.Cast("on", typeof(bool)));
            Assert.Null(StringCaster.Cast(null, typeof(bool?)));
            // Enum names match regardless of case: "api" gives Api.
            Assert.Equal(DataRefreshMethod.Api, StringCaster.Cast("api", typeof(DataRefreshMethod)));

            // Trailing characters fail the whole value instead of being ignored.
            Assert.Throws<FormatException>(() => StringCaster.Cast("12abc", typeof(int)));
            // A comma as decimal separator is refused, because the cast follows the invariant
            // culture.
            Assert.Throws<FormatException>(() => StringCaster.Cast("1,5", typeof(decimal)));
            // An empty string does not read as false for a non-nullable bool.
            Assert.Throws<FormatException>(() => StringCaster.Cast("", typeof(bool)));
        }
    }
}
