using System.Data;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The product table read from the data source, and the state of that source.
    /// </summary>
    public static class ProductTableHelper
    {
        private static bool? _stagingAndTriggersOK;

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

        /// <summary>True when the product table of these settings has triggers on its data source.</summary>
        public static bool ProductTableHasTriggers(DatabaseSettings settings)
        {
            return DatabaseHelper.TriggerCount(settings.Settings.Tables.Data, settings.DataConnection) > 0;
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
                if (settings.Settings.Data.RefreshMethod != DataRefreshMethod.Sql || settings.DataConnection?.Sql == null ||
                    settings.DataConnection.Sql.SqlFormat == DBaseType.None)
                {
                    error = "No product data source is configured.";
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
                DataTable products = DatabaseHelper.GetSqlTable(settings.Settings.Tables.Data, "*", null, -1, settings.DataConnection);
                string[] key = settings.Settings.Data.PrimaryKey ?? Array.Empty<string>();
                if (key.Length > 0 && key.All(products.Columns.Contains))
                {
                    products.PrimaryKey = key.Select(k => products.Columns[k]).ToArray();
                }
                TableHelper.Products = products;
                ProductSyncResult.Latest = new ProductSyncResult { Time = DateTime.Now, Success = true, ProductCount = products.Rows.Count };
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
    }
}
