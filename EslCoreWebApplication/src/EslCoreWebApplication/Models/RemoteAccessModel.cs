using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Text.Json;
using Mivanix.EslControl;

namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// The remote-access tunnel of an EBS-50: the tunnel (balancer) server and the name this system
    /// registers there. The balancer client reads its settings from AppsettingsPath.
    /// </summary>
    public class RemoteAccessModel
    {
        [Required]
        [Url]
        public string TunnelServerUrl { get; set; }

        [Required]
        [RegularExpression("^[A-Za-z0-9][A-Za-z0-9-]{0,62}$")]
        public string SystemName { get; set; }

        /// <summary>balancer_client/appsettings.json under the data root.</summary>
        public static string AppsettingsPath
        {
            get { return Path.Combine(PathHelper.GetPersistentDataRoot(), "balancer_client", "appsettings.json"); }
        }

        /// <summary>Fills the fields from the stored balancer client settings; the system name defaults to the hostname.</summary>
        public void PrefillModel()
        {
            SystemName = EslNetworkController.HostInformation.Hostname;
            if (File.Exists(AppsettingsPath))
            {
                var stored = JsonSerializer.Deserialize<RemoteAccessModel>(File.ReadAllText(AppsettingsPath));
                TunnelServerUrl = stored?.TunnelServerUrl;
                SystemName = stored?.SystemName ?? SystemName;
            }
        }

        /// <summary>True when the tunnel server answers (any status below 500) within 10 s.</summary>
        public bool TunnelServerReachable(IHttpClientFactory factory)
        {
            try
            {
                using HttpClient client = factory.CreateClient();
                client.Timeout = TimeSpan.FromSeconds(10);
                return (int)client.GetAsync(TunnelServerUrl).GetAwaiter().GetResult().StatusCode < 500;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
            {
                return false;
            }
        }

        /// <summary>Asks the tunnel server whether the system name may be used: GET api/systemname/{name}, success or the server's reason.</summary>
        public (bool success, string message) SystemNameValid(IHttpClientFactory factory)
        {
            try
            {
                using HttpClient client = factory.CreateClient();
                client.Timeout = TimeSpan.FromSeconds(10);
                HttpResponseMessage response = client.GetAsync(TunnelServerUrl.TrimEnd('/') + "/api/systemname/" + Uri.EscapeDataString(SystemName)).GetAwaiter().GetResult();
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return (response.IsSuccessStatusCode, string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>Writes the server and name to the balancer client settings; false (logged) when that fails.</summary>
        public bool StoreClientBalancerAppsettings()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AppsettingsPath));
                File.WriteAllText(AppsettingsPath, JsonSerializer.Serialize(this));
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                EslController.LogException(ex.ToString());
                return false;
            }
        }
    }
}
