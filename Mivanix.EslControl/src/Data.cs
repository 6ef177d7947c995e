using System.Text.Json.Serialization;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The product table: how it is refreshed, its key and its roles of columns.
    /// </summary>
    public class Data
    {
        /// <summary>Disabled (= NONE): no product source, products come through the API/CMS.</summary>
        public DataRefreshMethod? RefreshMethod { get; set; } = DataRefreshMethod.Disabled;

        public RefreshSchedule RefreshSchedule { get; set; }

        public DataOption Option { get; set; }

        /// <summary>All products are held in memory, not only the linked ones.</summary>
        [JsonIgnore]
        public bool CachingEnabled
        {
            get { return !Option.HasFlag(DataOption.LoadOnlyLinked); }
        }

        public string[] PrimaryKey { get; set; } = Array.Empty<string>();

        public DataColumns Columns { get; set; } = new DataColumns();

        public bool IsView { get; set; }

        /// <summary>Changes made in the server are written back to the product source.</summary>
        public bool Writeable { get; set; }

        public bool RequireCsvHeader { get; set; }

        public bool StrictCsvValidation { get; set; }
    }
}
