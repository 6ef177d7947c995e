using Mivanix.EslControl;

namespace EslCoreWebApplication.Models.Database
{
    /// <summary>Whether the staging table of a product table, and the trigger that writes the product table from it, exist on the data connection.</summary>
    public class ProductStagingStatusModel
    {
        public ProductStagingStatusModel(DatabaseSettings settings)
        {
            ProductTable = settings.Settings.Tables.Data;
            StagingTable = settings.Settings.Tables.DataStaging;
            UserName = settings.DataConnection.Sql?.UserName;
            try
            {
                ProductStagingTableExists = !string.IsNullOrEmpty(StagingTable) && DatabaseHelper.TableExists(StagingTable, settings.DataConnection);
                ProductTriggersExist = ProductStagingTableExists && ProductTableHelper.ProductTableHasTriggers(settings);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
        }

        public string ProductTable { get; }

        public string StagingTable { get; }

        public string UserName { get; }

        public bool ProductStagingTableExists { get; }

        public bool ProductTriggersExist { get; }

        /// <summary>Why the data connection could not be asked; null when it answered.</summary>
        public string Error { get; }
    }
}
