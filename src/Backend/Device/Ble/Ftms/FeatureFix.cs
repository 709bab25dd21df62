using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fixes of the fitness machine feature: a 7-byte answer gets its missing last byte as zero,
    /// an empty answer becomes eight zero bytes, and an inclination target is also read as
    /// support for bike simulation.
    /// </summary>
    public class FeatureFix : BaseCharacteristicFix
    {
        private const int Size = 8;

        public override void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var data = response.Data;
            if (data == null)
            {
                return;
            }

            if (fixesToApply.HasFlag(FixType.OrekaFtmsFeatureEmpty) && data.Length == 0)
            {
                data = new byte[Size];
            }

            if (fixesToApply.HasFlag(FixType.FtmsFeature7ByteResponse) && data.Length == Size - 1)
            {
                data = data.Concat(new byte[1]).ToArray();
            }

            if (fixesToApply.HasFlag(FixType.FtmsInclinationInsteadOfBikeSimulation) && data.Length >= Size)
            {
                var targets = (TargetSettingsFlags) BitConverter.ToUInt32(data, 4);
                if (targets.HasFlag(TargetSettingsFlags.Inclination))
                {
                    targets |= TargetSettingsFlags.BikeSimulationParams;
                    data = (byte[]) data.Clone();
                    BitConverter.GetBytes((uint) targets).CopyTo(data, 4);
                }
            }

            response.Data = data;
        }
    }
}
