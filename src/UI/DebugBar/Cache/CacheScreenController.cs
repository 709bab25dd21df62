/*
 * Lists every CacheType value as a row on the owning cache screen and clears the matching cache
 * when a row's button is pressed. Awake finds the screen and resolves the managers from the IoC
 * container, and Start builds the row names from the enum, so the array of cache types and the
 * rows share one order. A row index passed to ClearCache therefore picks the same cache type that
 * row shows. Each clear routine calls ClearCachedData or ClearAsync on its manager and then writes
 * an info or warning line to the log.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AR;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Career;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Route;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.DebugBar.Cache
{
	/// <summary>
	/// </summary>
	public class CacheScreenController : AppScreenController
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		CacheScreenBase screen;

		/// <summary>
		/// Filled in Start from Enum.GetValues, sorted by underlying value, and indexed by the row
		/// numbers the screen passes to ClearCache.
		/// </summary>
		CacheType[] cacheItems;

		IUserManager userManager;
		IUserSubscriptionManager userSubscriptionManger;
		RouteManager routeManager;
		WorkoutManager workoutManager;
		IChallengeManager challengeManager;
		ARManager arManager;
		CareerManager careerManager;
		IActivityManager activityManager;
		ITrainingPlanManager trainingPlanManager;
		IAvatarAssetManager avatarAssetManager;
		IAvatarInfoManager avatarInfoManager;
		IAvatarPartsManager avatarPartsManager;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			screen = GetComponent<CacheScreenBase>();

			// Each manager is looked up once here, and the clear routines below read these fields.
			userManager = IoC.Get<IUserManager>();
			userSubscriptionManger = IoC.Get<IUserSubscriptionManager>();
			routeManager = IoC.Get<RouteManager>();
			workoutManager = IoC.Get<WorkoutManager>();
			challengeManager = IoC.Get<IChallengeManager>();
			arManager = IoC.Get<ARManager>();
			careerManager = IoC.Get<CareerManager>();
			activityManager = IoC.Get<IActivityManager>();
			trainingPlanManager = IoC.Get<ITrainingPlanManager>();
			avatarAssetManager = IoC.Get<IAvatarAssetManager>();
			avatarInfoManager = IoC.Get<IAvatarInfoManager>();
			avatarPartsManager = IoC.Get<IAvatarPartsManager>();
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			// The row order comes from this array, so ClearCache can look up a row's cache type by
			// index without a separate mapping.
			cacheItems = (CacheType[])Enum.GetValues(typeof(CacheType));
			List<string> data = new List<string>();
			for (int i = 0; i < cacheItems.Length; i++)
				data.Add(GetNameForCache(cacheItems[i]));

			// The screen receives its own list, a copy of the names built above.
			screen.SetData(new List<string>(data));
		}

		//===============================================================================
		// - PUBLIC METHODS
		//===============================================================================

		/// <summary>
		/// Clears the cache.
		/// </summary>
		/// <param name="index">Index.</param>
		public void ClearCache(int index)
		{
			// A cache type with no case here is ignored, so its button does nothing.
			switch (cacheItems[index])
			{
				case CacheType.Routes: ClearRoutes(); break;
				case CacheType.Workouts: ClearWorkouts(); break;
				case CacheType.Activities: ClearActivities(); break;
				case CacheType.Challenges: ClearChallenges(); break;
				case CacheType.AR: ClearAR(); break;
				case CacheType.User: ClearUser(); break;
				case CacheType.Career: ClearCareer(); break;
				case CacheType.AvatarPartsMetadata: ClearAvatarPartsMetadata(); break;
				case CacheType.AvatarUserData: ClearAvatarUserData(); break;
				case CacheType.AvatarAssets: ClearAvatarAssets(); break;
			}
		}

		/// <summary>
		/// As an async void method, it lets ClearCache return without waiting for the clear to
		/// finish.
		/// </summary>
		async void ClearAvatarAssets()
		{
			await avatarAssetManager.ClearAsync();
		}

		async void ClearAvatarUserData()
		{
			if (avatarInfoManager != null)
			{
				await avatarInfoManager.ClearAsync();
			}
		}

		async void ClearAvatarPartsMetadata()
		{
			await avatarPartsManager.ClearAsync();
		}

		void ClearUser()
		{
			// The subscription cache is cleared only if that manager implements ICachedData.
			if (userSubscriptionManger is ICachedData cachedSubscription)
			{
				cachedSubscription.ClearCachedData();
			}
			// With no registered user manager, a temporary UserManager is built just to run
			// ClearCachedData; otherwise the registered one must be a concrete UserManager for the
			// cast to work.
			if (userManager == null)
			{
				var tmpUserManager = new UserManager(new UserData { Weight = 75f }, true);
				tmpUserManager.ClearCachedData();
			}
			else
			{
				((UserManager) userManager).ClearCachedData();
			}
			AfterCleaningInfo("user");
		}

		void ClearRoutes()
		{
			if (routeManager == null)
			{
				ImpossibleToClearInfo(nameof(ClearRoutes));
				return;
			}
			routeManager.ClearCachedData();
			AfterCleaningInfo("routes");
		}

		void ClearWorkouts()
		{
			// Records whether the training plan cache was cleared, because the success message
			// below depends on it.
			bool newApiFlag = false;
			if (trainingPlanManager is ICachedData trPlanCachedData)
			{
				trPlanCachedData.ClearCachedData();
				newApiFlag = true;
			}
			else
			{
				ImpossibleToClearInfo(nameof(ClearWorkouts));
			}

			if (workoutManager == null)
			{
				ImpossibleToClearInfo(nameof(ClearWorkouts));
				return;
			}
			workoutManager.ClearCachedData();
			// The success line is logged only when both the training plan cache and the workout
			// cache were cleared.
			if (newApiFlag)
				AfterCleaningInfo("workouts");
		}

		void ClearActivities()
		{
			if (activityManager == null)
			{
				ImpossibleToClearInfo(nameof(ClearActivities));
				return;
			}
			activityManager.ClearCachedData();
			AfterCleaningInfo("activities");
		}

		void ClearChallenges()
		{
			if (challengeManager == null)
			{
				ImpossibleToClearInfo(nameof(ClearChallenges));
				return;
			}
			((ChallengeManager) challengeManager).ClearCachedData();
			AfterCleaningInfo("challenges");
		}

		void ClearAR()
		{
			arManager.ClearCachedData();
			AfterCleaningInfo("AR");
		}

		void ClearCareer()
		{
			if (careerManager == null)
			{
				ImpossibleToClearInfo(nameof(ClearCareer));
				return;
			}
			careerManager.ClearCachedData();
			AfterCleaningInfo("career");
		}

		/// <summary>
		/// The row label is the enum member's name, for example "Routes".
		/// </summary>
		string GetNameForCache(CacheType cacheType)
		{
			return cacheType.ToString();
		}

		void ImpossibleToClearInfo(string name)
		{
			log.Warn(name + ": The user belonging cache can be cleared while logged only! " +
				"To remove this type of cache for all users, clear the user cache.");
		}

		void AfterCleaningInfo(string name)
		{
			log.Info("The " + name + " cache should be successfully cleared!");
		}
	}
}
