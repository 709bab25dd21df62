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

        public override void RemoveAll()
        {
            storage.Delete(GetBikeKey());
        }

        protected abstract string GetBikeKey();
    }
}
