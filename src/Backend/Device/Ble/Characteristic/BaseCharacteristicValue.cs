using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// A decoded value of one characteristic. Subclasses throw ArgumentException on data they
    /// cannot decode.
    /// </summary>
    public abstract class BaseCharacteristicValue
    {
        protected BaseCharacteristicValue(Guid id, byte[] data)
        {
            Id = id;
            RawData = data;
        }

        /// <summary>
        /// The characteristic the value was read from.
        /// </summary>
        public Guid Id { get; }

        public byte[] RawData { get; }

        /// <summary>
        /// How the value answers a command; plain data reports Success.
        /// </summary>
        public abstract CommandResponseCode ToDeviceCommandResponseCode();
    }
}
