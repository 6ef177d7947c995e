/*
 * Carries connection details for a base station host; port, version and MAC are fixed at
 * construction, while hostname, variant and fingerprint can be changed later.
 */
using System;
using System.Collections.Concurrent;

namespace Mivanix.EslControl {
  public class HostInfo {
    public string Hostname { get; set; }
    public int Port { get; }
    public string Version { get; }
    public string MAC { get; }
    public EslBaseStationVariant Variant { get; set; }
    public string FingerPrint { get; set; }

    public HostInfo(string hostname, int port, string version, string mac, EslBaseStationVariant variant, string fingerPrint = null) {
      Hostname = hostname;
      Port = port;
      Version = version;
      MAC= mac;
      Variant = variant;
      FingerPrint = fingerPrint;
    }
  }
}
