/*
 * Samples interface throughput on Linux. The interface name comes from the default route reported
 * by "ip route show default"; if that gives nothing, the first /sys/class/net entry whose
 * operstate is "up" is used. Byte counters come from that interface's sysfs rx_bytes and tx_bytes
 * files. Two readings about half a second apart give KB per second, and failures map to the same
 * "NotConnected", "Cancelled" and "Error" results. The name is cached until Refresh replaces the
 * Lazy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services
{
    internal class NetworkMonitorService_Linux : INetworkMonitorService, IDisposable, IRefreshable
    {
        private const double ByteToKB = 1.0 / 1024;
        private Lazy<string?> _interfaceName;
        private bool _disposed;

        public NetworkMonitorService_Linux()
        {
            _interfaceName = new Lazy<string?>(FindInterfaceName);
        }

        public async Task<NetworkModel> GetNetworkInfoAsync(CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(NetworkMonitorService_Linux));

            return await Task.Run(() =>
            {
                try
                {
                    var interfaceName = _interfaceName.Value;
                    // Null and empty both mean that no interface was found.
                    if (string.IsNullOrEmpty(interfaceName))
                        return new NetworkModel { InterfaceName = "NotConnected" };

                    // The IP lookup runs before the first counter read, so its shell call is not
                    // counted in the elapsed time.
                    var ipAddress = GetNetworkIpAddress(interfaceName);

                    // A failed read returns zero counters instead of throwing. A failure on either
                    // of the two reads therefore changes the computed speed rather than producing
                    // "Error".
                    var stats = GetNetworkStats(interfaceName);
                    var now = DateTime.Now;

                    cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(500);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Measure second time to calculate speed
                    var newStats = GetNetworkStats(interfaceName);
                    var timeSpan = (DateTime.Now - now).TotalSeconds;
                    // Example: tx_bytes rising from 1,000,000 to 1,102,400 over 0.5 s gives
                    // 102,400 / 1024 = 100 KB, divided by 0.5 = 200 KB/s.
                    var uploadSpeed = ((newStats.BytesSent - stats.BytesSent) * ByteToKB) / timeSpan;
                    var downloadSpeed = ((newStats.BytesReceived - stats.BytesReceived) * ByteToKB) / timeSpan;

                    return new NetworkModel
                    {
                        InterfaceName = interfaceName,
                        IpAddress = ipAddress,
                        UploadSpeed = (long)uploadSpeed,
                        DownloadSpeed = (long)downloadSpeed,
                        Timestamp = DateTime.Now
                    };
                }
                catch (OperationCanceledException)
                {
                    return new NetworkModel { InterfaceName = "Cancelled" };
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[NetworkMonitorService_Linux.GetNetworkInfoAsync] {ex.Message}");
                    return new NetworkModel { InterfaceName = "Error" };
                }
            }, cancellationToken);
        }

        private string? FindInterfaceName()
        {
            try
            {
                // Get default route interface
                var match = Regex.Match(ExecuteCommand("ip route show default"), @"\bdev\s+(\S+)");
                // The pattern captures the word after "dev", so "default via ... dev eth0 proto
                // dhcp" yields "eth0". If there are several default routes, the first match wins.
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }

                // Otherwise take the first interface that is up
                foreach (var name in Directory.GetDirectories("/sys/class/net").Select(d => Path.GetFileName(d)).ToList())
                {
                    // Candidates come in the order Directory.GetDirectories returns them, and
                    // loopback is not excluded explicitly. The first name whose trimmed operstate
                    // is exactly "up" is returned.
                    var statePath = Path.Combine("/sys/class/net", name, "operstate");
                    if (File.Exists(statePath) && File.ReadAllText(statePath).Trim() == "up")
                    {
                        return name;
                    }
                }

                return null;
            }
            catch
            {
                // Any exception during discovery caches null, so the monitor reports
                // "NotConnected" until Refresh is called.
                return null;
            }
        }

        private string GetNetworkIpAddress(string interfaceName)
        {
            try
            {
                // The name is spliced into shell command text. A name with any character other
                // than letters, digits or ._:@- gives "N/A" without running anything.
                if (!IsValidInterfaceName(interfaceName))
                    return "N/A";

                // Takes the first group of four dot-separated numbers found anywhere in the
                // output.
                var match = Regex.Match(ExecuteCommand("ip -4 addr show " + interfaceName), @"(\d+\.\d+\.\d+\.\d+)");
                return match.Success ? match.Groups[1].Value : "N/A";
            }
            catch
            {
                return "N/A";
            }
        }

        private NetworkStats GetNetworkStats(string interfaceName)
        {
            try
            {
                var statisticsPath = Path.Combine("/sys/class/net", interfaceName, "statistics");
                // A missing file or non-numeric content throws, and the catch turns that into zero
                // counters.
                var received = ulong.Parse(File.ReadAllText(Path.Combine(statisticsPath, "rx_bytes")).Trim());
                var sent = ulong.Parse(File.ReadAllText(Path.Combine(statisticsPath, "tx_bytes")).Trim());
                return new NetworkStats { BytesReceived = received, BytesSent = sent };
            }
            catch
            {
                return new NetworkStats();
            }
        }

        private static bool IsValidInterfaceName(string? interfaceName)
        {
            // The anchors require the whole name to match: "eth0" or "br-1a2b" passes, while
            // "eth0;x" fails.
            return !string.IsNullOrEmpty(interfaceName) && Regex.IsMatch(interfaceName, @"^[A-Za-z0-9._:@-]+$");
        }

        private string ExecuteCommand(string command)
        {
            // The command is wrapped in double quotes after "/bin/sh -c", so the command text must
            // not contain double quotes. Only standard output is captured.
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/sh",
                    Arguments = "-c \"" + command + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            })
            {
                process.Start();
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child while this thread waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Refresh()
        {
            _interfaceName = new Lazy<string?>(FindInterfaceName);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
