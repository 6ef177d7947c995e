using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EslCoreWebApplication.General;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Mivanix.EslControl;
using Mivanix.EslControl.Properties;
using Mivanix.EslSecurity;
using EslCoreWebApplication.Models;

namespace EslCoreWebApplication.Controllers
{
    /// <summary>
    /// Keeps no state of its own besides the injected factory; settings persist in
    /// SystemSettings.Default, and the host is changed and queried through scripts.
    /// </summary>
    public class SystemController : Controller
    {
        /// <summary>
        /// Injected HTTP client factory, used only by StartRemoteAccess, which hands it to the
        /// RemoteAccessModel reachability and system-name checks.
        /// </summary>
        IHttpClientFactory _httpClientFactory;
        public SystemController(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Prepares text for placement inside a single-quoted shell word: each ' becomes '\''
        /// (close the quote, an escaped quote, reopen), so it's becomes it'\''s and the shell
        /// rebuilds the original text. Null is treated as empty. The caller must supply the
        /// surrounding quotes, as several actions below do by hand.
        /// </summary>
        private static string ShellEscape(string value)
        {
            return (value ?? string.Empty).Replace("'", "'\\''");
        }

        /// <summary>
        /// Returns a complete single-quoted argument, e.g. a b becomes 'a b'. Null or empty yields
        /// an empty string instead of '', so the argument vanishes from the command line and later
        /// positional arguments shift left by one; the hand-quoted calls below keep an empty slot
        /// as '' instead.
        /// </summary>
        private static string ShellArg(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : "'" + ShellEscape(value) + "'";
        }

        /// <summary>
        /// Confines a path to a base folder. Both are made absolute with Path.GetFullPath, which
        /// resolves . and .. segments, and the base gets exactly one trailing separator so /mnt
        /// does not accept /mntx/file. The comparison is ordinal, hence case-sensitive, and the
        /// path must be longer than the base, so the base folder itself is rejected. Example: base
        /// /mnt with /mnt/../etc/x resolves to /etc/x and returns false; /mnt/usb/a stays as is and
        /// returns true.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal) && fullPath.Length > fullBase.Length;
        }

        /// <summary>
        /// Chooses the page by deployment: cloud deployments get their own view, EBS50-hosted
        /// devices get the full settings view with per-user permissions, and any other host is
        /// redirected to the NoPermission page.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult Settings()
        {
            if (DeploymentProfile.IsCloud)
            {
                return View("CloudSystemSettings");
            }
            if (SystemHelper.HostedOnEBS50)
            {
                var perms = new SystemPermissions();

                // The session value is decoded with Encoding.Default and passed as one string to
                // GetSystemSettingsPermissionsForCurrentUser, which fills perms; when the session
                // has no user entry, perms is rendered as constructed.
                HttpContext.Session.TryGetValue("user", out byte[] resultByteArray);
                if (resultByteArray != null && resultByteArray.Length > 0)
                {
                    var usernameAndEmail = System.Text.Encoding.Default.GetString(resultByteArray);
                    SystemHelper.GetSystemSettingsPermissionsForCurrentUser(usernameAndEmail, perms);
                }
                return View("SystemSettings", perms);
            }
            else 
            {
                return Redirect(Url.Action("NoPermission", "Account"));
            }
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult GetHostname()
        {
            // The script output is returned as is, without the CR/LF trimming that SetHostname
            // applies when it reads the same script.
            var hostname = SystemHelper.ExecuteBashCommand("get_hostname.sh");
            return Json(new { hostname = hostname }); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetHostname(string hostname)
        {
            // Trim is called on the bound parameter directly, so a request without a hostname
            // raises before anything is stored.
            hostname = hostname.Trim();
            // The setting is saved only when it changed, but the script below runs on every call,
            // so the requested name is reapplied to the host each time.
            if (SystemSettings.Default.Hostname != hostname)
            {
                SystemSettings.Default.Hostname = hostname;
                SystemSettings.Default.Save();
            }
            SystemHelper.ExecuteBashCommand("set_hostname.sh " + ShellArg(hostname));
            if (SystemHelper.HostedOnEBS50)
            {
                // On EBS50 hosts the cached host information is refreshed from what the script now
                // reports, with CR and LF stripped, rather than from the requested string, so it
                // holds the host's own value.
                EslNetworkController.HostInformation.Hostname = SystemHelper.ExecuteBashCommand("get_hostname.sh").Trim(new char[] { '\r', '\n' });
            }
            // Json(Ok()) serializes the OkResult object into the body with status 200; several
            // setters below reply the same way.
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetupStaticEthernetSettings(string IPAddress, string subnetMask, string defaultGateway, string primaryDNS, string secondaryDNS)
        {
            // A secondaryDNS that starts with '.' is stored and passed as empty. The check reads
            // index 0, so the parameter must be a non-empty string.
            if (secondaryDNS[0] == '.')
                secondaryDNS = "";

            // The prefix length is derived once from the dotted mask, stored as text, and passed
            // to the script as a bare integer next to the mask itself.
            int subnetmaskBits = SystemHelper.GetSubnetmaskBits(subnetMask);
            SystemSettings.Default.EthernetSettingsIPAddressIsStatic = true;
            SystemSettings.Default.EthernetSettingsIPAddress = IPAddress;
            SystemSettings.Default.EthernetSettingsSubnetMask = subnetMask;
            SystemSettings.Default.EthernetSettingsSubnetMaskBits = subnetmaskBits.ToString();
            SystemSettings.Default.EthernetSettingsDefaultGateway = defaultGateway;
            SystemSettings.Default.EthernetSettingsPrimaryDNS = primaryDNS;
            SystemSettings.Default.EthernetSettingsSecondaryDNS = secondaryDNS;
            // Settings are saved before the script runs, so the stored values change even if
            // applying them on the host fails.
            SystemSettings.Default.Save();
            // Argument order is address, mask, prefix bits, gateway, primary DNS, secondary DNS.
            // Because ShellArg drops empty values, an empty secondary DNS leaves the script with
            // five arguments instead of six.
            SystemHelper.ExecuteBashCommand("set_static_ethernet_settings.sh " + ShellArg(IPAddress) + " " + ShellArg(subnetMask) + " " + subnetmaskBits + " " + ShellArg(defaultGateway) + 
                " " + ShellArg(primaryDNS) + " " + ShellArg(secondaryDNS));
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult EthernetCableConnected()
        {
            // Three-way reading of the script output: empty output gives unavailable, a first
            // character of '1' gives connected, and anything else, including error text, gives
            // disconnected. Replies are plain text through Ok(string), not JSON.
            var etherentCableConnectedResult = SystemHelper.ExecuteBashCommand("check_ethernet_cable_connected.sh");
            if (etherentCableConnectedResult.Length < 1)
            {
                return Ok("unavailable");
            }
            
            if (etherentCableConnectedResult[0] != '1')
            {
                return Ok("disconnected");
            }
            return Ok("connected");
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetupDynamicEthernetSettings()
        {
            // The static flag is cleared and saved first, then the host is switched to DHCP; the
            // reply is the same OkResult whatever the script printed.
            SystemSettings.Default.EthernetSettingsIPAddressIsStatic = false;
            SystemSettings.Default.Save();
            SystemHelper.ExecuteBashCommand("set_dynamic_ethernet_settings.sh");
            var ethernetIFName = SystemHelper.ExecuteBashCommand("get_ethernet_if_name.sh").Trim();
            JsonResult info = ExtractDHCPInfo(ethernetIFName);

            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult GetEthernetIPAddress()
        {
            var ipAddress = SystemHelper.GetIPAddress();
            return Json(ipAddress); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult DynamicEthernetInfo()
        {
            // The interface name is trimmed of its trailing newline because ExtractDHCPInfo builds
            // the search text interfaceName + .network from it, and a newline inside that text
            // would stop any file from matching.
            var ethernetIFName = SystemHelper.ExecuteBashCommand("get_ethernet_if_name.sh").Trim();
            return ExtractDHCPInfo(ethernetIFName);
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableWiFiAccessPoint()
        {
            // The setting is written only when it was enabled, but the disable script runs on
            // every call, so the host is brought to the disabled state even if the stored flag was
            // already false.
            if (SystemSettings.Default.WiFiAccessPointEnabled)
            {
                SystemSettings.Default.WiFiAccessPointEnabled = false;
                SystemSettings.Default.Save();
            }
            SystemHelper.ExecuteBashCommand("disable_access_point.sh");
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult WiFiAccessPointStatus()
        {
            // Returns the trimmed script text as a plain-text 200 reply; no interpretation happens
            // here.
            return Ok(SystemHelper.ExecuteBashCommand("get_wifi_access_point_status.sh").Trim());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableDHCPServer()
        {
            // Same pattern as DisableWiFiAccessPoint: save only on change, run the disable script
            // unconditionally.
            if (SystemSettings.Default.DHCPSettingsEnabled)
            {
                SystemSettings.Default.DHCPSettingsEnabled = false;
                SystemSettings.Default.Save();
            }
            SystemHelper.ExecuteBashCommand("disable_dhcp_server.sh");
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult DHCPServerStatus()
        {
            return Ok(SystemHelper.ExecuteBashCommand("get_dhcp_server_status.sh").Trim());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ChangeWiFiAccessPointRegion(string countryCode)
        {
            // The script runs before the setting is saved, and its output does not affect what is
            // stored or returned: the new region is saved and Ok is returned whatever the script
            // printed.
            var result = SystemHelper.ExecuteBashCommand("change_wifi_access_point_region.sh " + ShellArg(countryCode));

            SystemSettings.Default.WiFiAccessPointRegion = countryCode;
            SystemSettings.Default.Save();
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetupWiFiAccessPoint(string SSID, bool hideSSID, string password, bool frequencyIs5Ghz, string countryCode, int channel)
        {
            // Arguments in order: SSID, hide flag as 1 or 0, password, 5 GHz flag as 1 or 0,
            // country code, channel. SSID and password are quoted by hand, so an empty value still
            // occupies its slot as '', while an empty country code is dropped by ShellArg and the
            // channel moves into its place.
            var result = SystemHelper.ExecuteBashCommand("set_ap.sh '" + ShellEscape(SSID) + "' " + ((hideSSID) ? 1 : 0) + " '" + ShellEscape(password) + "' " + ((frequencyIs5Ghz) ? 1 : 0) + " " + ShellArg(countryCode) + " " + channel);
            
            // All values are stored, with booleans kept as the strings "1" and "0", before the
            // script output is checked, so a failed start still leaves WiFiAccessPointEnabled
            // true. Setting up the access point also clears DHCPSettingsEnabled;
            // SetupWiFiIPSettings is the action that sets it back to true.
            SystemSettings.Default.WiFiAccessPointEnabled = true;
            SystemSettings.Default.WiFiAccessPointSSID = SSID;
            SystemSettings.Default.WiFiAccessPointSSIDHide = (hideSSID) ? "1" : "0";
            SystemSettings.Default.WiFiAccessPointPassword = password;
            SystemSettings.Default.WiFiAccessPointFrequency5GHz = (frequencyIs5Ghz) ? "1" : "0";
            SystemSettings.Default.WiFiAccessPointRegion = countryCode;
            SystemSettings.Default.WiFiAccessPointChannel = channel.ToString();
            SystemSettings.Default.DHCPSettingsEnabled = false;
            SystemSettings.Default.Save();

            // Failure is recognised only by the substring AP-DISABLED in the script output; any
            // other output, including empty output, is reported as success.
            if (result.Contains("AP-DISABLED"))
            {
                return Json(new ResultMessage<string>("error"));
            }
            return Json(new ResultMessage<string>("success"));
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
		public IActionResult SetupWiFiIPSettings(string ipAddress, string subnetMask, bool DHCPServerEnabled, string startIPAddress, string endIPAddress, int addressLeaseTime, bool infiniteAddressLeaseTime, string primaryDNS, string secondaryDNS)
        {
            // Address checks run only when the DHCP server is requested, in a fixed order, and the
            // first failing check decides the error key: ipAddress against the range start via
            // CheckIPSmallerEqual, then ipAddress and range start in one subnet, then range start
            // and range end in one subnet.
            if (DHCPServerEnabled)
            {
                if (!SystemHelper.CheckIPSmallerEqual(ipAddress, startIPAddress))
                {
                    return Json(new ResultMessage<string>("ip range error"));
                }
                if (!SystemHelper.IPsLieInSameSubnet(startIPAddress, ipAddress, subnetMask))
                {
                    return Json(new ResultMessage<string>("ip subnet AP error"));
                }
                if (!SystemHelper.IPsLieInSameSubnet(startIPAddress, endIPAddress, subnetMask))
                {
                    return Json(new ResultMessage<string>("ip subnet range error"));
                }
            }

            // The Wi-Fi address and mask are stored and applied whether or not the DHCP server is
            // requested; the mask reaches the script as prefix bits, unquoted.
            SystemSettings.Default.WiFiSettingsIPAddress = ipAddress;
            SystemSettings.Default.WiFiSettingsSubnetMask = subnetMask;
            SystemSettings.Default.Save();

            SystemHelper.ExecuteBashCommand("set_static_wifi_settings.sh " + ShellArg(ipAddress) + " " + SystemHelper.GetSubnetmaskBits(subnetMask));

            // When the DHCP server is not requested, DHCPSettingsEnabled keeps its previous value;
            // nothing in this action clears it.
            if (DHCPServerEnabled)
            {
                SystemSettings.Default.DHCPSettingsEnabled = true;
                SystemSettings.Default.DHCPServerStartIPAddress = startIPAddress;
                SystemSettings.Default.DHCPServerEndIPAddress = endIPAddress;
                SystemSettings.Default.DHCPServerAddressLeaseTime = addressLeaseTime;
                SystemSettings.Default.DHCPInfiniteLeaseTime = (infiniteAddressLeaseTime) ? "1" : "0";
                SystemSettings.Default.DHCPServerPrimaryDNS = primaryDNS;
                SystemSettings.Default.DHCPServerSecondaryDNS = secondaryDNS;
                SystemSettings.Default.Save();

                // In this branch the server settings are saved first, but the server script runs
                // only while the access point is enabled; otherwise the values are just stored.
                // Argument order is start, end, mask, lease time, infinite flag as 1 or 0, primary
                // DNS, secondary DNS, and ShellArg drops empty DNS values.
                if (SystemSettings.Default.WiFiAccessPointEnabled)
                {
                    var result = SystemHelper.ExecuteBashCommand("set_up_dhcp_server.sh " + ShellArg(startIPAddress) + " " + ShellArg(endIPAddress) + " " + ShellArg(subnetMask) + " " + addressLeaseTime + " " + ((infiniteAddressLeaseTime) ? 1 : 0) +
                        " " + ShellArg(primaryDNS) + " " + ShellArg(secondaryDNS));
                }
            }
            return Json(new ResultMessage<string>("success"));
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult DHCPLeasesServer()
        {
            // Parses lease lines of the form expiry MAC IP hostname, separated by single spaces,
            // into DHCPLeaseInfo objects. Rows are split on \n only, so a trailing \r would stay
            // on the hostname.
            var dhcpLeases = SystemHelper.ExecuteBashCommand("get_dhcp_leases_server.sh");
            var rows = dhcpLeases.Split("\n");
            var listOfLeases = new List<DHCPLeaseInfo>();

            // The first field of a row is read as Unix seconds counted from this UTC base and then
            // converted to the server's local zone; for example 3600 means one hour after the
            // base.
            DateTime runningTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            for (int i = 0; i < rows.Length; i++)
            {
                // Parsing stops at the first row of at most one character, such as the empty
                // string after the final newline, so rows after a blank line are ignored.
                if (rows[i].Length <= 1)
                {
                    break;
                }
                // Each row must have at least four space-separated fields; a shorter row raises an
                // IndexOutOfRangeException out of the action. Double spaces also shift the fields,
                // since Split(' ') keeps empty entries.
                var entryFields = rows[i].Split(' ');
                var info = new DHCPLeaseInfo();
                // The stored infinite-lease flag overrides the row: when it is "1", each parsed
                // lease shows Infinite and the first field is not read.
                if (SystemSettings.Default.DHCPInfiniteLeaseTime == "1")
                {
                    info.LeaseEndTime = "Infinite";
                }
                else
                {
                    int leaseTime;
                    // When the first field is not an integer, LeaseEndTime is left unassigned. The
                    // text is the long date, then the hour unpadded and minute and second as two
                    // digits, e.g. hour 9, minute 5, second 7 gives 9:05:07.
                    if (Int32.TryParse(entryFields[0], out leaseTime))
                    {
                        var endTime = runningTime.AddSeconds(leaseTime).ToLocalTime();
                        info.LeaseEndTime = endTime.ToLongDateString() + ", " + endTime.Hour + ":" + endTime.Minute.ToString("D2") + ":" + endTime.Second.ToString("D2");
                    }
                }
                info.ClientMacAddress = entryFields[1];
                info.ClientIPAddress = entryFields[2];
                info.ClientHostname = entryFields[3];
                listOfLeases.Add(info);
            }   
            // Leases come back in the order the script printed them.
            return Json(listOfLeases);
        }

        private IActionResult ProcessWiFiScanResult(string[] availableNetworksInfo)
        {
            //are any networks available?
            if (availableNetworksInfo.Length >= 2)
            {
                // Example: a first record of ||| splits into four empty strings, the loop finds no
                // non-empty field and returns at the last index, so the reply is unavailable. The
                // loop ends early at the first non-empty field and falls through to parsing.
                var networks = availableNetworksInfo[1].Split("|");
                //check the result for empty entries, if so then we know no networks are available yet
                for (int n = 0; n < networks.Length; n++)
                {
                    if (!string.IsNullOrEmpty(networks[n]))
                    {
                        break;
                    }
                    if(n == (networks.Length - 1))
                    {
                        //no networks available here
                        return Json("unavailable");
                    }
                }
            }

            var listOfNetworks = new List<NetworkInfo>();
            for (int i = 1; i < availableNetworksInfo.Length; i++)
            {
                try
                {
                    // Records are handled one at a time inside try: a record with too few fields
                    // throws on indexing, is written out through Trace.WriteLine and skipped, so
                    // one bad line does not lose the rest.
                    if (string.IsNullOrEmpty(availableNetworksInfo[i]))
                        continue;

                    var wifiInfo = availableNetworksInfo[i].Split("|");
                    var info = new NetworkInfo
                    {
                        MAC = wifiInfo[0],
                        SSID = wifiInfo[1],
                    };

                    //apparantly, the network name is missing and a hidden network is found
                    if (info.SSID.Trim() == "SSID:")
                        continue;

                    // int.TryParse and double.TryParse set their out value to zero on failure, so
                    // an unparsable frequency becomes 0 rather than the initial -1, and an
                    // unparsable signal becomes 0.0, which sorts into the weakest band.
                    int freq = -1;
                    Int32.TryParse(wifiInfo[2], out freq);
                    info.Frequency = freq;
                    double signal = 0.0;
                    double.TryParse(wifiInfo[4], out signal);
                    info.SignalStrength = signal;
                    // Each security flag is true only for the exact string y; Y or an empty field
                    // gives false.
                    info.WPA = (wifiInfo[5] == "y") ? true : false;
                    info.WPA2 = (wifiInfo[6] == "y") ? true : false;
                    info.WEP = (wifiInfo[7] == "y") ? true : false;
                    info.TKIP = (wifiInfo[8] == "y") ? true : false;
                    info.CCMP = (wifiInfo[9] == "y") ? true : false;
                    listOfNetworks.Add(info);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }

            // Sort by signal strength band, then by name
            listOfNetworks.Sort((NetworkInfo a, NetworkInfo b) =>
            {
                // Bands, strongest first: 70 and above, 45 to below 70, 25 to below 45, below 25.
                // A pair in different bands is ordered by band; a pair in the same band falls
                // through to string.Compare on SSID, which is culture-sensitive, so signal
                // strength inside a band plays no part. Example: 80 against 50 passes the 25 and
                // 45 checks and returns -1 at the 70 check, putting 80 first.
                if (a.SignalStrength < 25.0 && b.SignalStrength >= 25.0)
                    return 1;
                if (a.SignalStrength >= 25.0 && b.SignalStrength < 25.0)
                    return -1;
                if (a.SignalStrength < 45.0 && b.SignalStrength >= 45.0)
                    return 1;
                if (a.SignalStrength >= 45.0 && b.SignalStrength < 45.0)
                    return -1;
                if (a.SignalStrength < 70.0 && b.SignalStrength >= 70.0)
                    return 1;
                if (a.SignalStrength >= 70.0 && b.SignalStrength < 70.0)
                    return -1;

                // Compare based on name to normalise the results:
                var ssidCompare = string.Compare(a.SSID, b.SSID);
                return ssidCompare;
            });

            // Keeps the first entry per SSID after sorting, i.e. one from the strongest band.
            // List.Sort is not stable, so when two entries with the same SSID share a band, which
            // one survives is not fixed. The HashSet compares SSIDs ordinally and
            // case-sensitively.
            var duplicatesFilterSet = new HashSet<string>();
            var listWithoutDuplicateSSIDEntries = new List<NetworkInfo>();
            for (int i = 0; i < listOfNetworks.Count; i++)
            {
                if (!duplicatesFilterSet.Contains(listOfNetworks[i].SSID))
                {
                    listWithoutDuplicateSSIDEntries.Add(listOfNetworks[i]);
                    duplicatesFilterSet.Add(listOfNetworks[i].SSID);
                }
            }

            // The reply bundles the deduplicated list, the stored client SSID and password, and
            // the raw, untrimmed output of get_network_ssid.sh.
            var currentNetwork = SystemHelper.ExecuteBashCommand("get_network_ssid.sh");
            return Json(new ResultMessage<List<NetworkInfo>, string, string, string>(listWithoutDuplicateSSIDEntries, SystemSettings.Default.CurrentWifiSSID, SystemSettings.Default.CurrentWifiPassword, currentNetwork));
        }

        private void PerformScan(out IActionResult result, out bool done)
        {
            var currentNetworks = SystemHelper.ExecuteBashCommand("scan_networks.sh").Split("\n");
            if (currentNetworks.Length >= 2 && !currentNetworks[1].StartsWith("|||"))
            {
                result = ProcessWiFiScanResult(currentNetworks);
                done = true;
            }
            else
            {
                result = Json("unavailable");
                done = false;
            }
        }

        /// <summary>
        /// Runs up to two scans on thread-pool tasks. The first starts at once; the second sleeps
        /// 7000 ms and scans only if the first has not reported done by then. The reply is the
        /// first result when it succeeded; otherwise the action waits for the second task and
        /// returns its result, which stays unavailable when that scan failed too. A failed first
        /// scan therefore costs at least the full 7 seconds before the retry.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public async Task<IActionResult> GetAvailableWiFiClients()
        {
            bool doneTwo;
            string[] availableNetworksInfoTwo = { };
            IActionResult resultOne = Json("unavailable");
            IActionResult resultTwo = Json("unavailable");
            bool doneOne = false;

            Task[] tasks = new Task[2];
            try
            {
                tasks[0] = Task.Factory.StartNew(() =>
                {
                    PerformScan(out resultOne, out doneOne);
                });
                tasks[1] = Task.Factory.StartNew(() =>
                {
                    // The sleep blocks a thread-pool thread for its whole length, and doneOne is
                    // read once, after it ends.
                    Thread.Sleep(7000);
                    if (!doneOne)
                    {
                        PerformScan(out resultTwo, out doneTwo);
                    }
                });
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // ContinueWhenAll with an empty body serves only to await task 0 finishing without
            // blocking the request thread; the same is done for task 1 below.
            await Task.Factory.ContinueWhenAll(new[] { tasks[0] }, (completedTasks) =>
            {
                
            });
                
            if(doneOne)
            {
                return resultOne;
            }

            await Task.Factory.ContinueWhenAll(new[] { tasks[1] }, (completedTasks) =>
            {
                   
            });

            return resultTwo;
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EnableWifiClient()
        {
            // Client and server modes are kept mutually exclusive in the stored settings: enabling
            // one clears the other. Only settings change here; no script runs.
            SystemSettings.Default.WiFiClientEnabled = true;
            SystemSettings.Default.WiFiServerEnabled = false;
            SystemSettings.Default.Save();

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisconnectWifi()
        {
            // Disconnects first, then forgets the stored SSID and password, so later scan replies
            // no longer carry them.
            SystemHelper.ExecuteBashCommand("disconnect_wifi.sh");
            SystemSettings.Default.CurrentWifiSSID = "";
            SystemSettings.Default.CurrentWifiPassword = "";
            SystemSettings.Default.Save();

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableWifiClient()
        {
            // Unlike DisconnectWifi, the stored SSID and password are kept; only the client flag
            // is cleared after disconnecting.
            SystemHelper.ExecuteBashCommand("disconnect_wifi.sh");
            SystemSettings.Default.WiFiClientEnabled = false;
            SystemSettings.Default.Save();

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EnableWifiServer()
        {
            // Mirror of EnableWifiClient: sets the server flag, clears the client flag, runs no
            // script.
            SystemSettings.Default.WiFiServerEnabled = true;
            SystemSettings.Default.WiFiClientEnabled = false;
            SystemSettings.Default.Save();

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableWifiServer()
        {
            // Clears the server flag without touching the client flag or running a script.
            SystemSettings.Default.WiFiServerEnabled = false;
            SystemSettings.Default.Save();

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult GetSupportedChannels()
        {
            // Parses one channel per line; a line that is not an integer becomes 0. The last
            // element is dropped, which relies on the output ending with a newline. Example:
            // "1\n6\n11\n" splits into 1, 6, 11 and "", converts to 1, 6, 11, 0, and Take keeps 1,
            // 6, 11. Output without the final newline loses its last channel.
            var supportedChannels  = SystemHelper.ExecuteBashCommand("get_supported_channels.sh").Split("\n");
            var supportedChannelsInts = Array.ConvertAll(supportedChannels, s => {int.TryParse(s, out int iVal); return iVal; });
            supportedChannelsInts = supportedChannelsInts.Take(supportedChannelsInts.Count() - 1).ToArray();
            return Json( new ResultMessage<int[]>(supportedChannelsInts));
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult WiFiClientConnect(string SSID, string password)
        {
            // The wireless interface is switched to dynamic addressing before connecting. SSID and
            // password are hand-quoted so that an empty password still arrives as ''.
            SystemHelper.ExecuteBashCommand("set_dynamic_wifi_settings.sh");
            var result = SystemHelper.ExecuteBashCommand("connect_wpa_supplicant.sh '" + ShellEscape(SSID) + "' '" + ShellEscape(password) + "'");

            // Drops the last character, the trailing newline of the script output; the output must
            // be non-empty or Remove throws. Success needs one line exactly equal to COMPLETED:
            // Contains here is the LINQ array check, not a substring search, so a line such as
            // COMPLETED\r does not match.
            result = result.Remove(result.Length - 1);
            var rows = result.Split('\n');
            var connectionPossible = "";
            if (rows.Contains("COMPLETED"))
            {
                connectionPossible = "connected";
                // Credentials and the client flag are stored only after a confirmed connection;
                // every other outcome, whatever the script printed, is reported as incorrect key
                // and nothing is saved.
                SystemSettings.Default.WiFiClientEnabled = true;
                SystemSettings.Default.CurrentWifiSSID = SSID;
                SystemSettings.Default.CurrentWifiPassword = password;
                SystemSettings.Default.Save();
            }
            else
            {
                connectionPossible = "incorrect key";
            }
            return Json(new ResultMessage<string>(connectionPossible));
        }

        private string FilterIPAddress(string ip)
        {
            //good are digits and .
            bool hasPoints = false;
            int val = 0;
            for (int i = 0; i < ip.Length; i++)
            {
                if (ip[i] == '.')
                {
                    val = 0;
                    hasPoints = true;
                    if (i == 0 || ip[i - 1] == '.')
                        return ""; //some character before the point was not a number
                }
                else if (ip[i] < '0' || ip[i] > '9')
                {
                    return ""; //error, invalid character found that is not a number
                }
                else
                {
                    // Running value of the current segment, reset at each dot; leading zeros are
                    // accepted, so 010 counts as 10.
                    val = 10 * val + (ip[i] - '0');
                    if (val > 255)
                        return ""; //error, this ip value is not allowed
                }
            }
            return ip;
        }

        /// <summary>
        /// Finds DHCP lease data for an interface. It lists link-state files, reads each, and takes
        /// the first whose contents mention interfaceName + .network; from that file it gets the
        /// lease file path and asks get_dhcp_info.sh for lines in the order address, mask, gateway,
        /// DNS list. Each value passes through FilterIPAddress, and anything missing or rejected
        /// becomes an empty string. When no file matches, or the lease path comes back empty, the
        /// reply has five empty fields.
        /// </summary>
        private JsonResult ExtractDHCPInfo(string interfaceName)
        {
            //get the file corresponding to the interface name .netword
            var ifFileName = interfaceName + ".network";
            var filenames = SystemHelper.ExecuteBashCommand("get_network_links_filenames.sh \"var/run/systemd/netif/links\"").Split("\n");
            foreach(var filename in filenames)
            {
                var fileContents = SystemHelper.ExecuteBashCommand("get_file_contents.sh \"" + filename + "\"");
                // The match is a substring test on the whole file, so the first file whose
                // contents contain the text anywhere is used and the loop ends there.
                if (fileContents.Contains(ifFileName))
                {
                    //this is the correct file.. find the interface leases :
                    //L = lease time, ip S = subnet, G = gateway, N = DNS

                    var contentFilePath = SystemHelper.ExecuteBashCommand("get_dhcp_lease_file_path.sh \"" + filename + "\"").Trim(new char[] { '\r', '\n' });
                    // An empty lease path ends the search: break leaves the loop and the all-empty
                    // reply below is returned, even if later files would match.
                    if (String.IsNullOrEmpty(contentFilePath))
                        break;

                    var dhcpInfoResult = SystemHelper.ExecuteBashCommand("get_dhcp_info.sh \"" + contentFilePath + "\" \"" + interfaceName + "*\"").Split("\n");
                    var leaseNS = new string[] { };
                    if (dhcpInfoResult.Length >= 4)
                    {
                        leaseNS = dhcpInfoResult[3].Split(" ");
                    }
                        
                    // Each field checks the line count first, so a result with only an address
                    // line still yields a reply with the other fields empty.
                    return Json(new JsonData
                    {
                        IpAddress = (dhcpInfoResult.Length >= 1) ? FilterIPAddress(dhcpInfoResult[0]) : "",
                        SubnetMask = (dhcpInfoResult.Length >= 2) ? FilterIPAddress(dhcpInfoResult[1]) : "",
                        Gateway = (dhcpInfoResult.Length >= 3) ? FilterIPAddress(dhcpInfoResult[2]) : "",
                        Dns1 = (leaseNS.Length >= 1) ? FilterIPAddress(leaseNS[0]) : "",
                        Dns2 = (leaseNS.Length >= 2) ? FilterIPAddress(leaseNS[1]) : ""
                    });
                    
                }  
            }   

            return Json(new JsonData
            {
                IpAddress = "",
                SubnetMask = "",
                Gateway = "",
                Dns1 = "",
                Dns2 = ""
            });
        }

       /// <summary>
       /// Returns the nested DHCP result for the wireless interface plus the first two lines of the
       /// wpa_cli status script. Split always yields at least one element, so the first slot holds
       /// the whole output when it has no newline, and the second is empty when there is only one
       /// line.
       /// </summary>
       [Permissions(Permission.SystemSettings)]
       [HttpGet]
        public IActionResult WiFiClientProperties()
        {
            //we need to wait for the WPA supplicant to connect because the network interfaces are changed according to networkd..
            System.Threading.Thread.Sleep(1000);
            // ExtractDHCPInfo searches for the text wlan.network, so this literal decides which
            // link file is used, independent of the interface name the Ethernet actions look up.
            var dhcpInfo = ExtractDHCPInfo("wlan");
            //get the status from wpa_cli - will contain IP address if connected
            var wpaCliStatus = SystemHelper.ExecuteBashCommand("get_wpa_cli_status.sh");
            var lines = wpaCliStatus.Split("\n");
            return Json(new ResultMessage<JsonResult, string, string>(dhcpInfo, lines.Length >= 1 ? lines[0] : "", lines.Length >= 2 ? lines[1] : ""));
        }

        /// <summary>
        /// Replaces the contents of destination with an uploaded zip. Files and subdirectories are
        /// removed first, except a top-level file named update-resolv-conf. The archive is copied
        /// into memory and opened in Update mode so a root entry with that name can be deleted;
        /// ExtractToDirectory without the overwrite flag throws when a file already exists, so the
        /// kept file would stop extraction. Read and extract errors go to Trace and are swallowed,
        /// which can leave a partial extraction; errors while clearing are not caught.
        /// </summary>
        private void UploadOpenVPNFilesFromZIPFile(string destination, IFormFile clientFiles)
        {
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            //remove all files and folders
            var baseDirectory = new DirectoryInfo(destination);
            foreach (FileInfo file in baseDirectory.GetFiles())
            {
                if (file.Name != "update-resolv-conf")
                    file.Delete();
            }
            foreach (DirectoryInfo subDirectory in baseDirectory.GetDirectories())
            {
                subDirectory.Delete(true);
            }
            try
            {
                using (var ms = new MemoryStream())
                {
                    clientFiles.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    using var archive = new ZipArchive(ms, ZipArchiveMode.Update);
                    //remove update-resolv-conf
                    var originalEntry = archive.GetEntry("update-resolv-conf");
                    originalEntry?.Delete();
                    archive.ExtractToDirectory(destination);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Lists entry names without extracting anything. ZipArchiveEntry.Name is the file-name
        /// part only, so entries in subfolders lose their folder and directory entries appear as
        /// empty strings.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult GetOpenVPNZipContents(IFormFile file)
        {
            var list = new List<string>();

            using (var archive = new ZipArchive(file.OpenReadStream(), ZipArchiveMode.Read))
            {
                //get the contents
                list.AddRange(archive.Entries.Select(n => (n.Name)));
            }
            return Json(list);
        }

        /// <summary>
        /// Order: stop the VPN, replace /etc/openvpn with the archive contents, validate
        /// configFile, rename it to client.conf, rewrite it, then store credentials and start the
        /// VPN. The name check runs after extraction, so a rejected name still leaves the folder
        /// replaced and the VPN stopped.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SubmitOpenVPNClientFiles(IFormFile clientFiles, string configFile, string username, string password)
        {
            SystemHelper.ExecuteBashCommand("disable_openvpn.sh");

            string destination = "/etc/openvpn";
            UploadOpenVPNFilesFromZIPFile(destination, clientFiles);

            var setOpenVPNResult = "";
            // configFile must resolve to a path strictly inside destination; a name such as ../x
            // resolves outside and is rejected before any file is moved.
            if (string.IsNullOrEmpty(configFile) || !IsInsideFolder(destination, destination + "/" + configFile))
            {
                return Json(new ResultMessage<string, string>("error", "Invalid configuration file name"));
            }
            // The recursive search runs before the rename below, so filesFound reflects the layout
            // as extracted.
            var filesFound = Directory.GetFiles(destination, configFile, SearchOption.AllDirectories);
            var newName = destination + "/client.conf";
            // File.Move requires destination/configFile to exist directly at that path; a name
            // found only in a subfolder makes this call throw.
            System.IO.File.Move(destination + "/" + configFile, newName);

            //update the config file - it should now as specified use the username password file
            string textToReplace = System.IO.File.ReadAllText(newName);
            // Every occurrence of auth-user-pass gains the argument .credentials, and
            // AppendLine("") adds a line break first so the log-append directive starts on its own
            // line even when the file lacks a final newline.
            var textBuilder = new System.Text.StringBuilder(textToReplace.Replace("auth-user-pass", "auth-user-pass .credentials"));
            textBuilder.AppendLine(""); ;
            textBuilder.AppendLine("log-append /etc/openvpn/openvpn.log");
            System.IO.File.WriteAllText(newName, textBuilder.ToString(), System.Text.Encoding.UTF8);

            // Credentials are written and the VPN started only when the search found the file; the
            // start counts as successful only if its output contains Initialization Sequence
            // Completed. On success the enabled flag and both paths are stored with backslashes
            // turned into forward slashes; on failure all three are cleared and the script output
            // is returned with the error key.
            if (filesFound.Length >= 1)
            {
                var configFilePath = filesFound[0].Replace('\\', '/');
                var clientResourcesPath = Path.GetDirectoryName(configFilePath).Replace('\\', '/');
                SystemHelper.ExecuteBashCommand("create_credentials_file.sh '" + ShellEscape(username) + "' '" + ShellEscape(password) + "'");
                setOpenVPNResult = SystemHelper.ExecuteBashCommand("set_openvpn.sh '" + ShellEscape(clientResourcesPath) + "'");

                if (setOpenVPNResult.Contains("Initialization Sequence Completed"))
                {
                    SystemSettings.Default.OpenVPNEnabled = true;
                    SystemSettings.Default.OpenVPNConfigFilePath = configFilePath;
                    SystemSettings.Default.OpenVPNClientFilesPath = Path.GetDirectoryName(configFilePath).Replace('\\', '/');
                    SystemSettings.Default.Save();
                    return Json(new ResultMessage<string, string>("success", setOpenVPNResult));
                }
                else
                {
                    SystemSettings.Default.OpenVPNEnabled = false;
                    SystemSettings.Default.OpenVPNConfigFilePath = "";
                    SystemSettings.Default.OpenVPNClientFilesPath = "";
                    SystemSettings.Default.Save();
                    return Json(new ResultMessage<string, string>("error", setOpenVPNResult));
                }
            }
            // Reached when the search found no match; the reply is the plain OkResult and no
            // setting changes.
            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult OpenVPNStatus()
        {
            // Output containing error, in any letter case, yields an empty 200 reply; otherwise
            // the raw script output is returned as text.
            var openVPNStatus = SystemHelper.ExecuteBashCommand("get_openvpn_assigned_ip.sh");
            if (openVPNStatus.Contains("error", StringComparison.InvariantCultureIgnoreCase))
            {
                return Ok();
            }
            return Ok(openVPNStatus);
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EnableOpenVPN()
        {
            // Requires a stored config path, else replies notConfigured. The enabled flag is saved
            // before the start attempt and stays true when the start fails. The VPN is stopped
            // before starting, and success is judged by the same Initialization Sequence Completed
            // marker as in SubmitOpenVPNClientFiles.
            if (!String.IsNullOrEmpty(SystemSettings.Default.OpenVPNConfigFilePath))
            {
                SystemSettings.Default.OpenVPNEnabled = true;
                SystemSettings.Default.Save();
                SystemHelper.ExecuteBashCommand("disable_openvpn.sh");

                var setOpenVPNResult = SystemHelper.ExecuteBashCommand("set_openvpn.sh '" + ShellEscape(SystemSettings.Default.OpenVPNClientFilesPath) + "'");

                if (setOpenVPNResult.Contains("Initialization Sequence Completed"))
                {
                    return Json(new ResultMessage<string, string>("success", setOpenVPNResult));
                }
                else
                {
                    return Json(new ResultMessage<string, string>("error", setOpenVPNResult));
                }
            }
            else
            {
                return Json(new ResultMessage<string, string>("notConfigured", String.Empty));
            }
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableOpenVPN()
        {
            // Two scripts run in order, the service first and then the VPN itself; the flag is
            // cleared after both.
            SystemHelper.ExecuteBashCommand("disable_openvpn_service.sh");
            SystemHelper.ExecuteBashCommand("disable_openvpn.sh");
            SystemSettings.Default.OpenVPNEnabled = false;
            SystemSettings.Default.Save();
            return Json(Ok());
        }

        /// <summary>
        /// The attribute lists SshRemoteAccess next to SystemSettings, as on EnableSSH and
        /// DisableSSH. Enabled means the status script printed something that does not contain No
        /// such file or directory; empty output counts as disabled.
        /// </summary>
        [Permissions(Permission.SystemSettings, Permission.SshRemoteAccess)]
        [HttpGet]
        public IActionResult SSHEnabled()
        {
            string result = SystemHelper.ExecuteBashCommand("get_ssh_status.sh");
            if (!String.IsNullOrEmpty(result) && !result.Contains("No such file or directory"))
            {
                return Json("enabled");
            }
            return Json("disabled");
        }

        [Permissions(Permission.SystemSettings, Permission.SshRemoteAccess)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EnableSSH()
        {
            // The setting is saved before the script runs, so it changes even if the script fails;
            // DisableSSH follows the same order.
            SystemSettings.Default.SSHEnabled = true;
            SystemSettings.Default.Save();
            SystemHelper.ExecuteBashCommand("enable_ssh.sh");
            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings, Permission.SshRemoteAccess)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableSSH()
        {
            SystemSettings.Default.SSHEnabled = false;
            SystemSettings.Default.Save();
            SystemHelper.ExecuteBashCommand("disable_ssh.sh");
            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings, Permission.MySQLRemoteAccess)]
        [HttpGet]
        public IActionResult MySqlRemoteAccessEnabled()
        {
            // Same three-way reading as EthernetCableConnected, but as JSON: empty is unavailable,
            // a leading 1 is enabled, anything else disabled.
            var result = SystemHelper.ExecuteBashCommand("mysql_remote_access_enabled.sh");
            if (String.IsNullOrEmpty(result))
            {
                return Json("unavailable");
            }
            else if (result[0] == '1')
            {
                return Json("enabled");
            }
            return Json("disabled");
        }

        [Permissions(Permission.SystemSettings, Permission.MySQLRemoteAccess)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult EnableMySqlRemoteAccess()
        {
            // As with SSH, the setting is saved before the script runs; the disable action mirrors
            // this.
            SystemSettings.Default.MySqlRemoteAccess = true;
            SystemSettings.Default.Save();
            SystemHelper.ExecuteBashCommand("enable_mysql_remote_access.sh");
            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings, Permission.MySQLRemoteAccess)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult DisableMySqlRemoteAccess()
        {
            SystemSettings.Default.MySqlRemoteAccess = false;
            SystemSettings.Default.Save();
            SystemHelper.ExecuteBashCommand("disable_mysql_remote_access.sh");
            return Json(Ok());
        }

        /// <summary>
        /// Verifies the old password against the hash the system reports for the user before
        /// changing it. A null oldPassword is treated as empty.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ChangePassword(string username, string oldPassword, string newPassword)
        {
            if (oldPassword == null)
                oldPassword = "";

            var crypt = new System.Text.StringBuilder();
            //extract the algorithm and salt part of the stored hash
            var passwordHash = SystemHelper.ExecuteBashCommand("get_crypt_value.sh '" + ShellEscape(username) + "'");
            int counter = 0;
            // Worked trace for $6$abcd$XYZ: the first $ sets the counter to 1 and is appended,
            // then 6, the second $ and abcd follow, and the third $ stops the loop, giving
            // $6$abcd. Characters before the first $ are skipped because the counter is still 0.
            for (int i = 0; i < passwordHash.Length; i++)
            {
                if (passwordHash[i] == '$')
                    counter++;
                if (counter == 3)
                    break;
                if(counter >= 1)
                    crypt.Append(passwordHash[i]);
            }

            // When no prefix is found, the old password cannot be verified and the change is
            // refused.
            var result = false;
            if (!String.IsNullOrEmpty(crypt.ToString()))
            {
                // Crypt re-hashes the old password with the collected prefix, and the check passes
                // when the script output contains that result, so text around the hash in the
                // output does not matter.
                var newPasswordHash = ManagedUnixCrypt.Crypt(oldPassword, crypt.ToString());
                result = passwordHash.Contains(newPasswordHash);
            }

            if (result)
            {
                // The new password is hand-quoted and applied only after the check passed; the
                // reply keys are success and incorrect.
                SystemHelper.ExecuteBashCommand("change_password.sh '" + ShellEscape(username) + "' '" + ShellEscape(newPassword) + "'");
                return Json("success");
            }

            return Json("incorrect");
        }

        [Permissions(Permission.SystemFirmwareUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult BeginUploadFirmware()
        {
            // First step of an upload: refuses while an update is running. It deletes and
            // recreates FirmwareFolder and creates an empty file at FirmwareMenderPath, which
            // UploadFirmware then appends to, so a fresh begin discards earlier chunks. An IO
            // failure is logged and answered with the same updating key as the busy case.
            if (SystemUpdateHelper.FirmwareIsUpdating)
                return Json("updating");

            try
            {
                if (Directory.Exists(SystemUpdateHelper.FirmwareFolder))
                {
                    Directory.Delete(SystemUpdateHelper.FirmwareFolder, true);
                }

                Directory.CreateDirectory(SystemUpdateHelper.FirmwareFolder);
                var fs = System.IO.File.Create(SystemUpdateHelper.FirmwareMenderPath);
                fs.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return Json("updating");
            }
            //reset the check value for the firmware blob uploading
            SystemUpdateHelper.CurrentHashedFirmwareFileVal = 0;

            // Because the check value is reset here, calling UploadFirmware without this step
            // folds new chunks into whatever value an earlier upload left behind.
            return Json("success");
        }

        [Permissions(Permission.SystemFirmwareUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UploadFirmware(string contents)
        {
            byte[] bytes;

            //get bytes from incoming string
            try
            {
                // Each request carries one base64 chunk; invalid base64 returns 400 before the
                // check value or the file is touched.
                bytes = Convert.FromBase64String(contents);
            }
            catch (FormatException)
            {
                return BadRequest("Invalid Base64 data received");
            }

            //compute the check value for the current data
            foreach (byte b in bytes)
            {
                // The check value treats the whole upload as one base-256 number reduced modulo
                // 1000000007, updated byte by byte across chunks, so the order of chunks and bytes
                // matters. Example from 0: bytes 1 then 2 give 1, then 256 * 1 + 2 = 258. It is
                // updated before the write below, so a failed write leaves it including bytes that
                // never reached the file.
                SystemUpdateHelper.CurrentHashedFirmwareFileVal = (256 * SystemUpdateHelper.CurrentHashedFirmwareFileVal + b) % 1000000007;
            }

            try
            {
                // FileMode.Append creates the file if needed and writes at its end, so chunks land
                // in the order requests arrive and must be sent one after another.
                using (var fileStream = new FileStream(SystemUpdateHelper.FirmwareMenderPath, FileMode.Append))
                {
                    await fileStream.WriteAsync(bytes);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return StatusCode(500, "Server error writing mender file: " + ex.Message);
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The reply carries the running check value over all chunks received since
            // BeginUploadFirmware.
            return Json(new ResultMessage<long>(SystemUpdateHelper.CurrentHashedFirmwareFileVal));
        }

        [Permissions(Permission.SystemFirmwareUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult StartFirmwareInstall()
        {
            // Delegates to InstallStagedMenderImage and maps its tuple to the reply; on failure
            // the helper's message is returned with the error key.
            var (success, msg) = SystemUpdateHelper.InstallStagedMenderImage();

            if (!success)
            {
                return Json(new ResultMessage<string, string>("error", msg));
            }
            return Json(new ResultMessage<string>("success"));
        }

        [Permissions(Permission.SystemFirmwareUpdate)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult FirmwareUpdateFromUSBFile(string firmwareFileName)
        {
            // Refuses while an update is running, then confines the requested name to /mnt.
            // Example: usb/fw.mender becomes /mnt/usb/fw.mender and is accepted; ../etc/fw.mender
            // resolves to /etc/fw.mender and is rejected. A null name makes path /mnt/, which the
            // IsNullOrEmpty test catches first.
            if (SystemUpdateHelper.FirmwareIsUpdating)
                return Json(new ResultMessage<string>("updating"));
            var path = "/mnt/" + firmwareFileName;
            if (string.IsNullOrEmpty(firmwareFileName) || !IsInsideFolder("/mnt", path))
            {
                return Json(new ResultMessage<string, string>("error", "Invalid firmware file name"));
            }
            return PerformMenderUpdate(path);
        }

        /// <summary>
        /// Maps the helper's tuple to a success key, or to an error key plus the helper's message.
        /// </summary>
        private IActionResult PerformMenderUpdate(string filePath)
        {
            var (success, msg) = SystemUpdateHelper.PerformMenderUpdate(filePath);
            if (success)
            {
                return Json(new ResultMessage<string>("success"));
            }
            return Json(new ResultMessage<string, string>("error", msg));
        }

        /// <summary>
        /// Keeps the file names, without folders, of entries whose extension is exactly .mender,
        /// compared case-sensitively. The loop stops one short of the array end because the last
        /// element is the empty string after the output's final newline. Example:
        /// /mnt/a.mender\n/mnt/b.txt\n splits into three parts, the first two are checked, and the
        /// result is a.mender.
        /// </summary>
        private List<string> GetUSBMenderImages(string[] files)
        {
            var fileList = new List<string>();
            //iterate and get the file names, compare on .mender extension
            for (int i = 0; i < files.Length - 1; i++)
            {
                var fileName = Path.GetFileName(files[i].ToString());
                var extension = Path.GetExtension(fileName);
                if (extension == ".mender")
                {
                    fileList.Add(fileName);
                }
            }
            return fileList;
        }

        [Permissions(Permission.SystemFirmwareUpdate)]
        [HttpGet]
        public IActionResult GetUSBMenderImages()
        {
            var firmwareFilesOnUSB = new List<string>();
            // With no USB device name the reply is an empty list and no script runs.
            var usbDeviceName = SystemHelper.GetUsbDeviceName();
            if (usbDeviceName != null)
            {
                var filesResult = SystemHelper.ExecuteBashCommand("get_usb_mender_files.sh " + usbDeviceName).Split("\n");
                firmwareFilesOnUSB = GetUSBMenderImages(filesResult);
            }
            return Json(firmwareFilesOnUSB);
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult SetupTime(bool synchronizeWithTimeServer, bool daylightSaving, string timezone, string timeServer, int second, int minute, int hour, int day, int month, int year)
        {
            // The synchronize flag is assigned at once, but Save is called here only in the
            // synchronizing branch. There the server is trimmed, stored with the timezone, and
            // passed hand-quoted, while ShellArg drops an empty timezone from the command.
            SystemSettings.Default.TimeSettingsSynchronizeWithTimeServer = synchronizeWithTimeServer;
            if (synchronizeWithTimeServer)
            {
                timeServer = timeServer.Trim();
                SystemSettings.Default.TimeSettingsServer = timeServer;
                SystemSettings.Default.TimeSettingsTimezone = timezone;
                SystemSettings.Default.Save();
                SystemHelper.ExecuteBashCommand("set_ntp_servers.sh '" + ShellEscape(timeServer) + "' " + ShellArg(timezone));
            }
            else
            {
                // Manual mode hands the date, time, zone and daylight-saving flag to
                // SetTimeManually; the stored server setting is left as it was.
                SystemHelper.SetTimeManually(daylightSaving, timezone, second, minute, hour, day, month, year);
            }

            //force updating the next time of database sync
            TimeZoneInfo.ClearCachedData();
            // TimeZoneInfo.ClearCachedData on the line above discards the cached local zone, so
            // local-time conversions made from here on, including any inside NextUpdateTime, use
            // the zone just set.
            EslDatabaseWatcher.TimeToUpdate = EslDatabaseWatcher.NextUpdateTime();

            return Json(new ResultMessage<string>("success"));
        }

        /// <summary>
        /// NoStore keeps browsers and proxies from caching the reply, so each poll reaches the
        /// script. When synchronization is off the script is not run and the reply is status
        /// disabled with the configured server.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public IActionResult GetNtpLastSync()
        {
            var configuredServer = SystemSettings.Default.TimeSettingsServer;
            if (!SystemSettings.Default.TimeSettingsSynchronizeWithTimeServer)
            {
                return Json(new NtpSyncStatus
                {
                    ConfiguredServer = configuredServer,
                    Status = "disabled"
                });
            }

            var output = SystemHelper.ExecuteBashCommand("get_ntp_last_sync.sh");
            return Json(ParseNtpSyncOutput(output, configuredServer));
        }

        /// <summary>
        /// Reply shape for GetNtpLastSync. Status starts as unavailable, and CheckedAtUtc is
        /// stamped when the object is created, so it records when the status was built, not when
        /// the host last synchronized.
        /// </summary>
        private sealed class NtpSyncStatus
        {
            public string Status { get; set; } = "unavailable";
            public string ConfiguredServer { get; set; }
            public string ActiveServer { get; set; }
            public string Service { get; set; }
            public DateTimeOffset? LastSyncUtc { get; set; }
            public DateTimeOffset CheckedAtUtc { get; set; } = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Reads key=value lines. Each line is split at its first =, key and value are trimmed
        /// (which also strips a trailing \r), lines without = or starting with = are skipped, and a
        /// repeated key keeps its last value. Example: Status=synchronized, ActiveServer=a,
        /// Service=b and a LastSyncUnixSeconds value inside the accepted window give a synchronized
        /// result with all four fields set.
        /// </summary>
        private static NtpSyncStatus ParseNtpSyncOutput(string output, string configuredServer)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var line in (output ?? string.Empty).Split('\n'))
            {
                var separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            var status = new NtpSyncStatus
            {
                ConfiguredServer = configuredServer
            };
            // A missing Status key, or a value other than synchronized, unsynchronized or
            // unavailable, returns the default object: status unavailable with only the configured
            // server filled in.
            if (!values.TryGetValue("Status", out var state) ||
                (state != "synchronized" && state != "unsynchronized" && state != "unavailable"))
            {
                return status;
            }

            status.Status = state;
            status.ActiveServer = values.GetValueOrDefault("ActiveServer");
            status.Service = values.GetValueOrDefault("Service");
            // The timestamp must parse with digits and an optional decimal point only, using
            // invariant culture, so signs, exponents and grouping fail. It must also fall within a
            // fixed window of Unix seconds; outside it LastSyncUtc stays null. The cast to long
            // drops any fraction, e.g. 12.9 becomes 12.
            if (decimal.TryParse(
                values.GetValueOrDefault("LastSyncUnixSeconds"),
                System.Globalization.NumberStyles.AllowDecimalPoint,
                System.Globalization.CultureInfo.InvariantCulture,
                out var unixSeconds) &&
                unixSeconds >= new decimal(946684800) && unixSeconds <= new decimal(253402300799))
            {
                status.LastSyncUtc = DateTimeOffset.FromUnixTimeSeconds((long)unixSeconds);
            }

            // A reported active server with no successful sync timestamp means the
            // source did not have a trustworthy value to export.
            if (status.Status == "synchronized" && status.LastSyncUtc == null)
            {
                status.Status = "unavailable";
            }

            return status;
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult GetTimezones()
        {
            // The whole script output is returned as one JSON string, unparsed.
            return Json(SystemHelper.ExecuteBashCommand("get_timezones.sh"));
        }

        /// <summary>
        /// Writes the default value of each listed setting, saves once, applies the defaults to the
        /// host through scripts and a direct SetHostname call, empties /etc/openvpn and resets the
        /// NTP server. The scripts run in sequence and their output is not checked.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult RestoreFactoryDefaultSettings()
        {
            //ethernet back to DHCP
            SystemSettings.Default.EthernetSettingsIPAddressIsStatic = false;
            SystemSettings.Default.EthernetSettingsIPAddress = "";
            SystemSettings.Default.EthernetSettingsSubnetMask = "255.255.255.0";
            SystemSettings.Default.EthernetSettingsDefaultGateway = "";
            SystemSettings.Default.EthernetSettingsPrimaryDNS = "";
            SystemSettings.Default.EthernetSettingsSecondaryDNS = "";

            //reset WiFi client and access point
            SystemSettings.Default.WiFiClientEnabled = true;
            SystemSettings.Default.CurrentWifiSSID = "";
            SystemSettings.Default.CurrentWifiPassword = "";
            SystemSettings.Default.WiFiServerEnabled = false;
            SystemSettings.Default.WiFiAccessPointEnabled = false;
            SystemSettings.Default.WiFiAccessPointSSID = "";
            SystemSettings.Default.WiFiAccessPointSSIDHide = "0";
            SystemSettings.Default.WiFiAccessPointPassword = "";
            SystemSettings.Default.WiFiAccessPointRegion = "NL";
            SystemSettings.Default.WiFiAccessPointFrequency5GHz = "1";
            SystemSettings.Default.WiFiAccessPointChannel = "1";
            
            //disable DHCP
            SystemSettings.Default.DHCPSettingsEnabled = false;
            SystemSettings.Default.DHCPServerStartIPAddress = "";
            SystemSettings.Default.DHCPServerEndIPAddress = "";
            SystemSettings.Default.WiFiSettingsSubnetMask = "255.255.255.0";
            SystemSettings.Default.WiFiSettingsIPAddress = "";
            SystemSettings.Default.DHCPServerPrimaryDNS = "";
            SystemSettings.Default.DHCPServerSecondaryDNS = "";
            SystemSettings.Default.DHCPServerAddressLeaseTime = 1440;
            SystemSettings.Default.DHCPInfiniteLeaseTime = "0";

            //reset Open VPN
            SystemSettings.Default.OpenVPNEnabled = true;
            SystemSettings.Default.OpenVPNClientFilesPath = "";
            SystemSettings.Default.OpenVPNConfigFilePath = "";

            //enable remote SSH
            SystemSettings.Default.SSHEnabled = true;

            //disable MySQL remote access
            SystemSettings.Default.MySqlRemoteAccess = false;

            //enable time synchronization
            SystemSettings.Default.TimeSettingsSynchronizeWithTimeServer = true;
            SystemSettings.Default.TimeSettingsServer = "0.pool.ntp.org";

            // A single Save covers all defaults above. SetHostname, called next as a plain method,
            // does not pass through its filter attributes; it stores the hostname setting if it
            // changed and, on EBS50 hosts, refreshes the cached host information.
            SystemSettings.Default.Save();

            //apply the defaults to the system
            SetHostname("ebs50");
            SystemHelper.ExecuteBashCommand("set_dynamic_ethernet_settings.sh");
            SystemHelper.ExecuteBashCommand("set_dynamic_wifi_settings.sh");
            SystemHelper.ExecuteBashCommand("disconnect_wifi.sh");
            SystemHelper.ExecuteBashCommand("disable_access_point.sh");
            SystemHelper.ExecuteBashCommand("disable_dhcp_server.sh");
            SystemHelper.ExecuteBashCommand("enable_ssh.sh");
            // Resets the account password with fixed literal arguments, without the hash check
            // that ChangePassword performs.
            SystemHelper.ExecuteBashCommand("change_password.sh 'root' 'admin'");
            SystemHelper.ExecuteBashCommand("disable_mysql_remote_access.sh");

            SystemHelper.ExecuteBashCommand("disable_openvpn.sh");
            string destination = "/etc/openvpn";
            // Directory.GetFiles lists top-level files only and throws if /etc/openvpn is missing;
            // subfolders from an earlier upload are left in place, and any path containing
            // update-resolv-conf is kept.
            var filesFound = Directory.GetFiles(destination);
            foreach(var file in filesFound)
            {
                if (!file.Contains("update-resolv-conf"))
                    System.IO.File.Delete(file);
            }

            // The server value just stored is quoted by hand, and no timezone argument is passed.
            SystemHelper.ExecuteBashCommand("set_ntp_servers.sh '" + SystemSettings.Default.TimeSettingsServer + "'");

            return Json(Ok());
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ClearFirmwareFolderAndReboot()
        {
            // The staging folder is removed before rebooting; if deletion fails the error is
            // logged, 400 is returned and no reboot happens. A missing folder is logged and the
            // reboot goes ahead. Reboot is called as a plain method, so its own attributes are not
            // evaluated again.
            if (Directory.Exists(SystemUpdateHelper.FirmwareFolder))
            {
                try
                {
                    Directory.Delete(SystemUpdateHelper.FirmwareFolder, true);
                    return Reboot();
                }
                catch (Exception ex)
                {
                    var errMsg = "Failed to delete firmware folder before reboot: " + ex.Message;
                    EslController.LogException(errMsg);
                    return BadRequest(errMsg);
                }
            }
            else
            {
                EslController.LogMessage("Firmware temp folder not found, continuing with rebooting");
                return Reboot();
            }
        }
        
        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Reboot()
        {
            // The OK reply is produced only after the script call returns.
            SystemHelper.ExecuteBashCommand("reboot.sh");
            return Json(Ok()); 
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Restart()
        {
            // Outside cloud deployments this action answers 404, so from here only the cloud
            // branch of RestartApplication is reached.
            if (!DeploymentProfile.IsCloud)
            {
                return NotFound();
            }

            var result = RestartApplication(HttpContext);
            // The tuple's code and message become the response status and body.
            return StatusCode(result.Item1, result.Item2);
        }

        /// <summary>
        /// Public and static with an optional context, it returns a status code and message rather
        /// than an action result. In cloud mode it rechecks the SystemSettings permission on the
        /// context and also uses it for services, response and session, so a context must be passed
        /// there. EBS50 hosts run a script and get 200; other hosts run systemctl through bash.
        /// </summary>
        public static (int, string) RestartApplication(HttpContext context = null)
        {
            if (DeploymentProfile.IsCloud)
            {
                if (!PermissionsAttribute.HasPermission(context, Permission.SystemSettings))
                {
                    return (403, "Restarting the application requires the System settings permission.");
                }

                var restartService = context.RequestServices.GetService<ApplicationRestartService>();
                if (restartService == null)
                {
                    return (503, "Application restart is unavailable.");
                }

                // AfterResponse receives the response and the session user name, and 202 is
                // returned at once with a message asking the client to reload later.
                restartService.AfterResponse(context.Response, context.Session.GetString("user"));
                return (202, "The application is restarting. Reload the page once it is available again.");
            }

            if (SystemHelper.HostedOnEBS50)
            {
                SystemHelper.ExecuteBashCommand("restart_application.sh");
                return (200, string.Empty);
            }
            else
            {
                // systemctl is run through bash -c with output redirected; the method waits for
                // exit but does not read the exit code, so 202 is returned whenever the process
                // starts, and 500 only when starting throws.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = "-c \"systemctl restart eslcorewebapp.service\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

            var process = new System.Diagnostics.Process() { StartInfo = psi };
            try
            {
                process.Start();
                process.WaitForExit();
                return (202, "Request processed. Note that restarting on Linux requires service privileges and the service name 'eslcorewebapp.service'.");
            }
            catch (Exception ex)
            {
                EslController.LogException("Could not restart on Linux. Message: " + ex.Message);
                return (500, "Restarting failed");
            }
            }
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public IActionResult RemoteAccess()
        {
            // The view is built only on EBS50 hosts, from a model filled by PrefillModel; other
            // hosts are sent to the home page.
            if (SystemHelper.HostedOnEBS50)
            {
                var remoteAccessModel = new RemoteAccessModel();
                remoteAccessModel.PrefillModel();
                return View(remoteAccessModel);
            }
            else
            {
                return RedirectToAction("Index", "Home");
            }
        }

        /// <summary>
        /// Returned as a bare boolean rather than an action result; StartRemoteAccess also calls it
        /// directly as a precondition.
        /// </summary>
        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public bool RemoteAccessAllowed()
        {
            //at least a (built-in) user account should be present to allow RA usage
            return TableHelper.Users.Rows.Count > 0;
        }

        [Permissions(Permission.SystemSettings)]
        [HttpGet]
        public bool IsRemoteAccessRunning()
        {
            // Trimmed output is matched case-insensitively against active, activating and
            // reloading; empty output or any other state, such as inactive or failed, gives false.
            string result = SystemHelper.ExecuteBashCommand("balancer_client_running.sh");
            result = result.Trim();
            if (string.IsNullOrEmpty(result))
            {
                return false;
            }
            else
            {
                if (result.Equals("active", System.StringComparison.OrdinalIgnoreCase) || result.Equals("activating", System.StringComparison.OrdinalIgnoreCase) || result.Equals("reloading", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult StartRemoteAccess(RemoteAccessModel model)
        {
            // Checks run in order and the first failure returns 400 with its message: model
            // validation, at least one user row, tunnel server reachable, system name accepted,
            // client settings stored. Only then is the service started; non-blank text from the
            // start script is treated as an error, and success redirects back to the RemoteAccess
            // page.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }
            if (!RemoteAccessAllowed())
            {
                return BadRequest("Remote access is only allowed if you have a non-default user account");
            }
            if (!model.TunnelServerReachable(_httpClientFactory))
            {
                return BadRequest("No connection. Server address was wrong, server was unreachable or server failed to respond.");
            }

            var (success, message) = model.SystemNameValid(_httpClientFactory);
            if (!success)
            {
                return BadRequest("Requested system name cannot be used: " + message);
            }

            else if (!model.StoreClientBalancerAppsettings())
            {
                return BadRequest("Could not store the settings for the tunnelling tool. Check the logs for more details.");
            }

            else
            {
                var resultMessage = StartEnableRemoteAccessService();
                if (!string.IsNullOrWhiteSpace(resultMessage))
                {
                    return BadRequest("Could not start the remote access tool, error received: " + resultMessage);
                }

                return RedirectToAction("RemoteAccess");

            }
        }

        [Permissions(Permission.SystemSettings)]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult StopRemoteAccess()
        {
            var resultMessage = StopDisableRemoteAccessService();
            if (!string.IsNullOrWhiteSpace(resultMessage))
            {
                return BadRequest("Could not stop the remote access tool, error received: " + resultMessage);
            }

            return RedirectToAction("RemoteAccess");
        }

        /// <summary>
        /// The return value of TryExecuteBashCommand is discarded; callers judge the outcome only
        /// by whether the out text is blank.
        /// </summary>
        static string StartEnableRemoteAccessService()
        {
            SystemHelper.TryExecuteBashCommand("balancer_client_enable_start.sh", out var systemCtlOutput);
            return systemCtlOutput;
        }

        /// <summary>
        /// Same contract as StartEnableRemoteAccessService: blank output means success, any text is
        /// reported as the error.
        /// </summary>
        static string StopDisableRemoteAccessService()
        {
            SystemHelper.TryExecuteBashCommand("balancer_client_stop_disable.sh", out var systemCtlOutput);
            return systemCtlOutput;
        }
    }
}
