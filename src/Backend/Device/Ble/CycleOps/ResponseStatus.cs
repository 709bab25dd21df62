namespace Sydenor.Backend.Device.Ble.CycleOps
{
    // For reference, see BEAM 2.0 / TNG Onboard Simulation Specification, p.14
    public enum ResponseStatus
    {
        // Configuration Management mode
        SpeedOk = 0x00,
        /// <summary>
        /// Values 0 to 2 are only meaningful in configuration management mode. 3 to 6 reuse the
        /// same field during diagnostics.
        /// </summary>
        SpeedUp = 0x01,
        SlowDown = 0x02,
        
        // Active Diagnostics mode
        TestInitializing = 0x03,
        /// <summary>
        /// A diagnostics run moves from TestInitializing through TestInProgress to TestPassed or
        /// TestFailed.
        /// </summary>
        TestInProgress   = 0x04,
        TestPassed       = 0x05,
        TestFailed       = 0x06
    }
}
