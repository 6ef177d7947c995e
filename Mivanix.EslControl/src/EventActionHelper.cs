using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The event actions (what to do when a label event fires) in the system table
    /// Settings.SqlEventActionTable. Headers and body may hold secrets and are stored encrypted.
    /// While Settings.TriggerActionsEnabled is on, a label's input event (trigger ESL, event
    /// LABEL_ACTION_ACTIVATED) runs each enabled rule whose condition holds for the label's fields:
    /// an HTTP request, ACTION the method, PARAMETERS the URL, HEADERS one "Name: value" a line,
    /// BODY the content; %FIELD% in them is the field's value (URL-escaped in the URL, empty when
    /// the label has no such field). The fields are MAC, VARIANT, BUTTON (the event's input number),
    /// ID (the linked id, the unlinked id for an unlinked label) and the columns of the linked
    /// product (or calendar). A term " @Ns" must still hold N seconds after the event.
    /// </summary>
    public static class EventActionHelper
    {
        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly Regex FieldPattern = new("%([^%\\s]+)%");

        static EventActionHelper()
        {
            EslNetworkController.EslInputEvent += OnInputEvent;
        }

        /// <summary>Creates the table at first start and reads it.</summary>
        internal static void CreateEventActionTable()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + DatabaseHelper.Quote(Settings.Default.SqlEventActionTable) +
                " (\"ID\" INTEGER NOT NULL PRIMARY KEY, \"ENABLED\" INTEGER, \"TRIGGER\" TEXT, \"EVENT\" TEXT, \"CONDITION\" TEXT, " +
                "\"ACTION\" TEXT, \"PARAMETERS\" TEXT, \"HEADERS\" TEXT, \"BODY\" TEXT)");
            ReadEventActionTable();
        }

        /// <summary>
        /// Reads the table into TableHelper.EventActions, ordered and keyed by ID; a new row takes
        /// the number after the highest ID.
        /// </summary>
        public static void ReadEventActionTable()
        {
            DataTable table = DatabaseHelper.Query("SELECT * FROM " + DatabaseHelper.Quote(Settings.Default.SqlEventActionTable) + " ORDER BY \"ID\"");
            table.TableName = "EventActions";
            DataColumn id = table.Columns["ID"];
            id.ReadOnly = false;
            id.AutoIncrement = true;
            id.AutoIncrementSeed = table.Rows.Count > 0 ? Convert.ToInt64(table.Rows[table.Rows.Count - 1]["ID"]) + 1 : 0;
            table.PrimaryKey = new[] { id };
            table.AcceptChanges();
            TableHelper.EventActions = table;
        }

        /// <summary>The value encrypted for the table; empty stays empty.</summary>
        public static string EncryptSensitiveValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : value.ToSecureString().EncryptString();
        }

        /// <summary>The clear value of a table cell; empty when it is empty or cannot be decrypted.</summary>
        public static string DecryptSensitiveValue(object dbValue)
        {
            if (dbValue is not string stored || stored.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                return stored.DecryptString().ToInsecureString();
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                EslController.LogException("Could not decrypt a value of the event action table: " + ex.Message);
                return string.Empty;
            }
        }
    
        private static void OnInputEvent(EslBaseStation bs, EslEventArgs e)
        {
            DataTable rules = TableHelper.EventActions;
            if (!Settings.Default.TriggerActionsEnabled || e.esl?.MAC == null || rules == null)
            {
                return;
            }
            string button = e.data?.Length >= 2 && e.error != EslCmdError.ENCRYPTED_CONTENT ? (e.data[1] >> 4).ToString() : string.Empty;
            foreach (DataRow rule in rules.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["ENABLED"]) is string on && on != "" && on != "0"
                && Convert.ToString(r["TRIGGER"]) == nameof(TriggerSource.ESL) && Convert.ToString(r["EVENT"]) == nameof(ActionEvent.LABEL_ACTION_ACTIVATED)).ToList())
            {
                _ = Task.Run(() => RunAsync(rule, e.esl.MAC, e.esl.Variant, button));
            }
        }

        private static async Task RunAsync(DataRow rule, MAC_Address mac, EslVariant variant, string button)
        {
            try
            {
                string condition = Convert.ToString(rule["CONDITION"]);
                var terms = Condition.GetSelectionsList(condition);
                Dictionary<string, string> fields = LabelFields(mac, variant, button);
                if (!Holds(terms, fields))
                {
                    return;
                }
                int hold = terms.Count == 0 ? 0 : terms.Max(t => t.seconds);
                if (hold > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(hold));
                    fields = LabelFields(mac, variant, button);
                    if (!Holds(terms, fields))
                    {
                        return;
                    }
                }
                string Fill(string text, bool escape) => FieldPattern.Replace(text ?? string.Empty,
                    m => fields.TryGetValue(m.Groups[1].Value, out string v) ? (escape ? Uri.EscapeDataString(v ?? "") : v) : string.Empty);
                using var request = new HttpRequestMessage(new HttpMethod(Convert.ToString(rule["ACTION"]).Trim().ToUpperInvariant()), Fill(Convert.ToString(rule["PARAMETERS"]).Trim(), true));
                string body = Fill(DecryptSensitiveValue(rule["BODY"]), false);
                if (body.Length > 0)
                {
                    request.Content = new StringContent(body, Encoding.UTF8);
                }
                foreach (string line in Fill(DecryptSensitiveValue(rule["HEADERS"]), false).Split('\n').Select(l => l.Trim()).Where(l => l.Contains(':')))
                {
                    string name = line[..line.IndexOf(':')].Trim(), value = line[(line.IndexOf(':') + 1)..].Trim();
                    if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(name);
                        request.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                }
                using HttpResponseMessage response = await Client.SendAsync(request);
                EslController.LogMessage("Event action " + rule["ID"] + " for " + mac + ": " + request.Method + " " + request.RequestUri + " " + (int)response.StatusCode);
            }
            catch (Exception ex)
            {
                EslController.LogException("Event action " + rule["ID"] + " for " + mac + " failed: " + ex.Message);
            }
        }

        /// <summary>The fields a rule's condition and action read for a label.</summary>
        private static Dictionary<string, string> LabelFields(MAC_Address mac, EslVariant variant, string button)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<EslLink> links = null;
            lock (LinkTableHelper.LinkTableLockObject)
            {
                LinkTableHelper.IndexedLinksByMac?.TryGetValue(mac.Int64, out links);
                links = links?.ToList();
            }
            string id = links?.OrderBy(l => string.IsNullOrEmpty(l.Layer) ? 0 : 1).FirstOrDefault()?.UniqueId;
            DataRow data = string.IsNullOrEmpty(id) ? null : Template.CalendarData?.Invoke(id) ?? ProductTableHelper.GetProductData(id, false, 1, true).FirstOrDefault();
            foreach (DataColumn column in data?.Table.Columns.Cast<DataColumn>() ?? Enumerable.Empty<DataColumn>())
            {
                fields[column.ColumnName] = Convert.ToString(data[column]);
            }
            fields["MAC"] = mac.ToString();
            fields["VARIANT"] = variant?.ToString();
            fields["BUTTON"] = button;
            fields["ID"] = id ?? Settings.Default.UnlinkedId;
            return fields;
        }

        /// <summary>All terms, or any when joined by OR; "%UNLINKED%" stands for the unlinked id. No terms: holds.</summary>
        private static bool Holds(List<(int logic, string field, int condition, string value, int seconds)> terms, Dictionary<string, string> fields)
        {
            bool result = true;
            foreach ((int logic, string field, int op, string value, int _) in terms)
            {
                string expected = value == "%UNLINKED%" ? Settings.Default.UnlinkedId : value;
                bool term = string.Equals(fields.GetValueOrDefault(field), expected, StringComparison.OrdinalIgnoreCase) != (op == 1);
                result = logic == 0 ? term : logic == 2 ? result || term : result && term;
            }
            return result;
        }
    }
}
