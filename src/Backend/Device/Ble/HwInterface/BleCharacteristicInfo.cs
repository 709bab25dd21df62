/*
 * Describes one GATT characteristic by its UUID, owning service and properties. Its equality is by
 * identity within a device, not by UUID alone.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A GATT characteristic of a service. Equal when service and characteristic id are equal.
    /// </summary>
    public class BleCharacteristicInfo
    {
        /// <summary>
        /// Only derived types can create instances.
        /// </summary>
        protected BleCharacteristicInfo(Guid id, BleServiceInfo service, BleCharacteristicProperties properties)
        {
            Id = id;
            Service = service;
            Properties = properties;
        }

        public Guid Id { get; }

        public BleServiceInfo Service { get; }

        public BlePeripheralInfo Peripheral => Service?.Peripheral;

        public BleCharacteristicProperties Properties { get; }

        /// <summary>
        /// Compares the UUID only; two characteristics of different services or peripherals can
        /// both match.
        /// </summary>
        public bool MatchGuid(Guid id) => Id == id;

        public override bool Equals(object obj)
        {
            // Service equality in turn compares the peripheral, so equal characteristics always
            // belong to the same peripheral.
            return obj is BleCharacteristicInfo other && Id == other.Id && Equals(Service, other.Service);
        }

        public override int GetHashCode()
        {
            // A null service hashes as 0, so Equals and GetHashCode agree on a service-less
            // characteristic.
            return (Id.GetHashCode() * 397) ^ (Service?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
