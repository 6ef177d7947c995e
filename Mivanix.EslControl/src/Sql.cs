using System.Text.Json.Serialization;
using Mivanix.EslControl.JsonConverters;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The SQL part of a connection. SqlConnectionFormat is how to connect (e.g. ODBC), SqlFormat the
    /// SQL dialect. For SQLite, Database names the file Database + ".db" under the data root.
    /// </summary>
    public class Sql
    {
        public DBaseType SqlConnectionFormat { get; set; }

        public DBaseType SqlFormat { get; set; }

        public ConnectionMethod ConnectionMethod { get; set; }

        public string Host { get; set; } = "";

        /// <summary>The port as entered; 0 means the default port of the database type.</summary>
        public int InitPort { get; set; }

        public int Port { get; set; }

        public string Database { get; set; } = "";

        public string Schema { get; set; }

        public string UserName { get; set; } = "";

        [JsonConverter(typeof(EncryptedStringConverter))]
        public string Password { get; set; }
    }
}
