/*
 * Turns product uploads into a call to the library's PostProducts. CSV text, file contents and
 * tables all end in Upload(DataTable, bool). Text goes through Parse, while tables skip it. Parse
 * and rule failures come back as a result object with an "ERROR: ..." message. Only ReadFileAsync
 * throws. A replacement posts first and deletes the products it doesn't name only after the post
 * answers OK, all under the product-table lock.
 */
using System.Data;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Services
{
    /// <summary>
    /// Product uploads as CSV (a header line naming the columns, the field separator of the
    /// database settings) or as a table. A change upload changes the named products and adds the
    /// new ones; columns not in the upload keep their values. A replacement also deletes every
    /// product the upload does not name. Results are "OK" or "ERROR: ...".
    /// </summary>
    public class ProductsCsvUploadService
    {
        public EslServerApiObject UploadChangeFile(string[] csv)
        {
            return Upload(csv, false);
        }

        public EslServerApiObject? UploadChangeFile(SerializableDataTable csv)
        {
            // WrappedData goes straight to Upload(DataTable, bool) without Parse, so the header,
            // field-count and empty checks don't apply; a replacement still gets the key-column
            // check.
            return Upload(csv.WrappedData, false);
        }

        public async Task<EslServerApiObject> UploadChangeFileAsync(IFormFile file)
        {
            // The whole file is a single array element; Parse joins elements with "\n", so the
            // file's own line breaks and multi-line quoted fields survive.
            return Upload(new[] { await ReadFileAsync(file) }, false);
        }

        public EslServerApiObject UploadReplacement(string[] csv)
        {
            return Upload(csv, true);
        }

        public EslServerApiObject? UploadReplacement(SerializableDataTable csv)
        {
            return Upload(csv.WrappedData, true);
        }

        public async Task<EslServerApiObject> UploadReplacementAsync(IFormFile file)
        {
            return Upload(new[] { await ReadFileAsync(file) }, true);
        }

        private static async Task<string> ReadFileAsync(IFormFile file)
        {
            // A missing or empty file throws instead of producing an "ERROR:" result.
            if (file == null || file.Length == 0)
            {
                throw new ArgumentException("No file or an empty file received.");
            }
            using var reader = new StreamReader(file.OpenReadStream());
            return await reader.ReadToEndAsync();
        }

        /// <summary>
        /// The CSV lines (an item may also hold several lines) as a table of text columns named by
        /// the header line; a row with another number of fields than the header is refused.
        /// </summary>
        private static DataTable Parse(string[] csv, out string error)
        {
            error = null;
            var table = new DataTable("products");
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = DatabaseSettings.Default.Settings.FieldSeparatorChar.ToString(),
                BadDataFound = null,
            };
            // A null array becomes empty text, which yields no rows and the "holds no product
            // rows" error.
            using var parser = new CsvParser(new StringReader(string.Join("\n", csv ?? Array.Empty<string>())), config);
            while (parser.Read())
            {
                string[] record = parser.Record;
                // The first record is the header. Names are trimmed before the duplicate test, so
                // "Id" and " Id " count as a repeat.
                if (table.Columns.Count == 0)
                {
                    foreach (string name in record)
                    {
                        if (string.IsNullOrWhiteSpace(name) || table.Columns.Contains(name.Trim()))
                        {
                            error = "ERROR: The header line holds an empty or repeated column name.";
                            return null;
                        }
                        table.Columns.Add(name.Trim());
                    }
                }
                else if (record.Length != table.Columns.Count)
                {
                    // One bad line refuses the whole upload. For example, a three-column header
                    // followed by a line with two fields posts nothing.
                    error = "ERROR: Line " + parser.Row + " has " + record.Length + " fields, the header " + table.Columns.Count + ".";
                    return null;
                }
                else
                {
                    // All values are kept as text in string columns; conversion to the product
                    // table's types happens later.
                    table.Rows.Add(record);
                }
            }
            // A file holding only the header line is refused.
            if (table.Rows.Count == 0)
            {
                error = "ERROR: The CSV holds no product rows.";
                return null;
            }
            return table;
        }

        private static EslServerApiObject Upload(string[] csv, bool replace)
        {
            DataTable table = Parse(csv, out string error);
            return table == null ? new EslServerApiObject { Action = replace ? "REPLACE_PRODUCTS" : "CHANGE_PRODUCTS", Result = error } : Upload(table, replace);
        }

        private static EslServerApiObject Upload(DataTable table, bool replace)
        {
            EslService service = Program.MainService;
            lock (ProductTableHelper.DataTableLockObject)
            {
                DataTable products = TableHelper.Products;
                // A replacement is refused before anything is posted if the product table is
                // missing, has no primary key, or the upload lacks one of its key columns; the
                // delete step below needs those keys.
                if (replace && (products == null || products.PrimaryKey.Length == 0 || !products.PrimaryKey.All(c => table.Columns.Contains(c.ColumnName))))
                {
                    return new EslServerApiObject { Action = "REPLACE_PRODUCTS", Result = "ERROR: A replacement must hold the key column(s) of the product table." };
                }
                EslServerApiObject result = service.PostProducts(table);
                result.Action = replace ? "REPLACE_PRODUCTS" : "CHANGE_PRODUCTS";
                // A change upload, or a replacement whose post failed, returns here, so nothing is
                // deleted.
                if (!replace || !result.Result.StartsWith("OK"))
                {
                    return result;
                }
                // Uploaded key values go through ConvertProductValue to the key column's type
                // before becoming text, so they compare with stored keys in one form.
                var kept = new HashSet<string>(table.Rows.Cast<DataRow>().Select(r => KeyText(products.PrimaryKey.Select(c =>
                    ProductTableHelper.ConvertProductValue(r[c.ColumnName], c.DataType)))));
                DataTable changes = products.Clone();
                foreach (DataRow row in products.Rows.Cast<DataRow>().Where(r => !kept.Contains(KeyText(products.PrimaryKey.Select(c => r[c])))))
                {
                    // AcceptChanges marks the copy Unchanged, so Delete marks it Deleted and keeps
                    // its values. Deleting a row still in the Added state would remove it from the
                    // table entirely.
                    changes.Rows.Add(row.ItemArray).AcceptChanges();
                    changes.Rows[changes.Rows.Count - 1].Delete();
                }
                ProductTableHelper.ProcessUpdateTableForDefaultSchema(changes, false);
                result.Param2 = changes.Rows.Count.ToString();
                return result;
            }
        }

        private static string KeyText(IEnumerable<object> key)
        {
            // The unit separator joins parts of a composite key, so the keys ("a","bc") and
            // ("ab","c") give different texts. Invariant culture keeps numbers and dates the same
            // whatever the thread culture is.
            return string.Join("\u001F", key.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }
    }
}
