namespace Mivanix.EslControl
{
    /// <summary>The label status table (LABELSTATUS) of the system database.</summary>
    public static class LabelStatusHelper
    {
        public static IEnumerable<string> LabelStatusColumns => LogTableHelper.ColumnsOf(LogTableHelper.LoggingTables.LabelStatus);
    }
}
