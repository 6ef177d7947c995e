namespace Mivanix.EslControl
{
    /// <summary>
    /// A product CSV file fetched over HTTP.
    /// </summary>
    public class ApiCsv
    {
        public string Url { get; set; } = "";
    }
}
