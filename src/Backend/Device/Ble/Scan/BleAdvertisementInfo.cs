/*
 * Holds what one BLE advertisement reported about a peripheral and combines successive
 * advertisements from the same peripheral into one record. Merge never mutates either input. It
 * returns a new instance, or the current one when the newer info is null or not BLE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public class BleAdvertisementInfo : IAdvertisementInfo
    {
        public BlePeripheralInfo Peripheral { get; }

        public bool Connectible { get; }

        /// <summary>
        /// Stored as given, not copied, and Services exposes this same list, so changes to the
        /// caller's list show through.
        /// </summary>
        private readonly List<Guid> services;

        public IReadOnlyList<Guid> Services => services;

        public byte[] ManufactureData { get; }

        public int Rssi { get; }

        public BleAdvertisementInfo(BlePeripheralInfo peripheral, int rssi, bool connectible,
            List<Guid> services, byte[] manufactureData)
        {
            Peripheral = peripheral;
            Rssi = rssi;
            Connectible = connectible;
            this.services = services;
            ManufactureData = manufactureData;
        }

        public DeviceInfo CreateDeviceInfo()
        {
            return BleDeviceInfoHelper.CreateFromAdvInfo(this);
        }

        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Connectible is true if either side was. Services form a duplicate-free union, so [A,B]
        /// and [B,C] give [A,B,C]. Newer manufacturer data wins unless it is null, and RSSI always
        /// comes from the newer info.
        /// </summary>
        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo)
        {
            if (newInfo == null)
            { return this; }

            if (!(newInfo is BleAdvertisementInfo bleAdvInfo))
            {
                if (Debug)
                { Log.Debug($"Wrong type of adv info, should be: {typeof(BleAdvertisementInfo)}, is: {newInfo.GetType()}"); }
                return this;
            }
            // Merging advertisements of different peripherals throws InvalidOperationException.
            if (!Peripheral.Equals(bleAdvInfo.Peripheral))
            { throw new InvalidOperationException("To be able to merge BleAdvertisementInfo, both object must have same Peripheral property"); }

            bool mergedConnectible = Connectible || bleAdvInfo.Connectible;
            var mergedServices = services;
            // If only one side has a service list, that list itself is reused rather than copied.
            if (bleAdvInfo.services != null)
            { mergedServices = services == null ? bleAdvInfo.services : services.Union(bleAdvInfo.services).ToList(); }

            byte[] mergedManufactureData = bleAdvInfo.ManufactureData ?? ManufactureData;

            return new BleAdvertisementInfo(bleAdvInfo.Peripheral, newInfo.Rssi, mergedConnectible, mergedServices, mergedManufactureData);
        }

        public static BleAdvertisementInfo Merge(BleAdvertisementInfo current, BleAdvertisementInfo newInfo)
        {
            // With no current record the new one is returned as is, and it may itself be null.
            if (current == null)
            { return newInfo; }
            return (BleAdvertisementInfo)current.Merge(newInfo);
        }

        public override string ToString()
        {
            return $"Connectible: {Connectible}" +
                   $", rssi: {Rssi}" +
                   $", {(Services != null ? string.Join(",", Services) : "<null>")}" +
                   $", {ManufactureData?.ToHexString()}";
        }
    }
}
