/*
 * Serves training plan lists and per-plan details from two caches that fetch through the request
 * manager, keyed by "all_training_plan" and by plan id text. When either cache reports new data,
 * its handler compares plan summaries with the other cache and invalidates the stale entry there,
 * which keeps list and detail in step. Registering for or leaving a plan calls the API first and
 * then writes the returned detail into the detail cache. Workout upload messages and
 * ClearCachedData invalidate both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrainingPlan.Api;
using Sydenor.Backend.TrainingPlan.Cache;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.TrainingPlan
{
	public class TrainingPlanManager : EventAggregatorSubscriber, ITrainingPlanManager, ICachedData
		, IHandle<ActivityUploadStatusMessage>
	{
		private const string TrainingPlanCacheName = "training_plan_cache";
		private const string TrainingPlanDetailCacheName = "training_plan_detail_cache";

		private static readonly ILogger Log = SydenorLogger.GetLogger();
		private static readonly TimeSpan TrainingPlanSetupLifeTime = TimeSpan.FromHours(1);
		/// <summary>
		/// AlwaysRefreshFromApi shortens item validity from one hour to one minute; the lifetime
		/// stays at one hour either way.
		/// </summary>
		private static readonly TimeSpan TrainingPlanSetupValidityTime = AppConfig.AlwaysRefreshFromApi 
			? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

		/// <summary>
		/// Compares plan summaries field by field, to tell whether a list entry and a detail's
		/// embedded plan still agree. Any null argument, including both null, gives false.
		/// </summary>
		public class PlanDataEqualityComparer : EqualityComparer<TrainingPlanData>
		{

			public override bool Equals(TrainingPlanData x, TrainingPlanData y)
			{
				if (x == null)
				{
					return false;
				}

				if (y == null)
				{
					return false;
				}

				if (ReferenceEquals(x, y))
				{
					return true;
				}

				// Tags and LastUserSession match when both are null; if only one is null, the
				// nested comparer gets a null and returns false.
				return x.Id == y.Id &&
					   x.Name == y.Name &&
					   x.Description == y.Description &&
					   x.BackgroundImageUrl == y.BackgroundImageUrl &&
					   x.TotalDurationSeconds == y.TotalDurationSeconds &&
					   x.BlocksCount == y.BlocksCount &&
					   x.ExpectedDurationDays == y.ExpectedDurationDays &&
					   x.TrainingUnitsCount == y.TrainingUnitsCount &&
					   ((x.Tags == null && y.Tags == null) || tagsComparer.Equals(x.Tags, y.Tags)) &&
					   ((x.LastUserSession == null && y.LastUserSession == null) || sessionComparer.Equals(x.LastUserSession, y.LastUserSession));
			}

			public override int GetHashCode(TrainingPlanData obj)
			{
				// Hashes wrap on overflow instead of throwing. Each step multiplies by 397 and
				// XORs the next field; for Id 5 and a null Name, the second step gives 5*397 ^ 0 =
				// 1985.
				unchecked
				{
					var hashCode = obj.Id;
					hashCode = (hashCode * 397) ^ (obj.Name?.GetHashCode() ?? 0);
					hashCode = (hashCode * 397) ^ (obj.Description?.GetHashCode() ?? 0);
					hashCode = (hashCode * 397) ^ (obj.BackgroundImageUrl?.GetHashCode() ?? 0);
					hashCode = (hashCode * 397) ^ obj.TotalDurationSeconds;
					hashCode = (hashCode * 397) ^ obj.BlocksCount;
					hashCode = (hashCode * 397) ^ obj.ExpectedDurationDays;
					hashCode = (hashCode * 397) ^ obj.TrainingUnitsCount;
					hashCode = (hashCode * 397) ^ (obj.Tags != null ? tagsComparer.GetHashCode(obj.Tags) : 0);
					hashCode = (hashCode * 397) ^ (obj.LastUserSession != null ? sessionComparer.GetHashCode(obj.LastUserSession) : 0);
					return hashCode;
				}
			}

			private readonly SessionDataEqualityComparer sessionComparer = new SessionDataEqualityComparer();
			private readonly TagDataArrayEqualityComparer tagsComparer = new TagDataArrayEqualityComparer();
		}
		
		/// <summary>
		/// Arrays match only when they have the same length and equal tags in the same order; a
		/// null array never matches.
		/// </summary>
		private class TagDataArrayEqualityComparer : EqualityComparer<TrainingPlanTagData[]>
		{
			public override bool Equals(TrainingPlanTagData[] x, TrainingPlanTagData[] y)
			{
				if (x == null)
				{
					return false;
				}

				if (y == null)
				{
					return false;
				}

				if (x == y)
				{
					return true;
				}
				
				return x.SequenceEqual(y, tagComparer);
			}

			public override int GetHashCode(TrainingPlanTagData[] obj)
			{
				// Starts at 17 and folds in each tag as current*23 plus its hash. An empty array
				// hashes to 17, and one tag hashing to 4 gives 17*23+4 = 395.
				return obj.Aggregate(17, (current, item) => unchecked(current * 23 + (item != null ? tagComparer.GetHashCode(item) : 0)));
			}

			private readonly TagDataEqualityComparer tagComparer = new TagDataEqualityComparer();
		}

		/// <summary>
		/// Tags match on Id, ColorString and Name; a null tag never matches.
		/// </summary>
		private class TagDataEqualityComparer : EqualityComparer<TrainingPlanTagData>
		{

			public override bool Equals(TrainingPlanTagData x, TrainingPlanTagData y)
			{
				if (x == null)
				{
					return false;
				}

				if (y == null)
				{
					return false;
				}

				if (ReferenceEquals(x, y))
				{
					return true;
				}

				return x.Id == y.Id &&
					   x.ColorString == y.ColorString &&
					   x.Name == y.Name;
			}

			public override int GetHashCode(TrainingPlanTagData obj)
			{
				unchecked
				{
					var hashCode = obj.Id;
					hashCode = (hashCode * 397) ^ (obj.ColorString?.GetHashCode() ?? 0);
					hashCode = (hashCode * 397) ^ (obj.Name?.GetHashCode() ?? 0);
					return hashCode;
				}
			}
		}

		/// <summary>
		/// Sessions match on id, state, start time, finished unit count and elapsed time; a null
		/// argument never matches.
		/// </summary>
		private class SessionDataEqualityComparer : EqualityComparer<TrainingPlanSessionData>
		{
			public override bool Equals(TrainingPlanSessionData x, TrainingPlanSessionData y)
			{
				if (y == null)
				{
					return false;
				}

				if (x == null)
				{
					return false;
				}

				if (ReferenceEquals(y, x))
				{
					return true;
				}

				return x.Id == y.Id &&
					   x.State == y.State &&
					   x.StartTime.Equals(y.StartTime) &&
					   x.FinishedUnitsCount == y.FinishedUnitsCount &&
					   x.ElapsedTimeSeconds.Equals(y.ElapsedTimeSeconds);
			}

			public override int GetHashCode(TrainingPlanSessionData obj)
			{
				unchecked
				{
					var hashCode = obj.Id;
					// The State enum enters the hash as its integer value.
					hashCode = (hashCode * 397) ^ (int)obj.State;
					hashCode = (hashCode * 397) ^ obj.StartTime.GetHashCode();
					hashCode = (hashCode * 397) ^ obj.FinishedUnitsCount;
					hashCode = (hashCode * 397) ^ obj.ElapsedTimeSeconds.GetHashCode();
					return hashCode;
				}
			}
		}
		
		/// <summary>
		/// Used here only under the key all_training_plan.
		/// </summary>
		private readonly ISydenorCache<TrainingPlanData[]> trainingPlanCache;
		/// <summary>
		/// Detail entries are keyed by the plan id as decimal text, so plan 7 is stored under "7".
		/// </summary>
		private readonly ISydenorCache<TrainingPlanDetailData> trainingPlanDetailCache;
		private readonly HttpRequestManager requestManager;

		private readonly PlanDataEqualityComparer planDataComparer = new PlanDataEqualityComparer();

		public TrainingPlanManager(
			HttpRequestManager requestManager,
			IOAuthTokenProvider oAuthTokenProvider,
			ICurrentDateTimeProvider currentDateTimeProvider,
			IEventAggregator messenger
			) : base(messenger, true)
		{
			// The token provider is only read for its UserId, which is passed to both cache
			// builders.
			if (oAuthTokenProvider == null)
			{
				throw new ArgumentNullException(nameof(oAuthTokenProvider));
			}

			this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));

			trainingPlanCache =
				SydenorCacheBuilder<TrainingPlanData[]>.GetBuilder(TrainingPlanCacheName,
						setup =>
						{
							var provider = new TrainingPlanCacheItemProvider(requestManager,
								currentDateTimeProvider, setup);
							// The handler reads trainingPlanDetailCache when the event fires, not
							// when this lambda is built, so it can refer to the cache assigned
							// further down.
							provider.OnCacheChanged += async (sender, trainingPlanData) =>
							{
								foreach (TrainingPlanData trainingPlan in trainingPlanData)
								{
									TrainingPlanDetailData trainingPlanDetailData =
										trainingPlanDetailCache.Get(trainingPlan.Id.ToString());
									// A plan with no cached detail is compared against null, which
									// the comparer treats as a change, so its detail entry is
									// invalidated too.
									if (planDataComparer.Equals(trainingPlan, trainingPlanDetailData?.TrainingPlan))
									{
										// nothing changed;
										continue;
									}

									await trainingPlanDetailCache.InvalidateAsync(trainingPlan.Id.ToString());
								}
							};
							return provider;
						})
					.WithUserId(oAuthTokenProvider.UserId)
					.WithDefaultLifeTime(TrainingPlanSetupLifeTime)
					.WithDefaultItemTimeValidity(TrainingPlanSetupValidityTime)
					.WithoutSizeLimitation()
					.WithCleanUpOnStart()
					.Build();

			trainingPlanDetailCache =
				SydenorCacheBuilder<TrainingPlanDetailData>.GetBuilder(TrainingPlanDetailCacheName,
						setup =>
						{
							var provider = new TrainingPlanDetailCacheItemProvider(requestManager,
								currentDateTimeProvider, setup);
							provider.OnCacheChanged += async (sender, trainingPlanDetailData) =>
							{
								// Looks the list up synchronously; a null result means there is
								// nothing to reconcile.
								TrainingPlanData[] cachedPlans = trainingPlanCache.Get("all_training_plan");
								if (cachedPlans == null)
								{
									return;
								}

								// Invalidates the whole list when it holds the same plan id with
								// different summary fields. For example, list plan 7 with
								// BlocksCount 3 against a fresh detail for plan 7 with BlocksCount
								// 4 triggers it.
								if (cachedPlans.Any(t =>
									t.Id == trainingPlanDetailData.TrainingPlan.Id &&
									!planDataComparer.Equals(t, trainingPlanDetailData.TrainingPlan)))
								{
									await trainingPlanCache.InvalidateAsync("all_training_plan");
								}
							};
							return provider;
						})
					.WithUserId(oAuthTokenProvider.UserId)
					.WithDefaultLifeTime(TrainingPlanSetupLifeTime)
					.WithDefaultItemTimeValidity(TrainingPlanSetupValidityTime)
					.WithoutSizeLimitation()
					.WithCleanUpOnStart()
					.Build();
		}

		public async Task<IReadOnlyList<TrainingPlanItem>> GetTrainingPlansAsync(
			CancellationToken ct = default(CancellationToken))
		{
			// Each plan record becomes a TrainingPlanItem, and the list is read-only to callers.
			TrainingPlanData[] allPlans = await trainingPlanCache.GetAsync("all_training_plan", ct);
			return allPlans.Select(p => new TrainingPlanItem(p)).ToList().AsReadOnly();
		}

		public async Task<TrainingPlanDetail> GetTrainingPlanDetailAsync(int trainingPlanId,
			CancellationToken ct = default(CancellationToken))
		{
			// A null detail from the cache makes the TrainingPlanDetail constructor throw
			// ArgumentNullException.
			TrainingPlanDetailData container = await trainingPlanDetailCache.GetAsync(trainingPlanId.ToString(), ct);
			return new TrainingPlanDetail(container);
		}

		public async Task<TrainingPlanDetail> RegisterAsync(int trainingPlanId,
			CancellationToken ct = default(CancellationToken))
		{
			var errorMessage = $"Registration to training plan {trainingPlanId} has not been successful.";

			// Failures of the API call are not caught and reach the caller; only the cache write
			// below is guarded.
			TrainingPlanDetailData trainingPlanDetailData = await new TrainingPlanRegisterApiGatewayOperation(trainingPlanId, ct)
					.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);

			try
			{
				await trainingPlanDetailCache.AddOrUpdateAsync(trainingPlanId.ToString(),
					trainingPlanDetailData, ct);
			}
			catch (Exception e)
			{
				// If the cache write fails, the entry is invalidated without being awaited, so no
				// stale detail stays behind. The API result is still returned.
				trainingPlanDetailCache.InvalidateAsync(trainingPlanId.ToString(), ct).AsyncCall();
				Log.Error(e, $"Update cache hasn't been successfully processed. {errorMessage}");
			}

			return new TrainingPlanDetail(trainingPlanDetailData);
		}

		public async Task<TrainingPlanDetail> LeaveAsync(int trainingPlanId,
			CancellationToken ct = default(CancellationToken))
		{
			// Same flow as RegisterAsync: the API call is unguarded, then the cache write is
			// followed by invalidation and logging on failure.
			TrainingPlanDetailData trainingPlanDetailData =
				await new TrainingPlanLeaveApiGatewayOperation(trainingPlanId, ct).SendAsync(requestManager,
					QueueId.ServiceRequests).ConfigureAwait(false);

			try
			{
				await trainingPlanDetailCache.AddOrUpdateAsync(trainingPlanId.ToString(),
					trainingPlanDetailData, ct);
			}
			catch (Exception e)
			{
				var errorMessage = $"Leaving training plan {trainingPlanId} has not been successful.";
				trainingPlanDetailCache.InvalidateAsync(trainingPlanId.ToString(), ct).AsyncCall();

				Log.Error(e, $"Update cache hasn't been successfully processed. {errorMessage}");
			}

			return new TrainingPlanDetail(trainingPlanDetailData);
		}

		/// <summary>
		/// Starts invalidation of both caches without awaiting, so it returns before they finish.
		/// </summary>
		public void ClearCachedData()
		{
			trainingPlanCache.InvalidateAllAsync().AsyncCall();
			trainingPlanDetailCache.InvalidateAllAsync().AsyncCall();
		}

		/// <summary>
		/// Explicit interface member, reached only through IHandle. Only workout uploads in the
		/// Success, Pending or Uploading state clear the caches; other states and activity types
		/// are ignored.
		/// </summary>
		void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
		{
			if (message.State != ActivityUploadState.Success &&
			    message.State != ActivityUploadState.Pending &&
			    message.State != ActivityUploadState.Uploading)
			{
				return;
			}

			if (message.ActivityType != ActivityTrainingType.Workout)
			{
				return;
			}

			ClearCachedData();
		}
	}
}
