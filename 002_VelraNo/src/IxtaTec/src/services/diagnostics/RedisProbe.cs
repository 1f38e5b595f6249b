/*
 * Treats Redis as reachable when a TCP connection to the host and port completes within the
 * timeout. No Redis command is sent over it.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services.Diagnostics
{
    public sealed class RedisProbe : IRedisProbe
    {
        private readonly int _tcpTimeoutMs;

        public RedisProbe(int tcpTimeoutMs = 2000) {
            _tcpTimeoutMs = tcpTimeoutMs;
        }

        public async Task<bool> PingAsync(string host, int port, string password, CancellationToken ct) {

            try

            {

                using var client = new TcpClient();

                // The linked source lets either the caller's token or the timeout cancel the
                // connect. Any failure, including cancellation or the timeout, returns false.
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);


                cts.CancelAfter(_tcpTimeoutMs);

                await client.ConnectAsync(host, port, cts.Token).ConfigureAwait(false);

                return client.Connected;
            }
            catch
            {

                return false;
            }
        }
    }
}
