/*
 * One-byte status op codes a fitness machine sends when its state or one of its targets changes.
 */
namespace Sydenor.Backend.Device.Ble.Ftms
{
    public enum StatusOpCode : byte
    {
        /// <summary>
        /// _Reserved fills 0, so Reset is 1; the implicit values run on to TargetCadenceChanged at
        /// 21.
        /// </summary>
        _Reserved = 0,
        Reset,
        StopOrPauseByUser,
        StopBySafetyKey,
        StartOrResumeByUser,
        TargetSpeedChanged,
        TargetInclineChanged,
        TargetResistanceLevelChanged,
        TargetPowerChanged,
        TargetHeartRateChanged,
        TargetExpendedEnergyChanged,
        TargetNumberOfStepsChanged,
        TargetNumberOfStridesChanged,
        TargetDistanceChanged,
        TargetTrainingTimeChanged,
        TargetTimeIn2HeartRateZonesChanged,
        TargetTimeIn3HeartRateZonesChanged,
        TargetTimeIn5HeartRateZonesChanged,
        IndoorBikeSimulationParametersChanged,
        WheelCircumferenceChanged,
        SpinDownStatus,
        TargetCadenceChanged,
        
        /// <summary>
        /// 0xFF, the largest byte value, stands well outside the run of 1 to 21.
        /// </summary>
        ControlPermissionLost = 0xFF
    }
}
