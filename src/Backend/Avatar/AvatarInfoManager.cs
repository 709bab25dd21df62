/*
 * Serves a user's avatar data from six caches: the current setup, all presets, the user's presets,
 * categories, category types and per-category parts. Each cache is filled by its own item provider
 * over the shared HttpRequestManager. Reads go straight to a cache, under a fixed key or a key the
 * caller gives. Writes first send an API operation on the service request queue. They then either
 * store the returned setup in the setup cache or force that cache to refresh. Language, avatar
 * gender and career level messages each invalidate a different set of caches, and ClearAsync
 * deletes all six.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Translation;
using PeldaRia.Logging;

namespace Sydenor.Backend.Avatar
{
	public class AvatarInfoManager : EventAggregatorSubscriber, IAvatarInfoManager,
		IHandle<SelectedLanguageChangedMessage>, IHandle<AvatarGenderChangedMessage>,
		IHandle<CareerLevelChangedMessage>
	{
		//key used as persistence parent for caching categories and categories types
		private const string GarageCategoriesCachesName = "avatar_parts_categories";
		
		//key used for caching and presenting user avatar setup
		private const string UserAvatarSetupCacheName = "user_avatar_setup";
		
		//key used for caching of available presets
		private const string AllAvatarPresetsCacheName = "all_presets";
		
		//key used for caching of available user presets
		private const string UserAvatarPresetsCacheName = "user_presets";
		
		//key used for caching of categorized parts for user
		private const string UserCategoryPartsCacheName = "user_category_parts";
		
		//key used for caching of available categories
		private const string CategoriesCacheName = "categories";
		
		//key used for caching of available categories types
		private const string CategoryTypesCacheName = "category_types";
		
		//Setups lifetime
		private static readonly TimeSpan AvatarUserSetupLifeTime = TimeSpan.FromHours(1);
		
		//timelimit after setup refresh cat be performed
		private static readonly TimeSpan AvatarUserSetupValidityTime =
			AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(1);

		/// <summary>
		/// Keyed by FirebaseUid, so this one cache answers both for the current user and for any
		/// uid passed to GetAnyUserAvatarSetup(Async).
		/// </summary>
		private readonly ISydenorCache<UserAvatarSetup> currentUserAvatarSetupCache;
		private readonly ISydenorCache<AllAvatarPresetsData> avatarPresetsCache;
		private readonly ISydenorCache<UserAvatarPresetsData> userPresetsCache;
		private readonly ISydenorCache<AvatarCategoryTypesData> avatarCategoryTypesCache;
		private readonly ISydenorCache<AvatarCategoriesData> avatarCategoriesCache;
		private readonly ISydenorCache<AvatarUserCategoryPartsData> avatarCategoryPartsCache;
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		/// <summary>
		/// All write operations are sent through this manager on QueueId.ServiceRequests, and every
		/// cache provider is given the same instance.
		/// </summary>
		private readonly HttpRequestManager requestManager;

		private static readonly ILogger Log = SydenorLogger.GetLogger();


		public AvatarInfoManager(HttpRequestManager requestManager,
			IOAuthTokenProvider oAuthTokenProvider,
			ICurrentDateTimeProvider currentDateTimeProvider,
			int userId) : base(null, true)
		{
			this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
			this.oAuthTokenProvider = oAuthTokenProvider ?? throw new ArgumentNullException(nameof(oAuthTokenProvider));
			// Every cache here takes its lifetime and validity from the constants above. With
			// AlwaysRefreshFromApi set, an item is valid for 1 minute but lives for 1 hour;
			// otherwise both are 1 hour. This cache is scoped to userId and persisted under
			// "garage". It is not cleaned up on start, but its data is invalidated on start-up.
			currentUserAvatarSetupCache = SydenorCacheBuilder<UserAvatarSetup>.GetBuilder(
					UserAvatarSetupCacheName,
					setup => new UserAvatarSetupCacheItemProvider(requestManager, currentDateTimeProvider, setup))
				.WithUserId(userId)
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithoutSizeLimitation()
				.WithoutCleanUpOnStart()
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage")
				.Build();

			// No user id is set, so the full preset list is shared across users; unlike the setup
			// cache it is cleaned up on start.
			avatarPresetsCache = SydenorCacheBuilder<AllAvatarPresetsData>.GetBuilder(
					AllAvatarPresetsCacheName,
					setup => new AvatarPresetsCacheItemProvider(requestManager, currentDateTimeProvider, setup))
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithoutSizeLimitation()
				.WithCleanUpOnStart()
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage")
				.Build();

			// Scoped to userId, because it holds only the preset ids this user may use.
			userPresetsCache = SydenorCacheBuilder<UserAvatarPresetsData>.GetBuilder(
					UserAvatarPresetsCacheName,
					setup => new UserAvatarPresetsCacheItemProvider(requestManager, currentDateTimeProvider, setup))
				.WithUserId(userId)
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithoutSizeLimitation()
				.WithCleanUpOnStart()
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage")
				.Build();

			// Category types and categories share the two-level persistence parent ("garage",
			// GarageCategoriesCachesName), and neither sets a user id.
			avatarCategoryTypesCache = SydenorCacheBuilder<AvatarCategoryTypesData>.GetBuilder(CategoryTypesCacheName,
					setup => new AvatarCategoryTypesCacheItemProvider(requestManager,
						currentDateTimeProvider, setup))
				.WithoutSizeLimitation()
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage", GarageCategoriesCachesName)
				.Build();
			avatarCategoriesCache = SydenorCacheBuilder<AvatarCategoriesData>.GetBuilder(CategoriesCacheName,
					setup => new AvatarCategoryCacheItemProvider(requestManager,
						currentDateTimeProvider, setup))
				.WithoutSizeLimitation()
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage", GarageCategoriesCachesName)
				.Build();

			// Unlike the other five caches, this one is not persisted; its items are keyed by the
			// category id passed to GetUserAvatarCategoryPartsAsync.
			avatarCategoryPartsCache = SydenorCacheBuilder<AvatarUserCategoryPartsData>.GetBuilder(UserCategoryPartsCacheName,
					setup => new AvatarCategoryPartsCacheItemProvider(requestManager,
						currentDateTimeProvider, setup))
				.WithoutSizeLimitation()
				.WithDefaultLifeTime(AvatarUserSetupLifeTime)
				.WithDefaultItemTimeValidity(AvatarUserSetupValidityTime)
				.WithoutPersisting()
				.Build();
		}

		public async Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default)
		{
			// The key is read from the token provider at call time, so a change of signed-in uid
			// changes which entry is returned.
			return await currentUserAvatarSetupCache.GetAsync(oAuthTokenProvider.FirebaseUid, ct);
		}

		public UserAvatarSetup GetCurrentUserAvatarSetup()
		{
			return currentUserAvatarSetupCache.Get(oAuthTokenProvider.FirebaseUid);
		}

		public async Task<UserAvatarSetup> GetAnyUserAvatarSetupAsync(string firebaseUid, CancellationToken ct = default)
		{
			return await currentUserAvatarSetupCache.GetAsync(firebaseUid, ct);
		}

		public UserAvatarSetup GetAnyUserAvatarSetup(string firebaseUid)
		{
			return currentUserAvatarSetupCache.Get(firebaseUid);
		}

		public async Task<UserAvatarSetup> SetCurrentAvatarSetupAsync(UserAvatarSetup setup,
			CancellationToken ct = default)
		{
			try
			{
				// The API returns the setup as saved, and that returned object, not the input
				// setup, is what gets cached and returned.
				UserAvatarSetup result = await new SetUserAvatarSetupApiOperation(setup, ct).SendAsync(
					requestManager, QueueId.ServiceRequests);
				await currentUserAvatarSetupCache.AddOrUpdateAsync(oAuthTokenProvider.FirebaseUid, result, ct);
				return result;
			}
			catch (Exception exception)
			{
				// Any failure, including cancellation, ends up here. The setup cache is
				// force-refreshed and the original exception is then rethrown with its stack. If
				// the refresh itself throws, that exception propagates instead.
				Log.Warn(exception, "Can not save user avatar setup, try to refresh model" + exception.Message);
				await currentUserAvatarSetupCache.GetForceRefreshAsync(oAuthTokenProvider.FirebaseUid, ct);
				throw;
			}
		}

		public async Task<UserAvatarSetup> SetUserAvatarPresetAsync(string presetId, string colorAsHex, CancellationToken ct = default)
		{
			// This operation reports only success or failure. On success the setup is reloaded
			// with a forced refresh, since no setup comes back from the call.
			if (await new SetUserPresetApiOperation(presetId, colorAsHex).SendAsync(
				    requestManager, QueueId.ServiceRequests))
			{

				return await currentUserAvatarSetupCache.GetForceRefreshAsync(oAuthTokenProvider.FirebaseUid, ct);
			}
			else
			{
				// A false result leaves the cache untouched and surfaces as ArgumentException.
				throw new ArgumentException("Preset with id: " + presetId
				                            + " can not be set, probably is not available for current user or not exists");  
			}
		}

		private async Task<AllAvatarPresetsData> GetAllAvatarPresetsAsync(CancellationToken ct = default)
		{
			// Each preset cache holds a single item under a fixed key, so the whole list is one
			// cache entry.
			return await avatarPresetsCache.GetAsync("all_user_avatar_presets", ct);
		}

		private async Task<UserAvatarPresetsData> GetUserAvatarPresetsAsync(CancellationToken ct = default)
		{
			return await userPresetsCache.GetAsync("user_avatar_presets", ct);
		}

		public async Task<List<AvatarPresetData>> GetAvatarPresetsAsync(bool onlyAvailableToUser = false, CancellationToken ct = default)
		{
			AllAvatarPresetsData allPresets = await GetAllAvatarPresetsAsync(ct);
			// Cancellation seen after the first fetch returns null instead of throwing, so callers
			// must handle null. Cancellation during the second fetch is left to that call.
			if (ct.IsCancellationRequested)
			{
				return null;
			}
			if (onlyAvailableToUser)
			{
				UserAvatarPresetsData userPresets = await GetUserAvatarPresetsAsync(ct);
				// Filters the full list by the user's preset ids and keeps the order of the full
				// list. For example, all presets [A, B, C] with user ids [C, A] gives [A, C].
				return allPresets.Presets.Where(x => userPresets.Presets.Contains(x.Id)).ToList();
			}
			else
			{
				// No new list is built here, unlike the filtered branch above.
				return allPresets.Presets;
			}
		}

		public async Task<UserAvatarSetup> SetUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default)
		{
			// This path has no catch, so a failed API call propagates and leaves the cached setup
			// as it was.
			UserAvatarSetup result = await new SetUserAvatarPartApiOperation(partId, colorHex, ct).SendAsync(
				requestManager, QueueId.ServiceRequests);

			await currentUserAvatarSetupCache.AddOrUpdateAsync(oAuthTokenProvider.FirebaseUid, result, ct);
			return result;
		}

		public async Task<UserAvatarSetup> UpdateUserAvatarPartAsync(string partId, string colorHex, CancellationToken ct = default)
		{
			// On success the cached setup is patched in place through the update delegate instead
			// of being fetched again.
			if (await new UpdateUserAvatarPartApiOperation(partId, colorHex, ct).SendAsync(
				requestManager, QueueId.ServiceRequests))
			{
				return await currentUserAvatarSetupCache.AddOrUpdateAsync(oAuthTokenProvider.FirebaseUid,
					setup =>
					{
						// Only the first part with a matching Id gets the new color. If none
						// matches, the setup is stored back unchanged.
						AvatarPart part = setup.Parts.FirstOrDefault(i => i.Id == partId);
						if (!(part is null))
						{
							part.Color = colorHex;
						}

						return Task.FromResult(setup);
					}, ct);
			}
			else
			{
				throw new ArgumentException("Update Part with id: "
				                            + partId
				                            + " is not possible");
			}
		}

		public async Task<IEnumerable<AvatarCategoryData>> GetAllAvatarCategoryAsync(CancellationToken ct = default)
		{
			// The null-conditional returns null when the cache yields no data, rather than
			// throwing. GetAvatarCategoryTypesAsync below does the same.
			return (await avatarCategoriesCache.GetAsync("all_avatar_categories", ct))?.Categories;
		}


		public async Task<IEnumerable<AvatarCategoryTypeData>> GetAvatarCategoryTypesAsync(CancellationToken ct = default)
		{
			return (await avatarCategoryTypesCache.GetAsync("all_avatar_category_types", ct))?.Types;
		}

		public async Task ClearAsync()
		{
			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Try to clear of all user avatar caches");
				}

				// Caches are deleted in sequence, so a failure stops the remaining deletions. The
				// exception is logged and not rethrown, so callers cannot tell that clearing was
				// incomplete.
				await currentUserAvatarSetupCache.DeleteAllAsync();
				await avatarPresetsCache.DeleteAllAsync();
				await userPresetsCache.DeleteAllAsync();
				await avatarCategoryTypesCache.DeleteAllAsync();
				await avatarCategoriesCache.DeleteAllAsync();
				await avatarCategoryPartsCache.DeleteAllAsync();

				Log.Info("All user avatar caches were cleared");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "All user avatar caches can not be cleared, cause: " + exception.Message);
			}
		}

		public async Task<AvatarUserCategoryPartsData> GetUserAvatarCategoryPartsAsync(string categoryId, CancellationToken ct = default)
		{
			return await avatarCategoryPartsCache.GetAsync(categoryId, ct);
		}

		/// <summary>
		/// An async void handler has no caller to receive errors, so every exception is caught and
		/// logged here. A language change invalidates presets, category types and categories. The
		/// setup, the user presets and the category parts are left as they are.
		/// </summary>
		public async void Handle(SelectedLanguageChangedMessage message)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Try to invalidate of user's avatar data cache");
			}

			try
			{
				await avatarPresetsCache.InvalidateAllAsync();
				await avatarCategoryTypesCache.InvalidateAllAsync();
				await avatarCategoriesCache.InvalidateAllAsync();

				Log.Info("Invalidating of user's avatar data finished");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "Invalidating of user's avatar data fail, cause: " + exception.Message);
			}
        }
		/// <summary>
		/// A gender change invalidates only the per-category parts; the setup and the presets are
		/// kept.
		/// </summary>
		public async void Handle(AvatarGenderChangedMessage message)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Try to invalidate of user's avatar data cache");
			}

			try
			{
				await avatarCategoryPartsCache.InvalidateAllAsync();

				Log.Info("Invalidating of user's avatar data finished");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "Invalidating of user's avatar data fail, cause: " + exception.Message);
			}
        }

		/// <summary>
		/// A career level change invalidates all presets, category parts, user presets and the
		/// current setup. Categories and category types are kept.
		/// </summary>
		public async void Handle(CareerLevelChangedMessage message)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Try to invalidate of user's avatar data cache");
			}

			try
			{
				await avatarPresetsCache.InvalidateAllAsync();
				await avatarCategoryPartsCache.InvalidateAllAsync();
				await userPresetsCache.InvalidateAllAsync();
				await currentUserAvatarSetupCache.InvalidateAllAsync();

				Log.Info("Invalidating of user's avatar data finished");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "Invalidating of user's avatar data fail, cause: " + exception.Message);
			}
        }
	}
}
