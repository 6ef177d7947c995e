using System.Data;
using System.Globalization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The product members of the API service: they read and change TableHelper.Products under
    /// ProductTableHelper.DataTableLockObject; changes go through ProcessUpdateTableForDefaultSchema.
    /// </summary>
    public partial class EslService
    {
        #region Products
        /// <summary>
        /// Reads a decimal written with a point or a comma as decimal separator; when both stand
        /// in the text the last one is the decimal separator and the other groups thousands
        /// ("1.234,5" and "1,234.5" are 1234.5). Leaves value as it was when the text is no number.
        /// </summary>
        public static bool TryParseProductDecimal(string? text, ref decimal value)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            string s = text.Trim().Replace(" ", "").Replace("\u00A0", "");
            int comma = s.LastIndexOf(','), point = s.LastIndexOf('.');
            s = comma > point ? s.Replace(".", "").Replace(',', '.') : s.Replace(",", "");
            if (decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The products that ProductTableHelper.GetProductData finds for the text (its Id first,
        /// then Id or description holding it, * wildcards, !text for NOT), at most limit unless
        /// limit is negative; null when none.
        /// </summary>
        public DataTable? GetProduct(string text, int limit)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                List<DataRow> rows = ProductTableHelper.GetProductData(text, true, limit);
                if (rows.Count == 0 || TableHelper.Products == null)
                {
                    return null;
                }
                DataTable result = TableHelper.Products.Clone();
                rows.ForEach(result.ImportRow);
                return result;
            }
        }

        /// <summary>Changes the posted columns of existing products; every row must find its product.</summary>
        public EslServerApiObject PutProducts(DataTable posted)
        {
            return ChangeProducts(posted, false, "PUT_PRODUCTS");
        }

        /// <summary>Changes the posted columns of existing products and adds the products not found.</summary>
        public EslServerApiObject PostProducts(DataTable posted)
        {
            return ChangeProducts(posted, true, "POST_PRODUCTS");
        }

        /// <summary>
        /// Sets one field of the first product with this Id; the product's description after the
        /// change, null when there is no such product, or an ERROR text.
        /// </summary>
        public string ChangeProduct(string article, string field, string value)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                DataRow row = ProductTableHelper.GetProductData(article, false, 1, true).FirstOrDefault();
                DataTable products = TableHelper.Products;
                if (row == null)
                {
                    return null;
                }
                if (!products.Columns.Contains(field))
                {
                    return "ERROR: No column named '" + field + "'";
                }
                DataTable changes = products.Clone();
                object[] values = row.ItemArray;
                try
                {
                    values[products.Columns[field].Ordinal] = ProductTableHelper.ConvertProductValue(value, products.Columns[field].DataType);
                    changes.Rows.Add(values);
                    ProductTableHelper.ProcessUpdateTableForDefaultSchema(changes, false);
                }
                catch (Exception ex) when (ex is FormatException or DataException)
                {
                    return "ERROR: " + ex.Message;
                }
                string description = DatabaseSettings.Default.Settings.Data.Columns.Description;
                return products.Columns.Contains(description) ? changes.Rows[0][description].ToString() : value;
            }
        }

        /// <summary>Deletes every product with this Id.</summary>
        public EslServerApiObject DeleteProduct(string article)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                List<DataRow> rows = ProductTableHelper.GetProductData(article, false, -1, true);
                return rows.Count == 0 ? ProductResult("DELETE_PRODUCT", "ERROR: No product with ID '" + article + "'") : DeleteRows("DELETE_PRODUCT", rows, 0);
            }
        }

        /// <summary>
        /// Deletes the products named by the rows: by the key columns when the table holds them all,
        /// else by the Id column, else by its first column taken as Id. Ids not found are counted (Param2).
        /// </summary>
        public EslServerApiObject DeleteProducts(DataTable posted)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                DataTable products = TableHelper.Products;
                if (products == null)
                {
                    return ProductResult("DELETE_PRODUCTS", "ERROR: No product table is loaded.");
                }
                var rows = new List<DataRow>();
                int missing = 0;
                foreach (DataRow postedRow in posted.Rows)
                {
                    List<DataRow> found = FindProducts(products, posted, postedRow);
                    missing += found.Count == 0 ? 1 : 0;
                    rows.AddRange(found.Where(r => !rows.Contains(r)));
                }
                return DeleteRows("DELETE_PRODUCTS", rows, missing);
            }
        }

        private static EslServerApiObject DeleteRows(string action, List<DataRow> rows, int missing)
        {
            DataTable changes = TableHelper.Products.Clone();
            foreach (DataRow row in rows)
            {
                changes.Rows.Add(row.ItemArray).AcceptChanges();
                changes.Rows[changes.Rows.Count - 1].Delete();
            }
            ProductTableHelper.ProcessUpdateTableForDefaultSchema(changes, false);
            return new EslServerApiObject { Action = action, Result = "OK", Param1 = rows.Count.ToString(), Param2 = missing.ToString() };
        }

        /// <summary>
        /// The loaded products a posted row names: by the key columns when the posted table holds
        /// them all, else by the Id column, else by its first column taken as Id.
        /// </summary>
        private static List<DataRow> FindProducts(DataTable products, DataTable posted, DataRow postedRow)
        {
            if (products.PrimaryKey.Length > 0 && products.PrimaryKey.All(c => posted.Columns.Contains(c.ColumnName)))
            {
                DataRow row = products.Rows.Find(products.PrimaryKey.Select(c => ProductTableHelper.ConvertProductValue(postedRow[c.ColumnName], c.DataType)).ToArray());
                return row == null ? new List<DataRow>() : new List<DataRow> { row };
            }
            string idColumn = DatabaseSettings.Default.Settings.Data.Columns.Id;
            object id = posted.Columns.Contains(idColumn) ? postedRow[idColumn] : postedRow[0];
            return ProductTableHelper.GetProductData(Convert.ToString(id, CultureInfo.InvariantCulture), false, -1, true);
        }

        /// <summary>
        /// Changes (and with addMissing adds) the posted rows; columns a row does not send (or sends
        /// as null) keep their value (or get their default in a new row). The whole table is refused
        /// at the first bad row.
        /// </summary>
        private static EslServerApiObject ChangeProducts(DataTable posted, bool addMissing, string action)
        {
            lock (ProductTableHelper.DataTableLockObject)
            {
                DataTable products = TableHelper.Products;
                if (products == null || products.PrimaryKey.Length == 0)
                {
                    return ProductResult(action, "ERROR: No product table with key columns is loaded.");
                }
                DataColumn unknown = posted.Columns.Cast<DataColumn>().FirstOrDefault(c => !products.Columns.Contains(c.ColumnName));
                if (unknown != null)
                {
                    return ProductResult(action, "ERROR: No column named '" + unknown.ColumnName + "'");
                }
                DataTable changes = products.Clone();
                for (int i = 0; i < posted.Rows.Count; i++)
                {
                    DataRow postedRow = posted.Rows[i];
                    try
                    {
                        List<DataRow> found = FindProducts(products, posted, postedRow);
                        if (found.Count > 1)
                        {
                            return ProductResult(action, "ERROR: Row " + (i + 1) + " names " + found.Count + " products; send the key columns");
                        }
                        if (found.Count == 0 && !addMissing)
                        {
                            return ProductResult(action, "ERROR: Row " + (i + 1) + ": product not found");
                        }
                        object[] values = found.FirstOrDefault()?.ItemArray ?? products.Columns.Cast<DataColumn>().Select(c => c.DefaultValue).ToArray();
                        foreach (DataColumn column in posted.Columns.Cast<DataColumn>().Where(c => !postedRow.IsNull(c)))
                        {
                            DataColumn target = products.Columns[column.ColumnName];
                            values[target.Ordinal] = ProductTableHelper.ConvertProductValue(postedRow[column], target.DataType);
                        }
                        changes.Rows.Add(values);
                    }
                    catch (Exception ex) when (ex is FormatException or DataException)
                    {
                        return ProductResult(action, "ERROR: Row " + (i + 1) + ": " + ex.Message);
                    }
                }
                try
                {
                    ProductTableHelper.ProcessUpdateTableForDefaultSchema(changes, false);
                }
                catch (DataException ex)
                {
                    return ProductResult(action, "ERROR: " + ex.Message);
                }
                return new EslServerApiObject { Action = action, Result = "OK", Param1 = changes.Rows.Count.ToString() };
            }
        }

        private static EslServerApiObject ProductResult(string action, string result)
        {
            return new EslServerApiObject { Action = action, Result = result };
        }
        #endregion
    }
}
