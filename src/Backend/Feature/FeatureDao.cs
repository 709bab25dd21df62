/*
 * Saves and loads one user's feature flags as JSON under a per-user storage key. Loading returns
 * an empty list when storage yields null. The default userId of -1 builds its key from -1 too.
 */
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Feature
{
	public class FeatureDao : BaseDao
	{
		private readonly int userId;

		public FeatureDao(int userId = -1) : base(default)
		{
			this.userId = userId;
		}

		public List<FeatureFlag> LoadFlags()
		{
			return storage.LoadJson<List<FeatureFlag>>(GetFeaturesKey()) ?? new List<FeatureFlag>(0);
		}

		public void SaveFlags(IEnumerable<FeatureFlag> featureFlags)
		{
			storage.SaveJson(GetFeaturesKey(), featureFlags);
		}

		public override void RemoveAll()
		{
			storage.Delete(GetFeaturesKey());
		}

		private string GetFeaturesKey()
		{
			return StorageManager.CreateUserKey(this.userId, "features");
		}
	}
}
