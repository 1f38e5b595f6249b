/*
 * Holds one snapshot of an interface's cumulative received and sent byte counters; both are zero
 * by default.
 */
namespace VelraNo.Services
{
    internal class NetworkStats
    {
        public ulong BytesReceived { get; set; }

        public ulong BytesSent { get; set; }
    }
}
