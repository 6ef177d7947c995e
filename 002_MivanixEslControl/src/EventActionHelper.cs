using System.Data;
using System.Security.Cryptography;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The event actions (what to do when a label event fires) in the system table
    /// Settings.SqlEventActionTable. Headers and body may hold secrets and are stored encrypted.
    /// </summary>
    public static class EventActionHelper
    {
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
    }
}
