// Stand-in for the app's servers: the time server that events synchronise their clock with (SNTP).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace AppServer
{
    /// <summary>
    /// Answers SNTP requests (RFC 4330) on the UDP port of the same number as the service's own
    /// HTTP port, with this machine's clock, from the service's start until it stops.
    /// </summary>
    public static class TimeServer
    {
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static void Map(WebApplication app, ServerState state)
        {
            UdpClient udp;
            try
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, state.BaseUri.Port));
            }
            catch (SocketException e)
            {
                Console.WriteLine($"Time server not started on UDP port {state.BaseUri.Port}: {e.Message}");
                return;
            }
            app.Lifetime.ApplicationStopping.Register(udp.Dispose);
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult request;
                    try
                    {
                        request = await udp.ReceiveAsync();
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                        // A client that went away before its answer (ICMP port unreachable) ends no service.
                        continue;
                    }
                    var received = DateTime.UtcNow;
                    if (request.Buffer.Length < 48 || (request.Buffer[0] & 7) != 3)
                    {
                        continue;
                    }
                    var reply = new byte[48];
                    // Leap indicator 0, the request's version, mode 4 (server); stratum 1, the request's
                    // poll interval, precision 2^-20 s, reference "LOCL".
                    reply[0] = (byte)((request.Buffer[0] & 0x38) | 4);
                    reply[1] = 1;
                    reply[2] = request.Buffer[2];
                    reply[3] = unchecked((byte)-20);
                    reply[12] = (byte)'L';
                    reply[13] = (byte)'O';
                    reply[14] = (byte)'C';
                    reply[15] = (byte)'L';
                    WriteTimestamp(reply, 16, received);
                    // Originate: the request's transmit timestamp.
                    Array.Copy(request.Buffer, 40, reply, 24, 8);
                    WriteTimestamp(reply, 32, received);
                    WriteTimestamp(reply, 40, DateTime.UtcNow);
                    try
                    {
                        await udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            });
        }

        /// <summary>Seconds since 1900 and their fraction in 1/2^32 s, both big-endian.</summary>
        private static void WriteTimestamp(byte[] data, int offset, DateTime utc)
        {
            var ticks = (utc - NtpEpoch).Ticks;
            var seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
            var fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            var value = seconds << 32 | fraction;
            for (var i = 0; i < 8; i++)
            {
                data[offset + i] = (byte)(value >> (56 - 8 * i));
            }
        }
    }
}
