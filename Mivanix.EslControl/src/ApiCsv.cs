namespace Mivanix.EslControl
{
    /// <summary>
    /// A product CSV file fetched over HTTP.
    /// </summary>
    public class ApiCsv
    {
        public string Url { get; set; } = "";

        /// <summary>Request headers sent with the GET (an API key, say).</summary>
        public List<ApiCsvHeader> Headers { get; set; } = new List<ApiCsvHeader>();
    }

    public class ApiCsvHeader
    {
        public string Name { get; set; } = "";

        [System.Text.Json.Serialization.JsonConverter(typeof(JsonConverters.EncryptedStringConverter))]
        public string Value { get; set; } = "";
    }
}
