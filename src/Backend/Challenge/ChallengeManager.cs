/*
 * Front for IChallengeDataProvider. Reads and cache control pass straight through, and it adds
 * queries for open challenges tied to one route or workout, plus registration, which expires the
 * cache afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Challenge
{
	public interface IChallengeManager : ICachedData
	{
		IReadOnlyList<ChallengeItem> GetChallenges();
		Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync();
		IReadOnlyList<ChallengeItem> GetRouteChallenges(int routeId);
		IReadOnlyList<ChallengeItem> GetWorkoutChallenges(int workoutId);
		Task Register(int id);
		void ForceReload();
	}

	public class ChallengeManager : IChallengeManager
	{
		static readonly NLog.ILogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();
		readonly IChallengeDataProvider challengeDataProvider;

		public ChallengeManager(IChallengeDataProvider challengeDataProvider)
		{
			this.challengeDataProvider = challengeDataProvider ?? throw new System.ArgumentNullException(nameof(challengeDataProvider));
		}

		public void ClearCachedData()
		{
			challengeDataProvider.ClearCachedData();
		}

		public void ForceReload()
		{
			challengeDataProvider.ForceReload();
		}

		public IReadOnlyList<ChallengeItem> GetChallenges()
		{
			return challengeDataProvider.GetChallenges();
		}

		public Task<IReadOnlyList<ChallengeItem>> GetFreshChallengesAsync()
		{
			return challengeDataProvider.GetFreshChallengesAsync();
		}

		/// <summary>
		/// Keeps challenges that are Actual, not yet signed and have a segment with this route id,
		/// earliest DateTo first: matches ending in 5 and 3 days come out 3 then 5.
		/// </summary>
		public IReadOnlyList<ChallengeItem> GetRouteChallenges(int routeId)
		{
			return GetChallenges()
					.Where(c => c.Status is ChallengeStatus.Actual && !c.IsSigned && c.ChallengeSegments.Any(r => r.RouteId == routeId))
					.OrderBy(c => c.DateTo)
					.ToList();
		}

		/// <summary>
		/// Same rules as GetRouteChallenges, matched on a segment's workout id.
		/// </summary>
		public IReadOnlyList<ChallengeItem> GetWorkoutChallenges(int workoutId)
		{
			return GetChallenges()
					.Where(c =>  c.Status is ChallengeStatus.Actual && !c.IsSigned && c.ChallengeSegments.Any(r => r.WorkoutId == workoutId))
					.OrderBy(c => c.DateTo)
					.ToList();
		}

		/// <summary>
		/// Expiring after the request makes the next read fetch fresh data. If SendAsync throws,
		/// the log line and the expiry are skipped.
		/// </summary>
		public async Task Register(int id)
		{
			await new ApiOperationChallengeRegister(id).SendAsync(true);
			Log.Info("User was registered on challenge with Id: {Id}", id);

			challengeDataProvider.ExpireCache();
		}
	}
}
