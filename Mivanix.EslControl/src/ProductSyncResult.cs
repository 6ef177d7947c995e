namespace Mivanix.EslControl
{
    /// <summary>
    /// The outcome of a product synchronisation with the data source.
    /// </summary>
    public sealed class ProductSyncResult
    {
        /// <summary>The outcome of the latest synchronisation; empty before the first one.</summary>
        public static ProductSyncResult Latest { get; internal set; } = new ProductSyncResult();

        public DateTime? Time { get; init; }

        public bool Success { get; init; }

        public int ProductCount { get; init; }

        public string Error { get; init; }
    }
}
