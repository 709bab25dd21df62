using System;
using Sydenor.Utils;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The stored device sets and simulator settings of one user (or of the app).
    /// </summary>
    [Serializable]
    public class DeviceSetData
    {
        /// <summary>
        /// An empty bike set, simulators off, 150 W simulator power.
        /// </summary>
        public static readonly DeviceSetData DefaultDeviceSetsData = new DeviceSetData
        {
            BikeDeviceSet = new BikeDeviceSetData(),
            SimulatorAdapterOn = false,
            SimulatorPower = 150,
            SimulatorConstantPower = false
        };

        public BikeDeviceSetData BikeDeviceSet;

        [ObsoleteRunningMode]
        public RunDeviceSetData RunDeviceSet;

        public bool SimulatorAdapterOn;

        /// <summary>
        /// Watts the simulated trainer rides around.
        /// </summary>
        public int SimulatorPower;

        public bool SimulatorConstantPower;
    }
}
