/*
 * Writes UTC-timestamped BLE image-update trace lines to the console and to a size-capped log
 * file, only while Enabled is set. WriteThrottled suppresses repeats per key and otherwise calls
 * Write. Write appends to the file under one shared lock.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Mivanix.EslControl;

public static class BleImageFlowTrace
{
    private const string Tag = "[BLE-IMAGE-FLOW]";
    /// <summary>
    /// This is 10 MiB (10 × 1024 × 1024). It is checked before each append, so the file can exceed
    /// it by one line.
    /// </summary>
    private const long MaxLogFileBytes = 10_485_760L;
    private static readonly ConcurrentDictionary<string, DateTime> LastMessages = new();
    private static readonly object FileLock = new();
    private static int _pathAnnounced;

    public static bool Enabled
    {
        get => Config.BleImageFlowTraceEnabled;
        set => Config.BleImageFlowTraceEnabled = value;
    }

    public static string LogDirectory { get; set; } = AppContext.BaseDirectory;

    internal static void Write(string message)
    {
        if (!Enabled)
        {
            return;
        }

        string directory = LogDirectory;
        string activePath = Path.Combine(directory, "ble-image-update-flow.log");
        string previousPath = Path.Combine(directory, "ble-image-update-flow.previous.log");
        string line = $"{Tag} {DateTime.UtcNow:O} {message}";
        // Exchange returns the old value, so only the first caller in the process prints the path.
        if (Interlocked.Exchange(ref _pathAnnounced, 1) == 0)
        {
            Console.WriteLine($"{Tag} trace-file={activePath}");
        }

        Console.WriteLine(line);
        try
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(directory);
                if (File.Exists(activePath) && new FileInfo(activePath).Length >= MaxLogFileBytes)
                {
                    // File.Move throws if the target exists, so the older copy goes first and only
                    // one previous file is kept.
                    if (File.Exists(previousPath))
                    {
                        File.Delete(previousPath);
                    }

                    File.Move(activePath, previousPath);
                }

                File.AppendAllText(activePath, line + Environment.NewLine);
            }
        }
        catch
        {
            // Trace logging is diagnostic only and must never take BLE updates down.
        }
    }

    internal static void WriteThrottled(string key, TimeSpan interval, string message)
    {
        if (!Enabled)
        {
            return;
        }

        DateTime now = DateTime.UtcNow;
        // DateTime.MinValue lets the first call for any key pass.
        DateTime last = LastMessages.GetOrAdd(key, DateTime.MinValue);
        if (now - last < interval)
        {
            return;
        }

        // Suppressed calls leave the stored time unchanged, so they are dropped rather than
        // delayed.
        LastMessages[key] = now;
        Write(message);
    }
}
