using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Fixes of the cycling power measurement: 16-bit flags sent big-endian, flags sent as one
    /// byte, and a crank revolution flag set without its data.
    /// </summary>
    public class MeasurementFix : BaseCharacteristicFix
    {
        private const byte CrankRevolutionDataPresent = 0x20;

        public override void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            var data = response.Data;
            if (data == null || data.Length == 0)
            {
                return;
            }

            if (fixesToApply.HasFlag(FixType.EliteDiretoXMissingSecondByteFlagsData))
            {
                // The high flags byte is missing, so a zero byte is inserted after the first.
                data = new[] { data[0], (byte) 0 }.Concat(data.Skip(1)).ToArray();
            }

            if (fixesToApply.HasFlag(FixType.WattbikeEndian) && data.Length >= 2)
            {
                data = (byte[]) data.Clone();
                var first = data[0];
                data[0] = data[1];
                data[1] = first;
            }

            if (fixesToApply.HasFlag(FixType.EliteDiretoXMissingCrankRevolution)
                || fixesToApply.HasFlag(FixType.StrydMissingCrankRevolution)
                || fixesToApply.HasFlag(FixType.V3BadCrankRevolutionData))
            {
                // The crank data is absent or unusable, so the flag claiming it is cleared.
                data = (byte[]) data.Clone();
                data[0] = (byte) (data[0] & ~CrankRevolutionDataPresent);
            }

            response.Data = data;
        }
    }
}
