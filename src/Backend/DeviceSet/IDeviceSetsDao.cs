namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// <para>Data access object for DeviceSetData</para>
    /// </summary>
    public interface IDeviceSetsDao
    {
        /// <summary>
        /// Reads saved device sets; Save writes them.
        /// </summary>
        DeviceSetData Load();

        void Save(DeviceSetData deviceSets);
    }
}
