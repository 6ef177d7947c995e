namespace Mivanix.EslControl
{
    /// <summary>
    /// The product-table part of DatabaseSettings (DatabaseSettings.Settings).
    /// </summary>
    public class DbConfig
    {
        public Data Data { get; set; } = new Data();

        public TableNames Tables { get; set; } = new TableNames();

        /// <summary>How local changes fare when a read-only product source is reloaded.</summary>
        public OverwriteLocalChanges OverwriteLocalChanges { get; set; }

        /// <summary>The field separator of CSV product files.</summary>
        public char FieldSeparatorChar { get; set; } = ',';

        /// <summary>The row of a CSV product file where the data begins.</summary>
        public int HeaderLine { get; set; }

        public bool DisabledGUI { get; set; }
    }
}
