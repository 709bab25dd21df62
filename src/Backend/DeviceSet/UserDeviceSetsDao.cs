using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
	/// <summary>
	/// Loads and saves <see cref="DeviceSetData"/> together with the user id
	/// </summary>
	public class UserDeviceSetsDao : BaseDeviceSetsDao
	{
		private readonly int userId;

		public UserDeviceSetsDao(int userId, IStorageManager storage = null) : base(storage)
		{
			this.userId = userId;
		}

		protected override string GetBikeKey()
		{
			// The key includes the user id, so each user keeps a separate stored bike.
			return StorageManager.CreateUserKey(userId, "bike");
		}
	}
}
