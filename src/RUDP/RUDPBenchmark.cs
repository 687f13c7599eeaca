using System.Diagnostics;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Traffic counters of one connection (bytes and packets at the application and at the wire,
    /// resends, duplicates, times in microseconds) and the time it has been open.
    /// </summary>
    internal class RUDPBenchmark
    {
        private readonly Stopwatch _watch = new Stopwatch();

        public long APP_SENT_BYTES { get; set; }
        public long APP_SENT_PACKETS { get; set; }
        public long APP_RCVD_BYTES { get; set; }
        public long APP_RCVD_PACKETS { get; set; }

        public long RUDP_SENT_BYTES { get; set; }
        public long RUDP_SENT_PACKETS { get; set; }
        public long RUDP_RCVD_BYTES { get; set; }
        public long RUDP_RCVD_PACKETS { get; set; }

        public long RUDP_MAX_SENT_PACKET_TIME { get; set; }
        public long RUDP_TOTAL_SENT_PACKET_TIME { get; set; }
        public long RUDP_RCVD_DUPLICATED_PACKET_TIMES { get; set; }
        public int RUDP_MAX_RESEND_TIMES { get; set; }
        public long RUDP_TOTAL_RESEND_TIMES { get; set; }
        public long RUDP_TOTAL_RESEND_BYTES { get; set; }
        public long RUDP_TOTAL_RESEND_PACKETS { get; set; }
        public long RUDP_TOTAL_REACK_TIMES { get; set; }

        /// <summary>
        /// Starts timing the open connection.
        /// </summary>
        public void StartWatch()
        {
            _watch.Restart();
        }

        /// <summary>
        /// Stops timing when the connection closes.
        /// </summary>
        public void StopWatch()
        {
            _watch.Stop();
        }
    }
}
