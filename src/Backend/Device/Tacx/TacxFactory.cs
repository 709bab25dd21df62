using System;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;

namespace Sydenor.Backend.Device.Tacx
{
    /// <summary>
    /// Frames the ANT+ FE pages of <see cref="FeFactory"/> for the Tacx FE-C over BLE characteristic
    /// as ANT messages: sync byte 0xA4, length 9, acknowledged data id 0x4F, channel 5, the 8-byte
    /// page, and the XOR of all preceding bytes as checksum.
    /// </summary>
    public static class TacxFactory
    {
        private const byte SyncByte = 0xA4;
        private const byte MessageLength = 0x09;
        private const byte AcknowledgedData = 0x4F;
        private const byte Channel = 0x05;

        public static byte[] SetPowerPacket(PowerParams p) => Frame(FeFactory.SetPowerPacket(p));

        public static byte[] SetUserConfigurationPacket(UserConfigurationParams p) => Frame(FeFactory.SetUserConfigurationPacket(p));

        public static byte[] SetSlopePacket(TrackParams p) => Frame(FeFactory.SetSlopePacket(p));

        public static byte[] SetWindPacket(WindParams p) => Frame(FeFactory.SetWindPacket(p));

        public static byte[] RequestPagePacket(FePage page) => Frame(RequestPageDataFactory.RequestPage(page));

        /// <summary>
        /// XOR of all bytes.
        /// </summary>
        public static byte CheckSum(byte[] data)
        {
            byte sum = 0;
            foreach (var b in data)
            {
                sum ^= b;
            }

            return sum;
        }

        private static byte[] Frame(byte[] page)
        {
            var packet = new byte[4 + page.Length + 1];
            packet[0] = SyncByte;
            packet[1] = MessageLength;
            packet[2] = AcknowledgedData;
            packet[3] = Channel;
            page.CopyTo(packet, 4);
            var head = new byte[packet.Length - 1];
            Array.Copy(packet, head, head.Length);
            packet[packet.Length - 1] = CheckSum(head);
            return packet;
        }
    }
}
