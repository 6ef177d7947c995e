/*
 * Integration tests for event handlers: saving them from the form, storing condition text and
 * encrypted headers, listing, editing, deleting, switching them off, and carrying out their HTTP
 * requests. Save posts the editor's form, with each condition row flattened into conditions[i][j]
 * fields. StoredRow reads the table straight from the database and expects exactly one row there.
 * The carrying-out test links a label, adds a local EbsStandIn station, sends a button input and
 * checks which requests reach an HttpStandIns.Receiver. The last test calls the Condition parsing
 * directly, without the app.
 */
using System.Data;
using System.Net;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using static EslWebServer.Tests.AppFactory;

namespace EslWebServer.Tests
{
    [Collection("Statics")]
    public class EventHandlerTests
    {
        /// <summary>
        /// Every saved handler fires on an ESL LABEL_ACTION_ACTIVATED event and POSTs to a fixed
        /// URL; the ID, the any/all choice, the headers and the condition rows vary between calls.
        /// </summary>
        private static Task<HttpResponseMessage> Save(HttpClient client, int id, bool or, string headers, params string[][] rows)
        {
            var fields = new List<(string, string)> { ("ID", id.ToString()), ("eventEnabled", "true"), ("or", or.ToString()), ("trigger", "ESL"),
                ("Event", "LABEL_ACTION_ACTIVATED"), ("action", "POST"), ("parameters", "http://127.0.0.1:9/hook"), ("headers", headers), ("body", "{}") };
            for (int i = 0; i < rows.Length; i++)
            {
                // The cells of a row are field, operator, value and seconds, posted as
                // conditions[row][cell].
                fields.AddRange(rows[i].Select((cell, j) => ("conditions[" + i + "][" + j + "]", cell)));
            }
            return client.PostAsync("/EventHandler/Save", Form(fields.ToArray()));
        }

        private static DataRow StoredRow()
        {
            // Single fails if a save has added a row instead of overwriting one.
            return DatabaseHelper.Query("SELECT * FROM " + Settings.Default.SqlEventActionTable).Rows.Cast<DataRow>().Single();
        }

        [Fact]
        public async Task EventHandlerIsCreatedWithConditionsAndItsHeadersStoredEncrypted()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // The editor for ID -1 is served with a value of 0 in it; the first save below uses ID
            // 0.
            Assert.Contains("value=\"0\"", await admin.GetStringAsync("/EventHandler/GetEvent?ID=-1"));

            // With or set to true this stores "%BUTTON%=1 OR %MAC%<>AA @3s": the row with a blank
            // field is dropped, an empty seconds cell adds no suffix, and 3 becomes "@3s".
            HttpResponseMessage saved = await Save(admin, 0, true, "Authorization: Bearer s3cret", new[] { "BUTTON", "=", "1", "" }, new[] { "MAC", "<>", "AA", "3" }, new[] { "", "=", "", "0" });
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            DataRow row = StoredRow();
            Assert.Equal("%BUTTON%=1 OR %MAC%<>AA @3s", row["CONDITION"]);
            Assert.DoesNotContain("s3cret", (string)row["HEADERS"]);
            // The header column holds the encrypted text, which DecryptSensitiveValue turns back
            // into the posted header.
            Assert.Equal("Authorization: Bearer s3cret", EventActionHelper.DecryptSensitiveValue(row["HEADERS"]));

            // The operator "~" is refused with BadRequest, and the response names the operator as
            // the cause.
            HttpResponseMessage bad = await Save(admin, 1, false, "", new[] { "BUTTON", "~", "1" });
            Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
            Assert.Contains("operator", await bad.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ALabelsInputEventSendsTheRequestOfEachRuleThatHoldsWhileActionsAreOn()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            using var receiver = new HttpStandIns.Receiver();
            receiver.Start(0);
            foreach ((int id, string linked) in new[] { (0, "P1"), (1, "P2") })
            {
                // Two rules, each holding only when the label's ID equals its product, with %MAC%
                // in the URL, %ID% in a header and %BUTTON% in the body.
                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/EventHandler/Save", Form(("ID", id.ToString()), ("eventEnabled", "true"), ("or", "false"),
                    ("trigger", "ESL"), ("Event", "LABEL_ACTION_ACTIVATED"), ("action", "POST"), ("parameters", receiver.Root + "hook/" + linked + "?mac=%MAC%"),
                    ("headers", "X-Label: %ID%\nContent-Type: application/json"), ("body", "{\"button\": %BUTTON%}"),
                    ("conditions[0][0]", "ID"), ("conditions[0][1]", "="), ("conditions[0][2]", linked), ("conditions[0][3]", "")))).StatusCode);
            }
            var mac = new MAC_Address(0xAABBCCDDEE01UL);
            // The label is linked to P1 only, so only rule 0 can hold.
            EslLink.LinkEsls(new List<EslLink> { new("P1", EslNetworkController.EslVariantByAddress(mac), mac, null) });
            using var ebs = new EbsStandIn.Station().AddLabels("AA:BB:CC:DD:EE:01").Start(0);
            EbsController.AddBaseStation(IPAddress.Loopback, (ushort)ebs.Port, EslBaseStationVariant.EBS40, null);
            EslBaseStation bs = EslNetworkController.FindBaseStation(IPAddress.Loopback);
            try
            {
                // Input is only sent once the controller knows the label, looked up by its 64-bit
                // value.
                Assert.True(SpinWait.SpinUntil(() => EslNetworkController.EslList.ContainsKey(mac.Int64), 15000));
                Assert.True(ebs.SendInput("AA:BB:CC:DD:EE:01", 2));
                Assert.True(SpinWait.SpinUntil(() => !receiver.Requests.IsEmpty, 10000));
                // The extra second gives a request from a second rule time to arrive, so Single
                // shows that only one rule was carried out.
                await Task.Delay(1000);
                HttpStandIns.Receiver.Request request = Assert.Single(receiver.Requests);
                // %MAC% becomes 0000AABBCCDDEE01, %ID% becomes P1 and %BUTTON% becomes the sent
                // button 2.
                Assert.Equal(("POST", "/hook/P1?mac=0000AABBCCDDEE01", "P1", "{\"button\": 2}"), (request.Method, request.Path, request.Headers["X-Label"], request.Body));
                Assert.StartsWith("application/json", request.Headers["Content-Type"]);

                Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/EventHandler/TriggerActionsEnabledSetting", Form(("settingVal", "false")))).StatusCode);
                Assert.True(ebs.SendInput("AA:BB:CC:DD:EE:01", 2));
                await Task.Delay(1000);
                // With actions switched off the same input sends nothing, so the count stays at
                // one.
                Assert.Single(receiver.Requests);
            }
            finally
            {
                // The setting is static and saved, so it is switched back on for later tests even
                // if an assertion failed.
                Settings.Default.TriggerActionsEnabled = true;
                EbsController.RemoveBaseStation(bs);
            }
        }

        [Fact]
        public async Task EventHandlersAreListed()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            await Save(admin, 0, false, "", new[] { "BUTTON", "=", "2", "" });
            await Save(admin, 1, false, "", new[] { "MAC", "<>", "AA", "5" });

            string list = await admin.GetStringAsync("/EventHandler/GetEvents");
            Assert.Contains("BUTTON = 2", list);
            // The list renders conditions readably and HTML-escaped, with the seconds written as
            // "for 5 s".
            Assert.Contains("MAC &lt;&gt; AA for 5 s", list);
            Assert.Contains("editEvent(1)", list);
            Assert.Contains("/EventHandler/GetEvents", await admin.GetStringAsync("/EventHandler"));
        }

        [Fact]
        public async Task EditShowsTheHeadersDecryptedAndSavesOverTheSameRow()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            // Two rows joined with or set to true, so the editor should show "Any" when reopened.
            await Save(admin, 0, true, "X-Key: k1", new[] { "BUTTON", "=", "1", "" }, new[] { "BUTTON", "=", "2", "" });

            string editor = await admin.GetStringAsync("/EventHandler/GetEvent?ID=0");
            // The editor shows the headers decrypted, not as they are stored.
            Assert.Contains("X-Key: k1", editor);
            Assert.Contains("<option value=\"Any\" selected=\"selected\">", editor);

            Assert.Equal(HttpStatusCode.OK, (await Save(admin, 0, false, "X-Key: k2", new[] { "COLOR", "=", "ORANGE", "" })).StatusCode);
            // Saving again with ID 0 replaces the row: StoredRow still finds a single row, now
            // holding the new condition and headers.
            DataRow row = StoredRow();
            Assert.Equal("%COLOR%=ORANGE", row["CONDITION"]);
            Assert.Equal("X-Key: k2", EventActionHelper.DecryptSensitiveValue(row["HEADERS"]));
            // "OR" inside a field or value does not make the conditions "any"
            Assert.Contains("<option value=\"All\" selected=\"selected\">", await admin.GetStringAsync("/EventHandler/GetEvent?ID=0"));
        }

        [Fact]
        public async Task EventHandlerIsDeleted()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            await Save(admin, 0, false, "", new[] { "BUTTON", "=", "1", "" });

            // Deleting removes the row from the database and from the in-memory
            // TableHelper.EventActions; a second delete of the same ID gives BadRequest.
            Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync("/EventHandler/Delete?ID=0")).StatusCode);
            Assert.Empty(DatabaseHelper.Query("SELECT * FROM " + Settings.Default.SqlEventActionTable).Rows);
            Assert.Empty(TableHelper.EventActions.Rows);
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync("/EventHandler/Delete?ID=0")).StatusCode);
        }

        [Fact]
        public async Task CarryingOutEventActionsIsSwitchedOffAndSaved()
        {
            using AppFactory factory = new();
            HttpClient admin = await factory.FirstAdminAsync();
            Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/EventHandler/TriggerActionsEnabledSetting", Form(("settingVal", "false")))).StatusCode);
            Assert.False(Settings.Default.TriggerActionsEnabled);
            // The change is written to the settings file as well as to the in-memory setting.
            Assert.Contains("\"TriggerActionsEnabled\": false", File.ReadAllText(SettingsManager.FilePath));
        }

        [Fact]
        public void ConditionTextRoundTripsAndMalformedTextIsRefused()
        {
            var terms = Condition.ParseConditions(new[] { new[] { "BUTTON", "=", "1", "0" }, new[] { "MAC", "<>", "%UNLINKED%", "10" } });
            string text = Condition.GetCondition(false, terms);
            // Seconds of 0 add no suffix, while 10 adds "@10s"; with and false, the terms are
            // joined with AND.
            Assert.Equal("%BUTTON%=1 AND %MAC%<>%UNLINKED% @10s", text);
            // Parsing the text back gives (index, field, operator index, value, seconds) for each
            // term, with "=" as 0 and "<>" as 1.
            Assert.Equal(new List<(int, string, int, string, int)> { (0, "BUTTON", 0, "1", 0), (1, "MAC", 1, "%UNLINKED%", 10) }, Condition.GetSelectionsList(text));

            // A value holding " OR " is refused, because it would read as a joiner inside the
            // condition text.
            Assert.Throws<ArgumentException>(() => Condition.ParseConditions(new[] { new[] { "MAC", "=", "A OR B" } }));
            // A term without %...% around its field is refused while the text is parsed back.
            Assert.Throws<ArgumentException>(() => Condition.GetSelectionsList("%BUTTON%=1 AND BUTTON=2"));
        }
    }
}
