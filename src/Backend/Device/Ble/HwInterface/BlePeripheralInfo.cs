using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// A BLE peripheral, identified by its address; the name is what it advertised, if anything.
    /// Two infos with the same address (ignoring case) are equal, whatever their names.
    /// </summary>
    public class BlePeripheralInfo
    {
        public BlePeripheralInfo(string address, string name)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Name = name;
        }

        public string Address { get; }

        /// <summary>
        /// Platform interfaces update it in place when a later advertisement carries the name.
        /// </summary>
        public string Name { get; protected set; }

        public override bool Equals(object obj)
        {
            return obj is BlePeripheralInfo other && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Address);
        }

        public override string ToString()
        {
            return $"{Name}[{Address}]";
        }
    }
}
