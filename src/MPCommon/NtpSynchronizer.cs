using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MPCommon
{
    /// <summary>
    /// Measures the offset of the local UTC clock from an NTP server with one SNTP request
    /// (RFC 4330) and raises Finished with it: server time is local time plus the offset.
    /// A failed or timed-out request, or Stop before the answer, gives TimeSpan.MaxValue.
    /// </summary>
    public class NtpSynchronizer
    {
        private const int NtpPort = 123;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string server;
        private readonly bool inBackground;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <param name="inBackground">Runs the request on the thread pool instead of the calling thread.</param>
        public NtpSynchronizer(string server, bool inBackground)
        {
            this.server = server;
            this.inBackground = inBackground;
        }

        public event EventHandler<TimeSpan> Finished;

        public void Start()
        {
            if (inBackground)
            {
                Task.Run(Synchronize);
            }
            else
            {
                Synchronize();
            }
        }

        public void Stop()
        {
            cancellation.Cancel();
        }

        private void Synchronize()
        {
            TimeSpan offset;
            try
            {
                offset = RequestOffset();
            }
            catch (Exception)
            {
                offset = TimeSpan.MaxValue;
            }

            if (!cancellation.IsCancellationRequested)
            {
                Finished?.Invoke(this, offset);
            }
        }

        /// <summary>
        /// offset = ((t2 - t1) + (t3 - t4)) / 2, from the client's send (t1) and receive (t4)
        /// times and the server's receive (t2) and transmit (t3) times.
        /// </summary>
        private TimeSpan RequestOffset()
        {
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                // "host:port" names another port than NTP's.
                var colon = server.LastIndexOf(':');
                udp.Connect(colon < 0 ? server : server.Substring(0, colon), colon < 0 ? NtpPort : int.Parse(server.Substring(colon + 1)));

                var request = new byte[48];
                // Leap indicator 0, version 3, mode 3 (client).
                request[0] = 0x1B;
                var t1 = DateTime.UtcNow;
                udp.Send(request, request.Length);

                System.Net.IPEndPoint remote = null;
                var answer = udp.Receive(ref remote);
                var t4 = DateTime.UtcNow;
                if (answer.Length < 48)
                {
                    return TimeSpan.MaxValue;
                }

                var t2 = ReadTimestamp(answer, 32);
                var t3 = ReadTimestamp(answer, 40);
                return TimeSpan.FromTicks(((t2 - t1).Ticks + (t3 - t4).Ticks) / 2);
            }
        }

        private static DateTime ReadTimestamp(byte[] data, int offset)
        {
            ulong seconds = (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
            ulong fraction = (ulong)data[offset + 4] << 24 | (ulong)data[offset + 5] << 16 | (ulong)data[offset + 6] << 8 | data[offset + 7];
            var milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
            return NtpEpoch.AddMilliseconds(milliseconds);
        }
    }
}
