namespace Mivanix.EslControl
{
    /// <summary>
    /// A product source that is a CSV file answered by an HTTP GET (Connection.ApiCsv: the address and request headers).
    /// </summary>
    public static class ApiCsvHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>The CSV text of the latest download; null before the first one of a source.</summary>
        public static string LatestDownload { get; set; }

        /// <summary>How many times the current source was read; -1 before its first read.</summary>
        public static int CurrentReloadCounter { get; set; } = -1;

        /// <summary>GETs the CSV of the connection: true with the text, or false with the reason.</summary>
        public static bool TestConnection(Connection connection, out string result)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, connection?.ApiCsv?.Url);
                foreach (ApiCsvHeader header in connection.ApiCsv.Headers ?? new List<ApiCsvHeader>())
                {
                    if (!string.IsNullOrWhiteSpace(header?.Name))
                    {
                        request.Headers.TryAddWithoutValidation(header.Name.Trim(), header.Value ?? "");
                    }
                }
                using HttpResponseMessage response = Client.Send(request);
                result = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                if (!response.IsSuccessStatusCode)
                {
                    result = "The server answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }

        /// <summary>Downloads the CSV of the current source into LatestDownload; the text, or null with the reason in error.</summary>
        internal static string Download(out string error)
        {
            error = null;
            if (!TestConnection(DatabaseSettings.Default.DataConnection, out string text))
            {
                error = text;
                return null;
            }
            LatestDownload = text;
            CurrentReloadCounter++;
            return text;
        }
    }
}
