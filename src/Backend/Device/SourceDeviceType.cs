namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Kind of sample source, stored with its data so the source can be created again.
    /// </summary>
    public enum SourceDeviceType
    {
        SimpleDevice,
        ClassicTrainer,
        ResistanceController,
        BikeDeviceSet,
        RunDeviceSet,
        DistributedSystem
    }
}
