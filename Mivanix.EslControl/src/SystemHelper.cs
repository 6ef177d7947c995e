using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Mivanix.EslSecurity;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The operating system around the server: its clock, the EBS-50 system scripts, the system
    /// rights of a user.
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// True in the BLE edition of the server, chosen for the build by the runtime switch
        /// Mivanix.EslControl.BleOnly (runtimeconfig configProperties; the web project sets it when
        /// built with -p:BleOnly=true).
        /// </summary>
        public static bool IsBleOnly => AppContext.TryGetSwitch("Mivanix.EslControl.BleOnly", out bool bleOnly) && bleOnly;

        /// <summary>
        /// True when the server runs on an EBS-50 (its radio configuration file is there).
        /// </summary>
        public static bool HostedOnEBS50
        {
            get { return EslNetworkController.RunsOnEbs50; }
        }

        /// <summary>True while a backup from USB is being imported.</summary>
        public static bool ImportIsBusy { get; set; }

        /// <summary>
        /// The folder of the EBS-50 system scripts: EWS_SYSTEM_SCRIPTS_DIR, else the device's own.
        /// </summary>
        public static string SystemScriptsFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("EWS_SYSTEM_SCRIPTS_DIR");
                return string.IsNullOrWhiteSpace(folder) ? "/home/root/system_scripts" : folder;
            }
        }

        /// <summary>
        /// Runs a command line with bash, the system scripts folder first on the PATH, and returns its exit
        /// code (-1 when bash cannot be started, with the reason as errors), what it printed and its error text.
        /// </summary>
        private static int RunBashCommand(string command, out string output, out string errors)
        {
            var info = new ProcessStartInfo("/bin/bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add("-c");
            info.ArgumentList.Add(command);
            info.Environment["PATH"] = SystemScriptsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            try
            {
                using Process process = Process.Start(info);
                Task<string> errorText = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                errors = errorText.Result;
                return process.ExitCode;
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                output = string.Empty;
                errors = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Runs a command line with bash, the system scripts folder first on the PATH, and returns
        /// what it printed; empty when bash cannot be started. A failing command is logged.
        /// </summary>
        public static string ExecuteBashCommand(string command)
        {
            int exitCode = RunBashCommand(command, out string output, out string errors);
            if (exitCode != 0)
            {
                EslController.LogException(command + " failed (" + exitCode + "): " + errors);
            }
            return output;
        }

        /// <summary>
        /// Runs a command line as ExecuteBashCommand does; true when it exits with 0. The output is
        /// what it printed, with its error text when it fails.
        /// </summary>
        public static bool TryExecuteBashCommand(string command, out string output)
        {
            int exitCode = RunBashCommand(command, out output, out string errors);
            if (exitCode == 0)
            {
                return true;
            }
            output = (output + errors).Trim();
            if (output.Length == 0)
            {
                output = command + " failed (" + exitCode + ")";
            }
            EslController.LogException(command + " failed: " + output);
            return false;
        }

        /// <summary>
        /// The number of leading one bits of a subnet mask (255.255.255.0 gives 24); -1 for a mask
        /// that is no IPv4 address.
        /// </summary>
        public static int GetSubnetmaskBits(string subnetMask)
        {
            return IPAddress.TryParse(subnetMask, out IPAddress mask) && mask.AddressFamily == AddressFamily.InterNetwork
                ? System.Numerics.BitOperations.PopCount(ToUInt(mask)) : -1;
        }

        /// <summary>
        /// True when the first IPv4 address is at most the second (compared as numbers).
        /// </summary>
        public static bool CheckIPSmallerEqual(string first, string second)
        {
            return IPAddress.TryParse(first, out IPAddress a) && IPAddress.TryParse(second, out IPAddress b) && ToUInt(a) <= ToUInt(b);
        }

        /// <summary>
        /// True when both IPv4 addresses are in the same subnet of the mask.
        /// </summary>
        public static bool IPsLieInSameSubnet(string first, string second, string subnetMask)
        {
            return IPAddress.TryParse(first, out IPAddress a) && IPAddress.TryParse(second, out IPAddress b) && IPAddress.TryParse(subnetMask, out IPAddress m)
                && (ToUInt(a) & ToUInt(m)) == (ToUInt(b) & ToUInt(m));
        }

        private static uint ToUInt(IPAddress address)
        {
            return System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(address.MapToIPv4().GetAddressBytes());
        }

        /// <summary>
        /// The block device of the first USB stick (partition when it has one, e.g. sda1); null
        /// without a stick.
        /// </summary>
        public static string GetUsbDeviceName()
        {
            const string byId = "/dev/disk/by-id";
            if (!Directory.Exists(byId))
            {
                return null;
            }
            string[] links = Directory.GetFiles(byId, "usb-*").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            string link = links.FirstOrDefault(f => f.Contains("-part", StringComparison.Ordinal)) ?? links.FirstOrDefault();
            return link == null ? null : Path.GetFileName(new FileInfo(link).ResolveLinkTarget(true)?.FullName ?? link);
        }

        /// <summary>
        /// Fills the system rights of a user from the user's role: viewing and changing the
        /// application settings, the system settings, the firmware update. On premises every right
        /// is granted while there are no accounts to check, as the page filters do.
        /// </summary>
        public static void GetSystemSettingsPermissionsForCurrentUser(string user, SystemPermissions permissions)
        {
            bool noAccounts = !DeploymentProfile.IsCloud && TableHelper.Users.Rows.Count == 0;
            DataRow role = PermissionHelper.GetUserRole(user);
            permissions.ViewGlobalSettingsPermission = noAccounts || PermissionHelper.HasPermissions(role, Permission.AccessServer);
            permissions.ChangeGlobalSettingsPermission = noAccounts || PermissionHelper.HasPermissions(role, Permission.Settings_Application);
            permissions.SystemSettingsPermission = noAccounts || PermissionHelper.HasPermissions(role, Permission.SystemSettings);
            permissions.FirmwareUpdatePermission = noAccounts || PermissionHelper.HasPermissions(role, Permission.SystemFirmwareUpdate);
        }

        /// <summary>
        /// The IPv4 address of the first working Ethernet adapter; empty without one.
        /// </summary>
        public static string GetIPAddress()
        {
            return FirstIPv4(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
        }

        /// <summary>
        /// The IPv4 address of the OpenVPN tunnel (tun/tap adapter); empty while no tunnel is up.
        /// </summary>
        public static string GetVPNIPAddress()
        {
            return FirstIPv4(n => n.NetworkInterfaceType is NetworkInterfaceType.Tunnel or NetworkInterfaceType.Ppp
                || n.Name.StartsWith("tun", StringComparison.Ordinal) || n.Name.StartsWith("tap", StringComparison.Ordinal));
        }

        private static string FirstIPv4(Func<NetworkInterface, bool> adapter)
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && adapter(n))
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// True while the clock has never been set (a device without battery-backed clock starts in 1970).
        /// </summary>
        public static bool TimeNotSet
        {
            get { return DateTime.UtcNow.Year < 2020; }
        }

        /// <summary>
        /// Sets the time zone and the local time of the Linux system (as root), from a browser's
        /// clock; daylight saving follows the time zone.
        /// </summary>
        public static void SetTimeManually(bool daylightSaving, string timezone, int second, int minute, int hour, int day, int month, int year)
        {
            if (!OperatingSystem.IsLinux())
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(timezone))
            {
                Run("timedatectl", "set-timezone", timezone);
            }
            Run("date", "-s", new DateTime(year, month, day, hour, minute, second).ToString("yyyy-MM-dd HH:mm:ss"));
            TimeZoneInfo.ClearCachedData();
        }

        private static void Run(string command, params string[] arguments)
        {
            try
            {
                using Process process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
                process.WaitForExit(10000);
                if (process.ExitCode != 0)
                {
                    EslController.LogException(command + " failed: " + process.StandardError.ReadToEnd());
                }
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                EslController.LogException(command + " failed: " + ex.Message);
            }
        }
    }
}
