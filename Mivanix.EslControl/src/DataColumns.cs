namespace Mivanix.EslControl
{
    /// <summary>
    /// The roles of the product columns (Data.Columns), by column name.
    /// </summary>
    public class DataColumns
    {
        public string Id { get; set; } = "";

        public string Description { get; set; } = "";

        /// <summary>Null when no column holds a barcode.</summary>
        public string Barcode { get; set; }

        /// <summary>The column names as parsed from the source and as shown.</summary>
        public string[] ParsedNames { get; set; } = Array.Empty<string>();

        public string[] DisplayNames { get; set; } = Array.Empty<string>();
    }
}
