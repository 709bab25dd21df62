/*
 * Applies data corrections to raw characteristic reads. A fixed table maps a few characteristic
 * ids to correction objects, each created on first use and reused afterward. Fix forwards the
 * requested flags, the characteristic and the response to the matching object.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Service
{
    public static class BleServiceFix
    {
        public static void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // FixType.None skips even the table lookup, and characteristics without an entry pass
            // through unchanged.
            if (fixesToApply == FixType.None)
            { return; }

            if (chFixes.TryGetValue(characteristic.Id, out var fixRecord))
            { fixRecord.Value.Fix(fixesToApply, characteristic, response); }
        }

        /// <summary>
        /// A Lazy built from a factory defaults to thread-safe, one-time creation, so concurrent
        /// first lookups still share one instance.
        /// </summary>
        private static readonly Dictionary<Guid, Lazy<BaseCharacteristicFix>> chFixes =
            new Dictionary<Guid, Lazy<BaseCharacteristicFix>>
            {
                {BleApi.Characteristics.CyclingPowerMeasurement,
                 new Lazy<BaseCharacteristicFix>(() => new MeasurementFix())},
                {BleApi.Characteristics.CyclingPowerFeature,
                 new Lazy<BaseCharacteristicFix>(() => new CyclingPower.FeatureFix())},
                {BleApi.Characteristics.FitnessMachineFeature,
                 new Lazy<BaseCharacteristicFix>(() => new Ftms.FeatureFix())}
            };
    }
}
