/*
 * Collects the service UUID lists that rank BLE scan candidates for each kind of data, all taken
 * from BleApiPriorities.
 */
using System;
using System.Linq;
using Sydenor.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public static class ScanPriorities
    {
        /// <summary>
        /// A filtered copy of the controllable list with Cycling Power removed; the remaining
        /// entries keep their order.
        /// </summary>
        public static readonly Guid[] BikeControllableService = BleApiPriorities.BikeControllablePriorities
            .Where(s => s != BleApi.Services.CyclingPower).ToArray();

        /// <summary>
        /// This field and those below hold the same array instances as BleApiPriorities, not
        /// copies, so an element changed through either one is seen through both.
        /// </summary>
        public static readonly Guid[] BikePowerServices = BleApiPriorities.BikePowerPriorities;

        public static readonly Guid[] BikeSpeedServices = BleApiPriorities.BikeSpeedPriorities;

        public static readonly Guid[] BikeCadenceServices = BleApiPriorities.BikeCadencePriorities;

        public static readonly Guid[] HearRateServices = BleApiPriorities.HeartRatePriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunControllableService = BleApiPriorities.RunControllablePriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunPowerServices = BleApiPriorities.RunPowerPriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunSpeedServices = BleApiPriorities.RunSpeedPriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunCadenceServices = BleApiPriorities.RunCadencePriorities;
    }
}
