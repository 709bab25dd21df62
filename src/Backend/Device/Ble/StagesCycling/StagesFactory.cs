/*
 * Builds the packet that sets the system weight: the SetSystemWeight operation code, a constant
 * byte 1, then the parameters' encoded bytes.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public static class StagesFactory
    {
        public static byte[] SetSystemWeightPacket(SystemWeightParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();

            writer.Write((byte)OperationCode.SetSystemWeight);
            writer.Write((byte)1);
            writer.Write(p.ByteData);

            return writer.GetBytes();
        }
    }
}
