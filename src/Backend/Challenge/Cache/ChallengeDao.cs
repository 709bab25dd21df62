/*
 * Caches one user's challenge list as JSON in storage, under a key built from the user id and
 * "challenges".
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge.Models.DataContainer;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Challenge.Cache
{
	public class ChallengeDao : BaseDao
	{
		readonly int userId;

		public ChallengeDao(int userId) : base(null)
		{
			this.userId = userId;
		}

		#region Public Methods

		public List<ChallengeData> LoadChallenges()
		{
			// With nothing stored, each call returns a new empty list, so callers may change it.
			return storage.LoadJson<List<ChallengeData>>(GetChallengesKey()) ?? new List<ChallengeData>(0);
		}

		public void SaveChallenges(IList<ChallengeData> challenges)
		{
			storage.SaveJson(GetChallengesKey(), challenges);
		}

		public override void RemoveAll()
		{
			storage.Delete(GetChallengesKey());
		}

		#endregion

		#region Private Methods

		string GetChallengesKey()
		{
			return StorageManager.CreateUserKey(userId, "challenges");
		}

		#endregion
	}
}
