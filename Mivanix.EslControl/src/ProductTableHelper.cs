using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The product table read from the data source, and the state of that source.
    /// </summary>
    public static partial class ProductTableHelper
    {
        private static bool? _stagingAndTriggersOK;

        /// <summary>The system table with the changes made in the server to a read-only product source.</summary>
        public const string LocalChangesTable = "LOCAL_PRODUCT_CHANGES";

        private static readonly IEqualityComparer<object[]> KeyComparer = EqualityComparer<object[]>.Create(
            (a, b) => a != null && b != null && a.SequenceEqual(b), a => a.Aggregate(17, (h, v) => h * 31 + (v?.GetHashCode() ?? 0)));

        /// <summary>Every reader and writer of TableHelper.Products and IndexedIDs holds this lock.</summary>
        public static readonly object DataTableLockObject = new();

        /// <summary>The loaded rows by the value of the Id column (case-sensitive), each by its key values.</summary>
        public static Dictionary<string, Dictionary<object[], DataRow>> IndexedIDs { get; private set; }

        /// <summary>Raised after a product row was added ("insert"), changed ("update") or removed ("delete"), with a copy of the row.</summary>
        public static event Action<DataRow, string> ProductChanged;

        /// <summary>Raised after the product table was read anew.</summary>
        public static event Action ProductTableReset;

        /// <summary>True when the data source answered at the latest check.</summary>
        public static bool DataConnectionOK { get; private set; }

        /// <summary>True while the product table is being read from the data source.</summary>
        public static bool Synchronizing { get; private set; }

        /// <summary>True when the latest read of the product table succeeded.</summary>
        public static bool DataOk
        {
            get { return ProductSyncResult.Latest.Success && TableHelper.Products != null; }
        }

        public static int ProductTableCount
        {
            get { return TableHelper.Products?.Rows.Count ?? 0; }
        }

        /// <summary>True when the configured key columns all stand in the product table.</summary>
        public static bool HasValidPrimaryKey
        {
            get
            {
                string[] key = DatabaseSettings.Default.Settings.Data.PrimaryKey;
                DataTable products = TableHelper.Products;
                return products != null && key != null && key.Length > 0 && key.All(products.Columns.Contains);
            }
        }

        /// <summary>
        /// With permission staging the staging table and its triggers must exist; checked once until
        /// ResetStagingAndTriggerCheck.
        /// </summary>
        public static bool ProductStagingAndTriggersOK
        {
            get
            {
                return _stagingAndTriggersOK ??= !DatabaseSettings.Default.Settings.Data.Option.HasFlag(DataOption.PermissionStaging) ||
                    DataConnectionOK && DatabaseHelper.TableExists(DatabaseSettings.Default.Settings.Tables.DataStaging, DatabaseSettings.Default.DataConnection) &&
                    ProductTableHasTriggers(DatabaseSettings.Default);
            }
        }

        public static void ResetStagingAndTriggerCheck()
        {
            _stagingAndTriggersOK = null;
        }

        /// <summary>True when the staging table of these settings has the triggers that write the product table.</summary>
        public static bool ProductTableHasTriggers(DatabaseSettings settings)
        {
            return DatabaseHelper.TriggerCount(settings.Settings.Tables.DataStaging, settings.DataConnection) > 0;
        }

        /// <summary>
        /// Checks that the configured data source answers and holds the product table.
        /// </summary>
        public static bool CheckDataConnection(out string error)
        {
            error = null;
            DatabaseSettings settings = DatabaseSettings.Default;
            try
            {
                if (settings.Settings.Data.RefreshMethod != DataRefreshMethod.Sql)
                {
                    error = CheckFileSource(settings);
                }
                else if (settings.DataConnection?.Sql == null || settings.DataConnection.Sql.SqlFormat == DBaseType.None)
                {
                    error = "No product data source is configured.";
                }
                else if (string.IsNullOrWhiteSpace(settings.Settings.Tables.Data))
                {
                    error = "No product table is named.";
                }
                else if (!DatabaseHelper.TableExists(settings.Settings.Tables.Data, settings.DataConnection))
                {
                    error = "The product table " + settings.Settings.Tables.Data + " does not exist.";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            DataConnectionOK = error == null;
            return DataConnectionOK;
        }

        /// <summary>
        /// Reads the product table from the data source into TableHelper.Products, keyed by the
        /// configured key columns, and records the outcome in ProductSyncResult.Latest.
        /// </summary>
        public static bool ReloadProducts()
        {
            Synchronizing = true;
            try
            {
                if (!CheckDataConnection(out string error))
                {
                    ProductSyncResult.Latest = new ProductSyncResult { Time = DateTime.Now, Error = error };
                    return false;
                }
                DatabaseSettings settings = DatabaseSettings.Default;
                DataTable products = settings.Settings.Data.RefreshMethod == DataRefreshMethod.Sql
                    ? DatabaseHelper.GetSqlTable(settings.Settings.Tables.Data, "*", null, -1, settings.DataConnection)
                    : ReadFileSource(settings);
                if (products == null)
                {
                    ProductSyncResult.Latest = new ProductSyncResult { Time = DateTime.Now, Error = SftpHelper.LastImportError };
                    return false;
                }
                string[] key = settings.Settings.Data.PrimaryKey ?? Array.Empty<string>();
                if (key.Length > 0 && key.All(products.Columns.Contains))
                {
                    products.PrimaryKey = key.Select(k => products.Columns[k]).ToArray();
                }
                foreach (DataColumn column in products.Columns)
                {
                    column.ReadOnly = false;
                }
                if (!settings.Settings.Data.Writeable && products.PrimaryKey.Length > 0)
                {
                    ApplyLocalChanges(products, true);
                }
                lock (DataTableLockObject)
                {
                    TableHelper.Products = products;
                    BuildIndex(products);
                }
                ProductSyncResult.Latest = new ProductSyncResult { Time = DateTime.Now, Success = true, ProductCount = products.Rows.Count };
                ProductTableReset?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                EslController.LogException("Reading the product table failed: " + ex.Message);
                ProductSyncResult.Latest = new ProductSyncResult { Time = DateTime.Now, Error = ex.Message };
                return false;
            }
            finally
            {
                Synchronizing = false;
            }
        }
        /// <summary>The position of the Id column in the product table; null when it has none.</summary>
        public static int? GetProductTableIdColumnIndex()
        {
            int index = TableHelper.Products?.Columns.IndexOf(DatabaseSettings.Default.Settings.Data.Columns.Id) ?? -1;
            return index >= 0 ? index : null;
        }

        /// <summary>
        /// The rows whose Id is the filter (those first), then, unless exactMatch, the rows whose Id
        /// (or with matchDescription the description) holds the filter, case-insensitive; * in the
        /// filter is a wildcard over the whole value, and !filter gives the rows that do not match.
        /// At most limit rows unless limit is negative.
        /// </summary>
        public static List<DataRow> GetProductData(string filter, bool matchDescription = true, int limit = -1, bool exactMatch = false)
        {
            var result = new List<DataRow>();
            lock (DataTableLockObject)
            {
                DataTable products = TableHelper.Products;
                if (products == null || filter == null)
                {
                    return result;
                }
                bool not = filter.StartsWith('!') && !exactMatch;
                string text = not ? filter.Substring(1) : filter;
                if (!not && IndexedIDs != null && IndexedIDs.TryGetValue(filter, out Dictionary<object[], DataRow> exact))
                {
                    result.AddRange(exact.Values);
                }
                if (!exactMatch)
                {
                    DataColumns columns = DatabaseSettings.Default.Settings.Data.Columns;
                    Regex pattern = text.Contains('*') ? new Regex("^" + Regex.Escape(text).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline) : null;
                    bool Match(DataRow row, string column) => products.Columns.Contains(column) &&
                        (pattern?.IsMatch(row[column].ToString()) ?? row[column].ToString().Contains(text, StringComparison.OrdinalIgnoreCase));
                    var found = new HashSet<DataRow>(result);
                    foreach (DataRow row in products.Rows)
                    {
                        if ((Match(row, columns.Id) || matchDescription && Match(row, columns.Description)) != not && found.Add(row))
                        {
                            result.Add(row);
                        }
                    }
                }
            }
            return limit >= 0 ? result.Take(limit).ToList() : result;
        }

        /// <summary>
        /// The description of the one product whose Id is id; for the configured unlinked id without
        /// such a product the name of the default image, else empty.
        /// </summary>
        public static string GetProductDescription(string id)
        {
            List<DataRow> rows = GetProductData(id, false, -1, true);
            string column = DatabaseSettings.Default.Settings.Data.Columns.Description;
            if (rows.Count == 1 && rows[0].Table.Columns.Contains(column))
            {
                return Convert.ToString(rows[0][column]);
            }
            return rows.Count == 0 && EslImageInfo.IsConfiguredUnlinkedId(id) ? Languages.Strings.DefaultESLImage : "";
        }

        /// <summary>
        /// Reads the row with these key values (in the order of the configured key) from the data
        /// source, with the local changes of a read-only source; null when there is none.
        /// </summary>
        public static DataRow GetProductDataByKeys(object[] keys)
        {
            DatabaseSettings settings = DatabaseSettings.Default;
            string[] key = settings.Settings.Data.PrimaryKey;
            if (keys == null || keys.Length != key.Length || key.Length == 0)
            {
                return null;
            }
            DataTable found = DatabaseHelper.Query(settings.DataConnection, "SELECT * FROM " + DatabaseHelper.Quote(settings.Settings.Tables.Data) + " WHERE " +
                string.Join(" AND ", key.Select((k, i) => DatabaseHelper.Quote(k) + " = @p" + i)), keys);
            found.PrimaryKey = key.Select(k => found.Columns[k]).ToArray();
            if (!settings.Settings.Data.Writeable)
            {
                ApplyLocalChanges(found, false);
            }
            return found.Rows.Find(keys.Select((v, i) => ConvertProductValue(v, found.PrimaryKey[i].DataType)).ToArray());
        }

        /// <summary>
        /// Applies staged rows to the product table: Deleted rows are removed (found by their
        /// original key), Added or Modified rows replace the row with their key, or are added when
        /// there is none (always added, and refused on a duplicate key, with addRow). The change
        /// goes to the data source when it is writeable, otherwise to the local change table; then
        /// to the loaded table, and ProductChanged is raised per row.
        /// </summary>
        public static void ProcessUpdateTableForDefaultSchema(DataTable changes, bool addRow)
        {
            lock (DataTableLockObject)
            {
                DataTable products = TableHelper.Products ?? throw new InvalidOperationException("No product table is loaded.");
                if (products.PrimaryKey.Length == 0)
                {
                    throw new InvalidOperationException("The product table has no key columns.");
                }
                // Plan first, so nothing is written when a row is refused.
                var plan = new List<(DataRow Current, object[] Values, DataRowState State)>();
                foreach (DataRow row in changes.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Deleted))
                {
                    DataRow current = products.Rows.Find(products.PrimaryKey.Select(c => row[c.ColumnName, DataRowVersion.Original]).ToArray());
                    if (current != null)
                    {
                        plan.Add((current, null, DataRowState.Deleted));
                    }
                }
                var addedKeys = new HashSet<object[]>(KeyComparer);
                foreach (DataRow row in changes.Rows.Cast<DataRow>().Where(r => r.RowState is DataRowState.Added or DataRowState.Modified))
                {
                    object[] values = products.Columns.Cast<DataColumn>().Select(c => changes.Columns.Contains(c.ColumnName) ? row[c.ColumnName] : DBNull.Value).ToArray();
                    object[] key = products.PrimaryKey.Select(c => values[c.Ordinal]).ToArray();
                    DataRow current = products.Rows.Find(key);
                    if (current != null && plan.Any(p => p.Current == current && p.State == DataRowState.Deleted))
                    {
                        current = null;
                    }
                    if (current != null && addRow || current == null && !addedKeys.Add(key))
                    {
                        throw new ConstraintException("The key (" + string.Join(",", key) + ") is not unique.");
                    }
                    plan.Add((current, values, current == null ? DataRowState.Added : DataRowState.Modified));
                }

                if (DatabaseSettings.Default.Settings.Data.Writeable && DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Csv)
                {
                    // the uploaded CSV source is the file Output/dbase.csv: it is written anew below
                }
                else if (DatabaseSettings.Default.Settings.Data.Writeable)
                {
                    WriteToSource(products, plan);
                }
                else
                {
                    StoreLocalChanges(products, plan);
                }

                var events = new List<(DataRow, string)>();
                foreach (var (current, values, state) in plan)
                {
                    if (state == DataRowState.Deleted)
                    {
                        events.Add((Copy(current), "delete"));
                        products.Rows.Remove(current);
                    }
                    else if (state == DataRowState.Modified)
                    {
                        current.ItemArray = values;
                        events.Add((Copy(current), "update"));
                    }
                    else
                    {
                        events.Add((Copy(products.Rows.Add(values)), "insert"));
                    }
                }
                products.AcceptChanges();
                if (DatabaseSettings.Default.Settings.Data.Writeable && DatabaseSettings.Default.Settings.Data.RefreshMethod == DataRefreshMethod.Csv)
                {
                    DatabaseHelper.CreateCSVFile(products, CsvSourcePath);
                }
                BuildIndex(products);
                foreach (var (row, type) in events)
                {
                    ProductChanged?.Invoke(row, type);
                }
            }
        }

        /// <summary>
        /// A value in the type of a product column: null or DBNull give DBNull, text is read in
        /// invariant culture (decimal, double and float as EslService.TryParseProductDecimal reads them). Throws
        /// FormatException on a value the type cannot hold.
        /// </summary>
        public static object ConvertProductValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value || value.GetType() == type)
            {
                return value ?? DBNull.Value;
            }
            if (value is string text && type != typeof(string))
            {
                decimal number = 0;
                if (string.IsNullOrWhiteSpace(text))
                {
                    return DBNull.Value;
                }
                if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                {
                    return EslService.TryParseProductDecimal(text, ref number) ? Convert.ChangeType(number, type, CultureInfo.InvariantCulture)
                        : throw new FormatException("'" + text + "' is not a number.");
                }
            }
            try
            {
                return type == typeof(DateTime) && value is string date ? DateTime.Parse(date, CultureInfo.InvariantCulture) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException or OverflowException)
            {
                throw new FormatException("'" + value + "' is not a " + type.Name + ".", ex);
            }
        }

        private static void BuildIndex(DataTable products)
        {
            string idColumn = DatabaseSettings.Default.Settings.Data.Columns.Id;
            var index = new Dictionary<string, Dictionary<object[], DataRow>>(StringComparer.Ordinal);
            if (products.Columns.Contains(idColumn))
            {
                foreach (DataRow row in products.Rows)
                {
                    string id = Convert.ToString(row[idColumn], CultureInfo.InvariantCulture);
                    if (!index.TryGetValue(id, out Dictionary<object[], DataRow> rows))
                    {
                        index[id] = rows = new Dictionary<object[], DataRow>(KeyComparer);
                    }
                    rows[products.PrimaryKey.Length > 0 ? products.PrimaryKey.Select(c => row[c]).ToArray() : row.ItemArray] = row;
                }
            }
            IndexedIDs = index;
        }

        private static DataRow Copy(DataRow row)
        {
            DataTable copy = row.Table.Clone();
            copy.ImportRow(row);
            return copy.Rows[0];
        }

        private static void WriteToSource(DataTable products, List<(DataRow Current, object[] Values, DataRowState State)> plan)
        {
            DatabaseSettings settings = DatabaseSettings.Default;
            using DbConnection connection = DatabaseHelper.OpenConnection(settings.DataConnection);
            using DbTransaction transaction = connection.BeginTransaction();
            foreach (var (current, values, state) in plan)
            {
                DataTable stage = products.Clone();
                DataRow row = stage.Rows.Add(current?.ItemArray ?? values);
                if (current != null)
                {
                    row.AcceptChanges();
                    if (state == DataRowState.Deleted)
                    {
                        row.Delete();
                    }
                    else
                    {
                        row.ItemArray = values;
                    }
                }
                if (settings.Settings.Data.Option.HasFlag(DataOption.PermissionStaging))
                {
                    // the staging table's trigger carries the row over to the product table
                    DataTable staged = products.Clone();
                    staged.PrimaryKey = Array.Empty<DataColumn>();
                    staged.Columns.Add(StagingActionColumn, typeof(string));
                    staged.Rows.Add((state == DataRowState.Deleted ? current.ItemArray : values).Append(state == DataRowState.Deleted ? "D" : "U").ToArray());
                    DatabaseHelper.UpdateData(connection, transaction, settings.Settings.Tables.DataStaging, staged.Rows[0], DataRowState.Added);
                    continue;
                }
                DatabaseHelper.UpdateData(connection, transaction, settings.Settings.Tables.Data, row, state);
            }
            transaction.Commit();
        }

        private static string ToJson(DataRow row)
        {
            return row == null ? null : JsonSerializer.Serialize(row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName,
                c => row[c] == DBNull.Value ? null : Convert.ToString(row[c], CultureInfo.InvariantCulture)));
        }

        private static void CreateLocalChangesTable()
        {
            DatabaseHelper.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + LocalChangesTable +
                " (PRODUCTKEY TEXT NOT NULL PRIMARY KEY, CHANGE TEXT NOT NULL, ROWDATA TEXT, SHADOW TEXT)");
        }

        /// <summary>
        /// Keeps the changes to a read-only source in the system database: per key the change (U
        /// changed or added, D deleted), the row, and the source row as it was before the first
        /// local change (the shadow).
        /// </summary>
        private static void StoreLocalChanges(DataTable products, List<(DataRow Current, object[] Values, DataRowState State)> plan)
        {
            CreateLocalChangesTable();
            foreach (var (current, values, state) in plan)
            {
                object[] keyValues = current != null ? products.PrimaryKey.Select(c => current[c]).ToArray() : products.PrimaryKey.Select(c => values[c.Ordinal]).ToArray();
                string key = JsonSerializer.Serialize(keyValues.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
                DataTable earlier = DatabaseHelper.Query("SELECT SHADOW FROM " + LocalChangesTable + " WHERE PRODUCTKEY = @p0", key);
                object shadow = earlier.Rows.Count > 0 ? earlier.Rows[0][0] : (object)ToJson(current) ?? DBNull.Value;
                string rowData = null;
                if (state != DataRowState.Deleted)
                {
                    DataTable stage = products.Clone();
                    rowData = ToJson(stage.Rows.Add(values));
                }
                DatabaseHelper.ExecuteNonQuery("DELETE FROM " + LocalChangesTable + " WHERE PRODUCTKEY = @p0", key);
                DatabaseHelper.ExecuteNonQuery("INSERT INTO " + LocalChangesTable + " (PRODUCTKEY, CHANGE, ROWDATA, SHADOW) VALUES (@p0, @p1, @p2, @p3)",
                    key, state == DataRowState.Deleted ? "D" : "U", rowData, shadow);
                LocalChangesDataTable = LocalShadowDataTable = null;
            }
        }

        /// <summary>
        /// Applies the local changes to a table read from the read-only source. On a reload,
        /// OverwriteLocalChanges decides whether the source wins: Always drops every local change,
        /// IfChanged those whose source row is no longer its shadow, Never (and Disabled) none.
        /// </summary>
        private static void ApplyLocalChanges(DataTable products, bool reload)
        {
            CreateLocalChangesTable();
            OverwriteLocalChanges mode = DatabaseSettings.Default.Settings.OverwriteLocalChanges;
            if (reload && mode == OverwriteLocalChanges.Always)
            {
                DatabaseHelper.ExecuteNonQuery("DELETE FROM " + LocalChangesTable);
                LocalChangesDataTable = LocalShadowDataTable = null;
                return;
            }
            DataColumn[] columns = products.Columns.Cast<DataColumn>().ToArray();
            foreach (DataRow change in LocalChangesDataTable.Rows.Cast<DataRow>().ToList())
            {
                string[] keyText = JsonSerializer.Deserialize<string[]>(change["PRODUCTKEY"].ToString());
                if (keyText.Length != products.PrimaryKey.Length)
                {
                    continue;
                }
                DataRow current = products.Rows.Find(products.PrimaryKey.Select((c, i) => ConvertProductValue(keyText[i], c.DataType)).ToArray());
                if (reload && mode == OverwriteLocalChanges.IfChanged && ToJson(current) != (LocalShadowDataTable.Rows.Find(change["PRODUCTKEY"])?["SHADOW"] as string))
                {
                    DatabaseHelper.ExecuteNonQuery("DELETE FROM " + LocalChangesTable + " WHERE PRODUCTKEY = @p0", change["PRODUCTKEY"]);
                    LocalChangesDataTable = LocalShadowDataTable = null;
                    continue;
                }
                if (change["CHANGE"].ToString() == "D")
                {
                    if (current != null)
                    {
                        products.Rows.Remove(current);
                    }
                    continue;
                }
                Dictionary<string, string> data = JsonSerializer.Deserialize<Dictionary<string, string>>(change["ROWDATA"].ToString());
                object[] values = columns.Select(c => data.TryGetValue(c.ColumnName, out string v) ? ConvertProductValue(v, c.DataType) : DBNull.Value).ToArray();
                if (current != null)
                {
                    current.ItemArray = values;
                }
                else
                {
                    products.Rows.Add(values);
                }
            }
            products.AcceptChanges();
        }
    }
}
