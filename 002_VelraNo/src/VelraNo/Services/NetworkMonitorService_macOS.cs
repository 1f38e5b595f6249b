/*
 * Samples interface throughput on macOS using shell commands only. Interface discovery tries three
 * strategies in order. First comes the first hardware-port device that has an IPv4 address. Next
 * is the fourth field of the routing-table line for the default destination. Last is the interface
 * named by "route -n get default". Counters come from a one-line received/sent command, falling
 * back to the link row of "netstat -I <name> -b -d". The name is cached until Refresh, and
 * failures map to "NotConnected", "Cancelled" and "Error".
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Services
{
    internal class NetworkMonitorService_macOS : INetworkMonitorService, IDisposable, IRefreshable
    {
        private const double ByteToKB = 1.0 / 1024;
        private Lazy<string?> _interfaceName;
        private bool _disposed;
        
        public NetworkMonitorService_macOS()
        {
            _interfaceName = new Lazy<string?>(FindInterfaceName);
        }

        public async Task<NetworkModel> GetNetworkInfoAsync(CancellationToken cancellationToken = default)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(NetworkMonitorService_macOS));
            
            return await Task.Run(() =>
            {
                try
                {
                    // The first access runs all the discovery commands on this worker thread;
                    // later calls reuse the cached name.
                    var interfaceName = _interfaceName.Value;
                    if (string.IsNullOrEmpty(interfaceName))
                        return new NetworkModel { InterfaceName = "NotConnected" };

                    // The IP is looked up on every call even though the name is cached, which
                    // costs one ipconfig process each time.
                    var ipAddress = GetNetworkIpAddress(interfaceName);

                    var stats = GetNetworkStats(interfaceName);
                    var now = DateTime.Now;


                    cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(500);
                    cancellationToken.ThrowIfCancellationRequested();


                    // Measure second time to calculate speed
                    var newStats = GetNetworkStats(interfaceName);
                    // The elapsed time includes the second GetNetworkStats call, which starts
                    // processes. A 40 ms command run makes the divisor about 0.54 s instead of 0.5
                    // s.
                    var timeSpan = (DateTime.Now - now).TotalSeconds;
                    // Example: 51,200 more bytes sent over 0.54 s is 50 KB / 0.54, about 92.6,
                    // stored as 92 after the cast.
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
                    DebugLog.Log($"[NetworkMonitorService_macOS.GetNetworkInfoAsync] {ex.Message}");
                    return new NetworkModel { InterfaceName = "Error" };
                }
            }, cancellationToken);
        }
        
        private string? FindInterfaceName()
        {
            try
            {
                // Try the first hardware port device that has an IP address
                var interfacesOutput = ExecuteCommand("networksetup -listallhardwareports");
                if (!string.IsNullOrEmpty(interfacesOutput))
                {
                    // Lines are split on '\n' only; any trailing '\r' is removed by the Trim calls
                    // below.
                    var lines = interfacesOutput.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        if (line.Trim().StartsWith("Device: "))
                        {
                            // Splits at the first colon only, so "Device: en0" gives "en0" after
                            // trimming.
                            var parts = line.Split(new[] { ':' }, 2);
                            if (parts.Length > 1)
                            {
                                var device = parts[1].Trim();
                                // Each candidate costs one ipconfig call. The first device with an
                                // address wins, even if it is not the default-route interface.
                                if (GetNetworkIpAddress(device) != "N/A")
                                    return device;
                            }
                        }
                    }
                }

                // Try the routing table
                var routeTableOutput = ExecuteCommand("<routing table command>");
                if (!string.IsNullOrEmpty(routeTableOutput))
                {
                    foreach (var line in routeTableOutput.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // A line needs at least four fields separated by spaces or tabs. When the
                        // first field equals the default destination, the fourth field is returned
                        // as the interface name.
                        var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (fields.Length >= 4 && fields[0] == "<default route destination>")
                            return fields[3];
                    }
                }

                // Get default route interface
                var routeOutput = ExecuteCommand("route -n get default");
                
                if (!string.IsNullOrEmpty(routeOutput))
                {
                    // Captures the token after "interface:", so "interface: en0" gives "en0".
                    var match = Regex.Match(routeOutput, @"interface:\s+(\S+)");
                    
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }
            catch
            {
                // An exception in any strategy skips all the strategies after it.
                return null;
            }

            // Null when none of the three strategies found a name, which callers report as
            // "NotConnected".
            return null;
        }
        
        private string GetNetworkIpAddress(string interfaceName)
        {
            try
            {
                if (!IsValidInterfaceName(interfaceName))
                    return "N/A";

                // The name is checked above before it goes into the command. Output without an
                // address gives "N/A".
                var output = ExecuteCommand($"ipconfig getifaddr {interfaceName}");
                // Use regex to match IP address
                var match = Regex.Match(output, @"(\d+\.\d+\.\d+\.\d+)");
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
                // An invalid name yields zero counters, because the name is spliced into both
                // commands below.
                if (!IsValidInterfaceName(interfaceName))
                    return new NetworkStats();

                // Received and sent byte counters on a single line
                var countersOutput = ExecuteCommand("<byte counters command prefix>" + interfaceName + "<byte counters command suffix>");
                if (!string.IsNullOrEmpty(countersOutput))
                {
                    var counters = countersOutput.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Accepts exactly two unsigned integers, received count first: "123456 7890"
                    // gives 123456 received and 7890 sent. Anything else falls through to netstat.
                    if (counters.Length == 2 && ulong.TryParse(counters[0], out ulong received) && ulong.TryParse(counters[1], out ulong sent))
                    {
                        return new NetworkStats { BytesReceived = received, BytesSent = sent };
                    }
                }

                // Use netstat to get interface statistics
                var output = ExecuteCommand($"netstat -I {interfaceName} -b -d");

                foreach (var line in output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Only the link-level row is used. The first such row with enough numeric
                    // fields wins.
                    if (line.Contains("<Link#"))
                    {
                        // Parse netstat output row
                        var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        // Ibytes is the 7th column, Obytes is the 10th column
                        if (fields.Length >= 10 && ulong.TryParse(fields[6], out ulong ibytes) && ulong.TryParse(fields[9], out ulong obytes))
                        {
                            return new NetworkStats { BytesReceived = ibytes, BytesSent = obytes };
                        }
                    }
                }

                // Returns zeros when neither source produced usable counters.
                return new NetworkStats();
            }
            catch
            {
                return new NetworkStats();
            }
        }

        private static bool IsValidInterfaceName(string? interfaceName)
        {
            // Same character rule as the Linux monitor: the whole name must consist of letters,
            // digits or ._:@-.
            return !string.IsNullOrEmpty(interfaceName) && Regex.IsMatch(interfaceName, @"^[A-Za-z0-9._:@-]+$");
        }

        private string ExecuteCommand(string command)
        {
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "<shell>",
                    Arguments = "<shell arguments prefix>" + command + "<shell arguments suffix>",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            })
            {
                process.Start();
                // Output is read to the end before WaitForExit so that a full pipe cannot block
                // the child. Standard error is not redirected.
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
