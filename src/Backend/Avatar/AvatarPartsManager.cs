/*
 * Supplies avatar parts and genders, each cached as one item under a fixed key. Both caches are
 * built without a user, so they are shared across users. They are persisted under "garage", live
 * for two days and are valid for one day, or one minute when AlwaysRefreshFromApi is set. A
 * language change refreshes or invalidates the parts and invalidates the genders. ClearAsync
 * deletes both.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Avatar.CacheItemProvider;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Translation;
using PeldaRia.Logging;

namespace Sydenor.Backend.Avatar
{
	//manage avatar 3d models data
	public class AvatarPartsManager : EventAggregatorSubscriber, IAvatarPartsManager, IHandle<BasicSelectedLanguageChangedMessage>
	{
		//key used for caching and presenting avatar parts
		private const string PartsCacheName = "avatar_parts";
		/// <summary>
		/// Public so that other code can address the single parts entry by the same key.
		/// </summary>
		public const string AllPartsItemId = "all_parts_id";

		//key used for caching and presenting avatar genders
		private const string GandersCacheName = "gender";
		private const string AllGenderItemId = "all_genders";

		private static readonly TimeSpan AssetPartsLifeTime = TimeSpan.FromDays(2);

		private static readonly TimeSpan AssetPartsItemValidityTime =
			AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromDays(1);

		private readonly ISydenorCache<AllAvatarPartsData> partsCache;
		private readonly ISydenorCache<AllAvatarGendersData> gendersCache;

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		public AvatarPartsManager(
			HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider) : base(null, true)
		{
			partsCache = SydenorCacheBuilder<AllAvatarPartsData>
				.GetBuilder(PartsCacheName,
					setup => new AvatarPartsCacheItemProvider(httpRequestManager, currentDateTimeProvider,
						setup))
				.WithoutUser()
				.WithDefaultLifeTime(AssetPartsLifeTime)
				.WithDefaultItemTimeValidity(AssetPartsItemValidityTime)
				.WithoutSizeLimitation()
				.WithoutCleanUpOnStart()
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage")
				.Build();
			
			gendersCache = SydenorCacheBuilder<AllAvatarGendersData>
				.GetBuilder(GandersCacheName,
					setup => new AvatarGenderCacheItemProvider(httpRequestManager, currentDateTimeProvider,
						setup))
				.WithoutUser()
				.WithDefaultLifeTime(AssetPartsLifeTime)
				.WithDefaultItemTimeValidity(AssetPartsItemValidityTime)
				.WithoutSizeLimitation()
				.WithoutCleanUpOnStart()
				.WithPersisting().WithInvalidateDataOnStartUp()
				.WithPersistenceParents("garage")
				.Build();
		}

		public Task<AllAvatarPartsData> GetAllAvailablePartsAsync(CancellationToken ct = default)
		{
			return partsCache.GetAsync(AllPartsItemId, ct);
		}
		public Task<AllAvatarGendersData> GetAllGendersAsync(CancellationToken ct = default)
		{
			return gendersCache.GetAsync(AllGenderItemId, ct);
		}

		/// <summary>
		/// Genders are deleted before parts; a failure stops the second deletion and is only
		/// logged.
		/// </summary>
		public async Task ClearAsync()
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug("Try to clear common avatar parts caches");
			}

			try
			{
				await gendersCache.DeleteAllAsync();
				await partsCache.DeleteAllAsync();

				Log.Info("Common avatar parts caches were cleared");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "common avatar parts caches can not be cleared, cause: " + exception.Message);
			}
		}

		/// <summary>
		/// Async void cannot report errors to the publisher, so the work is delegated to a Task
		/// method that catches everything.
		/// </summary>
		public async void Handle(BasicSelectedLanguageChangedMessage message)
		{
            await LanguageChangedHandling(message);
		}
		private async Task LanguageChangedHandling(BasicSelectedLanguageChangedMessage message)
		{
			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug("Try to invalidate of avatar parts data");
				}

				// When a user is logged in, parts are fetched again at once with a forced refresh.
				// Otherwise they are only marked invalid and reloaded on next access. Genders are
				// invalidated in both cases.
				if (message.UserLogged)
				{
					await partsCache.GetForceRefreshAsync(AllPartsItemId);
				}
				else
				{
					await partsCache.InvalidateAllAsync();
				}

				await gendersCache.InvalidateAllAsync();
				Log.Info("Invalidating of avatar parts data finished");
			}
			catch (Exception exception)
			{
				Log.Warn(exception, "Invalidating of avatar parts data fail, cause: " + exception.Message);
			}
		}
	}
}
