using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using EslCoreWebApplication.General;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;

namespace EslCoreWebApplication
{
    /// <summary>
    /// The licence and its limits. A licence comes only from the registration tool, for this
    /// machine's fingerprint, and counts only once it verifies; without one the system is
    /// unlicensed, and an unlicensed system has no base stations to spare.
    /// </summary>
    public static class LicenseController
    {
        /// <summary>
        /// Base stations an unlicensed system may run.
        /// </summary>
        private const int UnlicensedEbsCount = 0;

        /// <summary>
        /// Monochrome labels (up to 296 pixels wide) and colour labels an unlicensed system may link.
        /// </summary>
        private const int UnlicensedEslCount = 0;

        /// <summary>
        /// 11 or 22 characters, without the look-alikes 0, O, I and l.
        /// </summary>
        private static readonly Regex ActivationCodePattern = new Regex("^(?:[a-km-zA-HJ-NP-Z1-9]{11}|[a-km-zA-HJ-NP-Z1-9]{22})$");

        private static string _fingerprint;

        /// <summary>
        /// This machine as the registration tool knows it: the SHA-256 of its machine id (else of
        /// its network adapters' MAC addresses), as eight groups of four hex digits.
        /// </summary>
        public static string Fingerprint
        {
            get { return _fingerprint ??= ComputeFingerprint(); }
        }

        /// <summary>
        /// The serial number of the licence; null while unlicensed.
        /// </summary>
        public static string Serial { get; private set; }

        /// <summary>
        /// The licence in words, as CheckLicense last found it.
        /// </summary>
        public static string LicenseString { get; private set; } = "Unlicensed";

        /// <summary>
        /// Days the licence has left. No licence verifies here (see Accept), so the system is
        /// unlicensed and has none.
        /// </summary>
        public static int DaysUntilExpiry
        {
            get { return 0; }
        }

        /// <summary>
        /// True when no further base station may be connected.
        /// </summary>
        public static bool LicenseEBSLimitReached()
        {
            return EslNetworkController.BaseStations.Count >= UnlicensedEbsCount;
        }

        /// <summary>
        /// True when the new links (labels not linked yet), added to the labels the link table
        /// holds, pass the licence's limit of monochrome or of colour labels.
        /// </summary>
        public static bool LicenseESLLimitReached(System.Data.DataTable links, int newMonochrome, int newColor)
        {
            int monochrome = 0, color = 0;
            foreach (string mac in links?.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r[2])).Distinct() ?? Enumerable.Empty<string>())
            {
                if (EslNetworkController.EslVariantByAddress(new MAC_Address(mac)).Width > 296)
                    color++;
                else
                    monochrome++;
            }
            return newMonochrome > 0 && monochrome + newMonochrome > UnlicensedEslCount || newColor > 0 && color + newColor > UnlicensedEslCount;
        }

        /// <summary>
        /// Sends a well-formed activation code with the fingerprint to the registration tool; true
        /// when the tool answers with a licence that verifies.
        /// </summary>
        public static bool ActivateLicense(string activationCode)
        {
            if (activationCode == null || !ActivationCodePattern.IsMatch(activationCode))
            {
                return false;
            }
            string license = RequestLicenseAsync("activate", activationCode).GetAwaiter().GetResult();
            return license != null && Accept(license);
        }

        /// <summary>
        /// Fetches the licence the registration tool holds for this fingerprint; true when there
        /// is one and it verifies.
        /// </summary>
        public static async Task<bool> SyncWithLicenseFromRegistrationTool()
        {
            string license = await RequestLicenseAsync("license", null);
            return license != null && Accept(license);
        }

        /// <summary>
        /// Describes the licence in LicenseString.
        /// </summary>
        public static void CheckLicense()
        {
            LicenseString = Serial == null ? "Unlicensed" : "Serial " + Serial;
        }

        /// <summary>
        /// A licence counts only when it verifies against its issuer's signature for this
        /// fingerprint. This source holds no issuer key, so no licence verifies here and the
        /// system stays unlicensed.
        /// </summary>
        private static bool Accept(string license)
        {
            EslController.LogMessage("The licence from the registration tool is not accepted: it cannot be verified.");
            return false;
        }

        /// <summary>
        /// Posts the fingerprint (and the activation code) to the registration tool; its answer
        /// when it hands out a licence, null when it refuses or cannot be reached.
        /// </summary>
        private static async Task<string> RequestLicenseAsync(string path, string activationCode)
        {
            var fields = new Dictionary<string, string> { ["fingerprint"] = Fingerprint };
            if (activationCode != null)
            {
                fields["activationCode"] = activationCode;
            }
            try
            {
                Uri uri = new Uri(new Uri(Settings.Default.LicenseRegistrationToolUrl.TrimEnd('/') + "/"), path);
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using HttpResponseMessage response = await HttpClientHelper.GetHttpClient(HttpClientHelper.ClientName.Default)
                    .PostAsync(uri, new FormUrlEncodedContent(fields), timeout.Token);
                string answer = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode && answer.Length > 0)
                {
                    return answer;
                }
                EslController.LogMessage("The licence registration tool refused: " + (int)response.StatusCode + " " + answer);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is UriFormatException)
            {
                EslController.LogMessage("The licence registration tool cannot be reached: " + ex.Message);
            }
            return null;
        }

        private static string ComputeFingerprint()
        {
            string machine = new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }.Where(File.Exists)
                .Select(file => File.ReadAllText(file).Trim()).FirstOrDefault(id => id.Length > 0);
            if (machine == null)
            {
                machine = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
                    .Select(n => n.GetPhysicalAddress().ToString()).Where(mac => mac.Trim('0').Length > 0).OrderBy(mac => mac, StringComparer.Ordinal));
            }
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(machine.Length > 0 ? machine : Environment.MachineName));
            return string.Join("-", Enumerable.Range(0, 8).Select(i => Convert.ToHexString(hash, i * 2, 2)));
        }
    }
}
