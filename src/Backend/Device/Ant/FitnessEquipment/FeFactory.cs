/*
 * Builds outgoing FE control packets. Each method writes the control page id into byte 0 of a
 * fresh 8-byte buffer, appends the parameter object's ByteData, and returns the writer's bytes.
 * The four methods differ only in page id and parameter type, so whatever ByteData holds is sent
 * as is after the page id.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public static class FeFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var stream = new MemoryStreamWriter(new byte[8]);
            stream.Write((byte) FePage.TargetPowerControlPage0X31);
            stream.Write(p.ByteData);

            return stream.GetBytes();
        }

        public static byte[] SetUserConfigurationPacket(UserConfigurationParams p)
        {
            var stream = new MemoryStreamWriter(new byte[8]);
            stream.Write((byte) FePage.SetUserConfigurationPage0X37);
            stream.Write(p.ByteData);

            return stream.GetBytes();
        }

        public static byte[] SetWindPacket(WindParams p)
        {
            var stream = new MemoryStreamWriter(new byte[8]);
            stream.Write((byte) FePage.WindResistanceControlPage0X32);
            stream.Write(p.ByteData);

            return stream.GetBytes();
        }

        public static byte[] SetSlopePacket(TrackParams p)
        {
            var stream = new MemoryStreamWriter(new byte[8]);
            stream.Write((byte) FePage.TrackResistanceControlPage0X33);
            stream.Write(p.ByteData);

            return stream.GetBytes();
        }
    }
}
