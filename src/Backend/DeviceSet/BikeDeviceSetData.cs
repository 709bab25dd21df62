using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Stored form of a bike set: the source of each role, the classic trainer and the tire size.
    /// </summary>
    [Serializable]
    public class BikeDeviceSetData : SourceDeviceData
    {
        public SourceDeviceData PowerSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;
        public SourceDeviceData ResistanceControllerSource;
        public TrainerData ClassicTrainer;
        public TireSizeData TireSize;

        /// <summary>
        /// The type is preset so that deserialised data carries the bike set type even when the
        /// field is absent.
        /// </summary>
        public BikeDeviceSetData()
        {
            Type = SourceDeviceType.BikeDeviceSet;
        }

        public static BikeDeviceSetData From(BikeDeviceSet source)
        {
            // The sources that are not set serialise as null.
            return new BikeDeviceSetData
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type,
                PowerSource = source.PowerSource?.ToData(),
                HeartRateSource = source.HeartRateSource?.ToData(),
                CadenceSource = source.CadenceSource?.ToData(),
                ResistanceControllerSource = source.ResistanceController?.ToData(),
                ClassicTrainer = source.ClassicTrainer,
                TireSize = TireSizeData.From(source.TireSize)
            };
        }
    }
}
