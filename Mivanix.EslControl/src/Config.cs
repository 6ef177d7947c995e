/*
 * Process-wide static settings for logging, remote access, roaming and auto-balancing, which other
 * code reads and changes directly with no locking.
 */
using System;
using System.Xml.Serialization;
using SkiaSharp;

namespace Mivanix.EslControl {
  public static class Config {
    public static bool LogUserActions { get; set; }     // Logging user interactions of the EreaderServer.
    public static bool LogMessages { get; set; } = false;
    public static bool LogExceptions { get; set; } = true;
    public static bool LogComm { get; set; } = false;      
    public static bool BleImageFlowTraceEnabled { get; set; } = false;

    public static bool AllowRemoteConnections { get; set; } = false;
    public static bool RoamingEnabled = false;
    internal static bool AutoBalancing = false;
    internal static int AutoBalancingInt = 24;
    internal static int LQI_threshold = 10; 
    /// <summary>
    /// Evaluated once when the class is first used, so it holds midnight of that day, not of the
    /// current one.
    /// </summary>
    internal static DateTime AutoBalancingTime = DateTime.Today;
    public static string Ebs50M4ConfigFile { get; set; }
  }
}
