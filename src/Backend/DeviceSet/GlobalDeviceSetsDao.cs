using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
	/// <summary>
	/// Loads and saves <see cref="DeviceSetData"/> from the global storage
	/// </summary>
	[UsedImplicitly]
	public class GlobalDeviceSetsDao : BaseDeviceSetsDao
	{
		public GlobalDeviceSetsDao(IStorageManager storage = null) : base(storage)
		{
		}

		protected override string GetBikeKey()
		{
			// One fixed key is shared by every user, unlike the per-user key in UserDeviceSetsDao.
			return StorageManager.CreateKey("global-bike");
		}
	}
}
