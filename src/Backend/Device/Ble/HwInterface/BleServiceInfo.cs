/*
 * Describes one GATT service by its UUID and peripheral, with the same equality and hashing scheme
 * as characteristics.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A GATT service of a peripheral. Equal when peripheral and service id are equal.
    /// </summary>
    public class BleServiceInfo
    {
        protected BleServiceInfo(Guid id, BlePeripheralInfo peripheral)
        {
            Id = id;
            Peripheral = peripheral;
        }

        public Guid Id { get; }

        public BlePeripheralInfo Peripheral { get; }

        /// <summary>
        /// Matching by UUID alone ignores the peripheral, unlike Equals.
        /// </summary>
        public bool MatchGuid(Guid id) => Id == id;

        public override bool Equals(object obj)
        {
            return obj is BleServiceInfo other && Id == other.Id && Equals(Peripheral, other.Peripheral);
        }

        public override int GetHashCode()
        {
            // The id hash is multiplied by 397 before the XOR, so swapping which value is the id
            // and which the peripheral changes the result.
            return (Id.GetHashCode() * 397) ^ (Peripheral?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
