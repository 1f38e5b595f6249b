/*
 * Cumulative CPU counters from one reading; Total is set by providers as the sum of the other
 * four.
 */
namespace VelraNo.Models
{
    internal class CpuTimes
    {
        public long User { get; set; }

        public long Nice { get; set; }

        public long System { get; set; }

        public long Idle { get; set; }

        public long Total { get; set; }
    }
}
