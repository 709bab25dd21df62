/*
 * Keeps the user's challenge list and converts it to ChallengeItem views. CacheSyncOne gets the
 * DAO load as its stored source, the API fetch as its fresh source, and SyncSpan, and every public
 * read goes through it. A successful fetch filters the list, saves it and publishes
 * ChallengesRefreshedMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Challenge.Cache;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using System.Linq;
using Caliburn.Micro;

namespace Sydenor.Backend.Challenge
{
	public interface IChallengeDataProvider 
	{
		void ClearCachedData();
		void ForceReload();
		IReadOnlyList<ChallengeItem> GetChallenges();
		Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync();
		void ExpireCache();
	}

	public class ChallengeDataProvider : EventAggregatorSubscriber, IChallengeDataProvider
	{
		readonly ChallengeDao dao;
		readonly CacheSyncOne<IReadOnlyList<Models.DataContainer.ChallengeData>> cacheSync;
		static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);

		/// <summary>
		/// One minute when AppConfig.AlwaysRefreshFromApi is set, otherwise two hours.
		/// </summary>
		static readonly TimeSpan SyncSpan = AppConfig.AlwaysRefreshFromApi
				? DebugSyncSpan
				: TimeSpan.FromHours(2);

		public ChallengeDataProvider(int userId) : base(null, true)
		{
			dao = new ChallengeDao(userId);

			cacheSync = new CacheSyncOne<IReadOnlyList<Models.DataContainer.ChallengeData>>(
					() => dao.LoadChallenges(),
					GetChallengesFromApi,
					SyncSpan
			);

		}

		/// <summary>
		/// Also deletes the stored list; ForceReload and ExpireCache only expire the cache.
		/// </summary>
		public void ClearCachedData()
		{
			dao.RemoveAll();
			cacheSync.SetExpired();
		}

		public void ForceReload()
		{
			cacheSync.SetExpired();
		}

		public IReadOnlyList<ChallengeItem> GetChallenges()
		{
			return ConvertDaoApiDataToItems(cacheSync.Get());
		}

		public async Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync()
		{
			return ConvertDaoApiDataToItems(await cacheSync.GetFreshAsync());
		}

		public void ExpireCache()
		{
			cacheSync.SetExpired();
		}

		#region Private Methods

		/// <summary>
		/// A null reply returns null without saving or publishing. After ConfigureAwait(false) the
		/// rest may run on a pool thread, and PublishOnCurrentThread then publishes on that thread.
		/// </summary>
		private async Task<IReadOnlyList<Models.DataContainer.ChallengeData>> GetChallengesFromApi()
		{
			var challenges = await new ApiOperationChallengeList().SendAsync(false).ConfigureAwait(false);
			if (challenges == null) {
				return null;
			}

			FilterChallenges(challenges);

			dao.SaveChallenges(challenges);
			messenger.PublishOnCurrentThread(new ChallengesRefreshedMessage(ConvertDaoApiDataToItems(challenges)));
			return challenges;
		}

		/// <summary>
		/// Finished but uncompleted challenges are removed before saving, so storage lacks them
		/// too.
		/// </summary>
		private static void FilterChallenges(List<Models.DataContainer.ChallengeData> challenges)
		{
			challenges.RemoveAll(c => c.Status == ChallengeStatus.Finished && !c.IsCompleted);
		}

		/// <summary>
		/// A null list gives an empty list, so callers never get null.
		/// </summary>
		private static List<ChallengeItem> ConvertDaoApiDataToItems(IReadOnlyList<Models.DataContainer.ChallengeData> challenges)
		{
			if (challenges != null) {
				return challenges.Select(ch => new ChallengeItem(ch)).ToList();
			}

			return new List<ChallengeItem>();
		}

		#endregion
	}
}
