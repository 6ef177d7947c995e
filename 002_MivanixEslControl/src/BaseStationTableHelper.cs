namespace Mivanix.EslControl
{
    /// <summary>The base-station status table (BASESTATIONSTATUS) of the system database.</summary>
    public static class BaseStationTableHelper
    {
        public static string[] BaseStationColumns => LogTableHelper.ColumnsOf(LogTableHelper.LoggingTables.BaseStationStatus);
    }
}
