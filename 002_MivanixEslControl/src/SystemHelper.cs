using System.Diagnostics;

namespace Mivanix.EslControl
{
    /// <summary>
    /// The operating system around the server: its clock.
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// True in the BLE edition of the server, chosen for the build by the runtime switch
        /// Mivanix.EslControl.BleOnly (runtimeconfig configProperties).
        /// </summary>
        public static bool IsBleOnly { get; } = AppContext.TryGetSwitch("Mivanix.EslControl.BleOnly", out bool bleOnly) && bleOnly;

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
