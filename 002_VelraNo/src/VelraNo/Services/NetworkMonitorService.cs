/*
 * Measures the throughput of one network interface with the .NET NetworkInterface API. It picks an
 * interface lazily, reads its IPv4 byte counters twice about half a second apart, and turns the
 * difference into KB per second. The chosen interface is cached until Refresh swaps in a new Lazy,
 * and the next call then rescans. Failures come back as a NetworkModel whose InterfaceName is
 * "NotConnected", "Cancelled" or "Error"; the one exception is a call after Dispose, which throws.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Services
{
    internal class NetworkMonitorService : INetworkMonitorService, IDisposable, IRefreshable
    {
        private const double ByteToKB = 1.0 / 1024;
        /// <summary>
        /// Lazy delays the interface scan until the first GetNetworkInfoAsync call instead of
        /// running it in the constructor. The default Lazy mode lets concurrent first callers share
        /// a single scan.
        /// </summary>
        private Lazy<NetworkInterface?> _networkInterface;
        private bool _disposed;


        public NetworkMonitorService()
        {
            _networkInterface = new Lazy<NetworkInterface?>(FindNetworkInterface);
        }

        public async Task<NetworkModel> GetNetworkInfoAsync(CancellationToken cancellationToken = default)
        {

            if (_disposed)
                throw new ObjectDisposedException(nameof(NetworkMonitorService));

            // Task.Run keeps the blocking sleep off the caller's thread. Because the token is also
            // passed here, a token that is already cancelled before the work starts makes the
            // await throw instead of returning "Cancelled".
            return await Task.Run(() =>
            {
                try
                {
                    var ni = _networkInterface.Value;
                    if (ni == null)
                        return new NetworkModel { InterfaceName = "NotConnected" };


                    
                    var ipAddress = GetNetworkIpAddress(ni);
                    var stats = ni.GetIPv4Statistics();
                    var bytesSent = stats.BytesSent;
                    var bytesReceived = stats.BytesReceived;
                    var now = DateTime.Now;


                    cancellationToken.ThrowIfCancellationRequested();
                    // The token is checked only before and after the sleep, so a cancel during the
                    // wait is noticed only when the wait ends.
                    Thread.Sleep(500);
                    cancellationToken.ThrowIfCancellationRequested();


                    var newStats = ni.GetIPv4Statistics();
                    var bytesSentNew = newStats.BytesSent;
                    var bytesReceivedNew = newStats.BytesReceived;
                    // Uses the measured elapsed time rather than a fixed 0.5. For example, 51,200
                    // more bytes sent over 0.5 s is 50 KB / 0.5 = 100 KB/s, and the cast below
                    // drops any fraction.
                    var timeSpan = (DateTime.Now - now).TotalSeconds;
                    var uploadSpeed = ((bytesSentNew - bytesSent) * ByteToKB) / timeSpan;
                    var downloadSpeed = ((bytesReceivedNew - bytesReceived) * ByteToKB) / timeSpan;


                    return new NetworkModel
                    {
                        InterfaceName = ni.Name,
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
                    DebugLog.Log($"[NetworkMonitorService.GetNetworkInfoAsync] {ex.Message}");
                    return new NetworkModel { InterfaceName = "Error" };
                }
            }, cancellationToken);
        }

        private NetworkInterface? FindNetworkInterface()
        {

            // Takes the first gateway of any interface in enumeration order, whatever that
            // interface's status or address family.
            var defaultGateway = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(ni => ni.GetIPProperties()?.GatewayAddresses ?? Enumerable.Empty<GatewayIPAddressInformation>())
                .FirstOrDefault();

            if (defaultGateway != null)
            {
                // Returns the first up interface that lists that gateway. If no such interface is
                // up, this returns null and the fallback below is not tried.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(ni => ni.OperationalStatus == OperationalStatus.Up && 
                                         ni.GetIPProperties().GatewayAddresses
                                           .Any(ga => ga.Address.Equals(defaultGateway.Address)));
            }


            // Reached only when no interface reports a gateway.
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(ni => ni.OperationalStatus == OperationalStatus.Up && 
                                     ni.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private string GetNetworkIpAddress(NetworkInterface ni)
        {
            // Returns the first IPv4 unicast address that is not loopback. IPv6 addresses are
            // skipped, and "N/A" means none was found.
            foreach (var unicastAddress in ni.GetIPProperties().UnicastAddresses)
            {
                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (!IPAddress.IsLoopback(unicastAddress.Address))
                        return unicastAddress.Address.ToString();
                }
            }
            return "N/A";
        }

        public void Refresh()
        {
            _networkInterface = new Lazy<NetworkInterface?>(FindNetworkInterface);
        }

        public void Dispose()
        {
            // Only sets the flag; there is nothing to release.
            if (!_disposed)
                _disposed = true;
        }
    }
}
