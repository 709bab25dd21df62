using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// The cycling power feature is 32 bits; a device that sends only 16 gets the upper bits as
    /// zero.
    /// </summary>
    public class FeatureFix : BaseCharacteristicFix
    {
        public override void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (fixesToApply.HasFlag(FixType.CyclingPowerFeature16BitResponse) && response.Data != null && response.Data.Length == 2)
            {
                response.Data = response.Data.Concat(new byte[2]).ToArray();
            }
        }
    }
}
