using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Service
{
    /// <summary>
    /// Corrects the raw data of one characteristic for device quirks, in place, before it is
    /// decoded. Only the fixes named in the flags are applied.
    /// </summary>
    public abstract class BaseCharacteristicFix
    {
        public abstract void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);
    }
}
