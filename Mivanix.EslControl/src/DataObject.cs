using System.Data;
using System.Data.Common;

namespace Mivanix.EslControl
{
    /// <summary>
    /// A product table as the database wizard previews it: the rows read from an SQL table (with the key
    /// the database gives it) or from a CSV file (with what was found out about the file).
    /// </summary>
    public class DataObject
    {
        /// <summary>Up to 1000 rows of the SQL table of the data connection of settings; empty without a table name.</summary>
        public DataObject(string tableName, DatabaseSettings settings)
        {
            if (string.IsNullOrWhiteSpace(tableName) || settings == null)
            {
                return;
            }
            using DbConnection connection = DatabaseHelper.OpenConnection(settings.DataConnection);
            using DbCommand command = connection.CreateCommand();
            command.CommandText = "SELECT * FROM " + DatabaseHelper.Quote(tableName);
            using DbDataReader reader = command.ExecuteReader(CommandBehavior.KeyInfo);
            var table = new DataTable(tableName);
            table.Load(reader);
            while (table.Rows.Count > 1000)
            {
                table.Rows.RemoveAt(table.Rows.Count - 1);
            }
            Table = table;
        }

        internal DataObject(DataTable table, CsvInfo csvInfo)
        {
            Table = table;
            CSVInfo = csvInfo;
        }

        public DataTable Table { get; set; }

        /// <summary>Null for an SQL table.</summary>
        public CsvInfo CSVInfo { get; set; }

        /// <summary>The preview is of a new product source (not of a file to import into the current one).</summary>
        public bool IsNewSource { get; set; }
    }

    /// <summary>What was found out about a CSV file: its path, field separator, header line and column names as read.</summary>
    public class CsvInfo
    {
        public string FileName { get; set; }

        public char Delimiter { get; set; } = ',';

        public bool? HasHeader { get; set; }

        /// <summary>The line the data starts on (1 after a header line, else 0).</summary>
        public int FirstDataRow { get; set; }

        /// <summary>The column names as read from the header line, or made up (Column1...) without one.</summary>
        public string[] ParsedHeaders { get; set; } = Array.Empty<string>();
    }
}
