using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// A value that carries data only, so any value that decodes counts as Success.
    /// </summary>
    public abstract class SuccessOnlyCharacteristicValue : BaseCharacteristicValue
    {
        protected SuccessOnlyCharacteristicValue(Guid id, byte[] data) : base(id, data)
        {
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
