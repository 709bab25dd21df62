namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// General types for fields of DeviceMessage EnumMessageType.WrongState
    /// </summary>
    public enum WrongStateType
    {
        /// <summary>
        /// Unspecified is 0, the default value.
        /// </summary>
        Unspecified = 0,
        UnableToGetCapabilitiesCorrect = 1
    }
}
