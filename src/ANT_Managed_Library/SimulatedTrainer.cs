// Stand-in for the outside world of the ANT managed library: one ANT+ fitness-equipment trainer
// (FE-C, device type 17) in radio range of the stand-in stick. It broadcasts the general FE data
// page, the trainer data page and the common pages, answers page requests, and takes the control
// pages: in target power (ERG) mode its power follows the target, otherwise its rider holds a
// steady power and cadence.
using System;
using System.Diagnostics;

namespace ANT_Managed_Library
{
    /// <summary>
    /// The simulated trainer. Its pages are built on demand, one for each message period.
    /// </summary>
    public sealed class SimulatedTrainer
    {
        public const ushort DeviceNumber = 4321;
        public const byte DeviceType = 17;
        public const byte TransmissionType = 5;
        public const byte RadioFrequency = 57;

        /// <summary>
        /// The FE channel period, 8192/32768 s.
        /// </summary>
        public const int MessagePeriodMs = 250;

        private const int RiderPower = 150;
        private const byte RiderCadence = 85;

        public static SimulatedTrainer InRange { get; } = new SimulatedTrainer();

        private readonly Stopwatch elapsed = Stopwatch.StartNew();
        private readonly object sync = new object();
        private int messageCount;
        private byte eventCount;
        private ushort accumulatedPower;
        private double distance;
        private double lastSeconds;
        private byte requestedPage;
        private int requestedTimes;

        /// <summary>
        /// The power set by a target power page, null outside ERG mode.
        /// </summary>
        private int? targetPower;

        private int Power => targetPower ?? RiderPower;

        /// <summary>
        /// Metres per second, growing with power.
        /// </summary>
        private double Speed => 3 + Power / 40.0;

        /// <summary>
        /// The next broadcast: a requested page while one is pending, else pages 16 and 25 in pairs
        /// with pages 80 and 81 after every 32 of them.
        /// </summary>
        public byte[] NextPage()
        {
            lock (sync)
            {
                var seconds = elapsed.Elapsed.TotalSeconds;
                distance += Speed * (seconds - lastSeconds);
                lastSeconds = seconds;
                if (requestedTimes > 0)
                {
                    requestedTimes--;
                    return Page(requestedPage, seconds);
                }
                var slot = messageCount++ % 34;
                return Page(slot >= 32 ? (byte) (0x50 + slot - 32) : slot / 2 % 2 == 0 ? (byte) 0x10 : (byte) 0x19, seconds);
            }
        }

        /// <summary>
        /// Takes an acknowledged page: a request (0x46) queues the asked page, target power (0x31)
        /// starts ERG mode, basic resistance, wind and track resistance (0x30, 0x32, 0x33) end it;
        /// user configuration (0x37) is accepted.
        /// </summary>
        public void Take(byte[] data)
        {
            lock (sync)
            {
                switch (data[0])
                {
                    case 0x46:
                        requestedPage = data[6];
                        requestedTimes = Math.Max(1, data[5] & 0x7F);
                        break;
                    case 0x31:
                        targetPower = (data[6] | data[7] << 8) / 4;
                        break;
                    case 0x30:
                    case 0x32:
                    case 0x33:
                        targetPower = null;
                        break;
                }
            }
        }

        private byte[] Page(byte page, double seconds)
        {
            // Byte 7 of the data pages: FE state "in use" (3) in the high nibble.
            const byte inUse = 0x30;
            switch (page)
            {
                case 0x10:
                    // Equipment type trainer (25), elapsed time in 0.25 s and distance in m (both
                    // rolling over at 256), speed in mm/s, no heart rate, distance enabled.
                    var speed = (ushort) (Speed * 1000);
                    return new byte[] { 0x10, 25, (byte) (long) (seconds * 4), (byte) (long) distance, (byte) speed, (byte) (speed >> 8), 0xFF, inUse | 0x04 };
                case 0x19:
                    eventCount++;
                    accumulatedPower += (ushort) Power;
                    return new byte[] { 0x19, eventCount, RiderCadence, (byte) accumulatedPower, (byte) (accumulatedPower >> 8), (byte) Power, (byte) (Power >> 8 & 0x0F), inUse };
                case 0x36:
                    // Maximum resistance 1000 N; basic resistance, target power and simulation.
                    return new byte[] { 0x36, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03, 0x07 };
                case 0x50:
                    // Hardware revision 1, manufacturer 255 (development), model 1.
                    return new byte[] { 0x50, 0xFF, 0xFF, 1, 0xFF, 0x00, 1, 0 };
                case 0x51:
                    // Software revision 1.0, serial number 4321.
                    return new byte[] { 0x51, 0xFF, 0xFF, 10, DeviceNumber & 0xFF, DeviceNumber >> 8, 0, 0 };
                default:
                    return Page(0x10, seconds);
            }
        }
    }
}
