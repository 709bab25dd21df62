using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness machine control point requests: op code, then parameters, little-endian.
    /// </summary>
    public static class FtmsFactory
    {
        /// <summary>
        /// Set target power (0x05) with the power as sint16 watts.
        /// </summary>
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var power = (short) Math.Max(short.MinValue, Math.Min(short.MaxValue, p.Power));
            return new[] { (byte) ControlPointOpCode.TargetPower, (byte) (power & 0xFF), (byte) ((power >> 8) & 0xFF) };
        }

        /// <summary>
        /// Set indoor bike simulation parameters (0x11) followed by the six parameter bytes.
        /// </summary>
        public static byte[] SetSlopePacket(SlopeParams p)
        {
            var packet = new byte[1 + p.ByteData.Length];
            packet[0] = (byte) ControlPointOpCode.IndoorBikeSimulationParameter;
            p.ByteData.CopyTo(packet, 1);
            return packet;
        }
    }
}
