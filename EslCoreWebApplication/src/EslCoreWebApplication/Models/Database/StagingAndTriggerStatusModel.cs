using Mivanix.EslControl;

namespace EslCoreWebApplication.Models.Database
{
    /// <summary>The state of the tables the server writes: the product staging table and its trigger (with permission staging) and the link table.</summary>
    public class StagingAndTriggerStatusModel : ProductStagingStatusModel
    {
        public StagingAndTriggerStatusModel(DatabaseSettings settings) : base(settings)
        {
            PermissionStaging = settings.Settings.Data.Option.HasFlag(DataOption.PermissionStaging);
            LinkTable = settings.Settings.Tables.Link;
            ProductStagingAndTriggersOK = ProductTableHelper.ProductStagingAndTriggersOK;
            LinkTableOK = LinkTableHelper.LinkStagingAndTriggersOK;
        }

        public bool PermissionStaging { get; }

        public string LinkTable { get; }

        public bool ProductStagingAndTriggersOK { get; }

        public bool LinkTableOK { get; }
    }
}
