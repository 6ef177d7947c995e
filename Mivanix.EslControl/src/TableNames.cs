namespace Mivanix.EslControl
{
    /// <summary>
    /// The table names: products and their staging table on the data connection, links on the
    /// logging connection.
    /// </summary>
    public class TableNames
    {
        public string Data { get; set; } = "";

        public string DataStaging { get; set; } = "";

        public string Link { get; set; } = "ESL_LINKS";
    }
}
