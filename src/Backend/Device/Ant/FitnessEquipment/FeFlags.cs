using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// High nibble of byte 7 of FE data pages: the FE state in bits 0-2 and the lap toggle in bit 3.
    /// </summary>
    [Flags]
    public enum FeGeneralStatusBits : byte
    {
        None = 0x00,
        LapToggle = 0x08
    }

    /// <summary>
    /// FE state of the equipment.
    /// </summary>
    public enum FeGeneralStatus : byte
    {
        Reserved = 0,
        Asleep = 1,
        Ready = 2,
        InUse = 3,
        Finished = 4
    }

    /// <summary>
    /// Low nibble of byte 7 of the trainer data page: what the trainer asks of the user.
    /// </summary>
    [Flags]
    public enum FeTrainerFlagsBits : byte
    {
        None = 0x00,
        BicyclePowerCalibrationRequired = 0x01,
        ResistanceCalibrationRequired = 0x02,
        UserConfigurationRequired = 0x04
    }

    /// <summary>
    /// Training modes listed in byte 7 of the FE capabilities page.
    /// </summary>
    [Flags]
    public enum FeCapabilitiesFlags : byte
    {
        None = 0x00,
        BasicResistanceSupport = 0x01,
        TargetPowerSupport = 0x02,
        SimulationModeSupport = 0x04
    }

    /// <summary>
    /// Status byte of the command status page.
    /// </summary>
    public enum CommandStatus : byte
    {
        Pass = 0,
        Fail = 1,
        NotSupported = 2,
        Rejected = 3,
        Pending = 4,
        Uninitialized = 0xFF
    }
}
