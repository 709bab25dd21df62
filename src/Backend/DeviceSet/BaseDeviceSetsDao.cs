using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Keeps the device sets as JSON under the key the subclass gives.
    /// </summary>
    public abstract class BaseDeviceSetsDao : BaseDao, IDeviceSetsDao
    {
        protected BaseDeviceSetsDao(IStorageManager storage = null) : base(storage)
        {
        }

        /// <summary>
        /// Null when nothing is stored or the stored data cannot be read.
        /// </summary>
        public DeviceSetData Load()
        {
            return storage.LoadJson<DeviceSetData>(GetBikeKey());
        }

        public void Save(DeviceSetData deviceSets)
        {
            storage.SaveJson(GetBikeKey(), deviceSets);
        }

        /// <summary>
        /// Brings sets stored before version 1.1.0, which had no run set, to that version's form
        /// by adding an empty run set; nothing stored means nothing to update.
        /// </summary>
        public void TryUpdateTo_1_1_0()
        {
            DeviceSetData deviceSets = Load();
            if (deviceSets != null && deviceSets.RunDeviceSet == null)
            {
                deviceSets.RunDeviceSet = new RunDeviceSetData();
                Save(deviceSets);
            }
        }

        public override void RemoveAll()
        {
            storage.Delete(GetBikeKey());
        }

        protected abstract string GetBikeKey();
    }
}
