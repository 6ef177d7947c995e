using System.Net.Http.Json;
using System.Text.Json;
using Mivanix.EslControl.Properties;

namespace Mivanix.EslControl
{
    /// <summary>
    /// Downloads the security keys of the BLE labels this server knows from the ESLConnect cloud
    /// workspace (Settings.EslConnectEndpoint) with the workspace API key, into ESLKEYS.
    /// The cloud answers GET api/workspace (200 for a valid key in x-api-key, else 401) and
    /// POST api/eslkeys {"macs":[...]} with {"keys":{mac:key}} for the labels the workspace holds.
    /// </summary>
    public static class EslKeySyncHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string Endpoint
        {
            get
            {
                string endpoint = Settings.Default.EslConnectEndpoint ?? "";
                return endpoint.EndsWith('/') ? endpoint : endpoint + "/";
            }
        }

        public static bool HasWorkspaceApiKeyConfigured => !string.IsNullOrWhiteSpace(Settings.Default.DecryptedEslConnectApiKey);

        /// <summary>Throws with the reason when the cloud does not accept the key.</summary>
        public static async Task ValidateWorkspaceApiKeyAsync(string apiKey, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint + "api/workspace");
            request.Headers.Add("x-api-key", apiKey);
            using HttpResponseMessage response = await Client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"ESLConnect refused the workspace API key ({(int)response.StatusCode} {response.ReasonPhrase}).");
        }

        /// <summary>
        /// Asks the workspace for the keys of the known BLE labels (those some gateway reports and the
        /// linked ones); with force also for labels whose key is stored already.
        /// </summary>
        public static async Task<EslKeySyncResult> SyncKnownBleEslKeysAsync(bool force)
        {
            var result = new EslKeySyncResult();
            var macs = EslNetworkController.EslList.Values.Select(l => l.MAC).ToList();
            lock (LinkTableHelper.LinkTableLockObject)
            {
                macs.AddRange(LinkTableHelper.IndexedLinksByMac?.Values.Select(l => l[0].MAC) ?? Enumerable.Empty<MAC_Address>());
            }
            macs = macs.Where(m => m != null && m.IsBle).Distinct().Where(m => force || EslKeysTableHelper.GetEslKey(m) == null).ToList();
            result.RequestedCount = macs.Count;
            if (macs.Count > 0)
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint + "api/eslkeys")
                    {
                        Content = JsonContent.Create(new { macs = macs.Select(m => m.ToString()) })
                    };
                    request.Headers.Add("x-api-key", Settings.Default.DecryptedEslConnectApiKey);
                    using HttpResponseMessage response = await Client.SendAsync(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        result.Errors.Add($"ESLConnect answered {(int)response.StatusCode} {response.ReasonPhrase}.");
                    }
                    else
                    {
                        using JsonDocument answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                        foreach (JsonProperty key in answer.RootElement.GetProperty("keys").EnumerateObject())
                        {
                            var mac = new MAC_Address(key.Name);
                            string value = key.Value.GetString();
                            if (!macs.Contains(mac) || string.IsNullOrWhiteSpace(value))
                                continue;
                            result.FoundCount++;
                            if (EslKeysTableHelper.StoreEslKey(mac, value))
                                result.StoredCount++;
                        }
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
                {
                    result.Errors.Add("ESLConnect key download failed: " + e.Message);
                }
            }
            foreach (BLE_Label label in EslNetworkController.EslList.Values.OfType<BLE_Label>())
                label.RefreshKeyStatus();
            result.TotalStoredCount = EslKeysTableHelper.GetEslKeyCount();
            result.Success = result.Errors.Count == 0;
            EslController.LogMessage($"ESLConnect key sync: requested {result.RequestedCount}, found {result.FoundCount}, stored {result.StoredCount}" +
                (result.Success ? "" : ": " + string.Join("; ", result.Errors)));
            return result;
        }
    }

    /// <summary>The outcome of a key download.</summary>
    public class EslKeySyncResult
    {
        public bool Success { get; set; }
        public int RequestedCount { get; set; }
        public int FoundCount { get; set; }
        public int StoredCount { get; set; }
        public int TotalStoredCount { get; set; }
        public List<string> Errors { get; } = new List<string>();
    }
}
