/*
 * Keeps the current user's feature flags, served from a per-user FeatureDao cache and refreshed
 * from the API through CacheSyncOne at most once per SyncSpan. RefreshAsync is the refresh entry
 * point; it skips work while a request is running, while the cache is fresh, or while the retry
 * backoff says to wait. Fetched sets are saved and announced with FeatureFlagsChangedMessage only
 * when their hash changes. SetUserId swaps the DAO, cancels any request for the previous user and
 * marks the cache expired so the next refresh fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Feature
{
    [UsedImplicitly]
    public class FeatureManager : IRefreshable, IDisposable, IFeatureManager
    {
        public const int UserNotLoggedIn = -1;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// AppConfig.AlwaysRefreshFromApi shortens the refresh interval from one hour to one
        /// minute.
        /// </summary>
        private static readonly TimeSpan SyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

        private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7);

        /// <summary>
        /// The load lambda reads the dao field on every call, so after SetUserId it loads the new
        /// user's stored flags.
        /// </summary>
        private readonly CacheSyncOne<IEnumerable<FeatureFlag>> cacheSync;

        private readonly IEventAggregator messenger;
        private readonly HttpRequestManager requestManager;

        private int userId;
        private FeatureDao dao;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Volatile because it is set and cleared on whatever thread the API continuation runs on
        /// and is read by RefreshAsync.
        /// </summary>
        private volatile bool requestInProgress;

        /// <summary>
        /// Hash of lastFlags, compared with new results so that an unchanged set is neither saved
        /// nor published.
        /// </summary>
        private int lastFlagsHash;
        private SortedSet<FeatureFlag> lastFlags;

        public FeatureManager(IEventAggregator eventAggregator = null, HttpRequestManager requestManager = null)
        {
            messenger = eventAggregator ?? IoC.Get<IEventAggregator>();
            this.requestManager = requestManager ?? IoC.Get<HttpRequestManager>();
            cacheSync = new CacheSyncOne<IEnumerable<FeatureFlag>>(() => dao.LoadFlags(), GetFeaturesFromApi, SyncSpan);

            // this.userId starts at 0, so this first call always goes through and loads the
            // anonymous user's stored flags into lastFlags.
            SetUserId(UserNotLoggedIn);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            DisposeToken();

            IsDisposed = true;
        }

        async Task IRefreshable.RefreshAsync()
        {
            CheckDisposed();

            if (requestInProgress)
                return;

            if (!cacheSync.IsExpired())
                return;

            if (!userRefreshCheck.CheckRetry())
                return;

            IEnumerable<FeatureFlag> flags = await cacheSync.GetFreshAsync();
            // A failed fetch returns null, so the backoff is reset only after a success.
            if (flags != null)
                userRefreshCheck.Reset();
        }

        public bool IsDisposed { get; private set; }

        public IEnumerable<FeatureFlag> GetFlags()
        {
            CheckDisposed();

            // A configured AppConfig.FeatureFlags list overrides both the cache and the API.
            return AppConfig.FeatureFlags ??
                   cacheSync.Get();
        }

        public bool Contains(FeatureFlag flag)
        {
            return GetFlags().Contains(flag);
        }

        public bool HasFlag(FeatureFlag flag)
        {
            return GetFlags().Contains(flag);
        }

        public void SetUserId(int userId)
        {
            CheckDisposed();

            if (this.userId == userId)
                return;

            this.userId = userId;

            dao = new FeatureDao(userId);
            if (userId == UserNotLoggedIn)
            {
                lastFlags = new SortedSet<FeatureFlag>(dao.LoadFlags());
                lastFlagsHash = lastFlags.GetEnumerableHashCode();
            }
            else
            {
                // On login, the user's stored flags are merged with the flags held so far, then
                // saved and published with force set, even if the hash matches.
                List<FeatureFlag> flagsToSave = dao.LoadFlags();
                flagsToSave.AddRange(lastFlags);
                TrySaveAndPublish(new SortedSet<FeatureFlag>(flagsToSave), true);
            }

            // A request still running for the previous user is cancelled through its token.
            DisposeToken();

            tokenSource = new CancellationTokenSource();

            cacheSync.SetExpired();
            userRefreshCheck.Reset();
        }

        private async Task<IEnumerable<FeatureFlag>> GetFeaturesFromApi()
        {
            requestInProgress = true;
            IEnumerable<FeatureFlag> result = await DoGetFeaturesFromApi()
                .ConfigureAwait(false);
            requestInProgress = false;
            return result;
        }

        private async Task<IEnumerable<FeatureFlag>> DoGetFeaturesFromApi()
        {
            // Captured before the await. If SetUserId swaps the DAO meanwhile, the result is saved
            // for the user who asked for it, without touching lastFlags or publishing.
            FeatureDao localDao = dao;
            SortedSet<FeatureFlag> resultSet;
            try
            {
                FeatureApiGatewayOperation operation = new FeatureApiGatewayOperation(userId, tokenSource.Token);
                resultSet = await operation
                    .SendAsync(requestManager, QueueId.ServiceRequests)
                    .ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Any error becomes null, which RefreshAsync treats as a failed fetch.
                return null;
            }

            if (localDao != dao)
            {
                localDao.SaveFlags(resultSet);
                return resultSet;
            }

            TrySaveAndPublish(resultSet);
            return resultSet;
        }

        private void DisposeToken()
        {
            if (tokenSource == null)
                return;
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(FeatureManager));
        }

        private void TrySaveAndPublish(SortedSet<FeatureFlag> flags, bool force = false)
        {
            int hashChecksum = flags.GetEnumerableHashCode();
            if (lastFlagsHash == hashChecksum && !force)
                return;

            Log.Info($"UserId: {userId}; FeatureFlags: {string.Join(",", flags)}");

            dao.SaveFlags(flags);
            // Both sets are copied, so listeners get snapshots that later changes to lastFlags or
            // to the caller's set do not affect.
            messenger.PublishOnCurrentThread(new FeatureFlagsChangedMessage(new SortedSet<FeatureFlag>(lastFlags), new SortedSet<FeatureFlag>(flags)));

            lastFlagsHash = hashChecksum;
            lastFlags = flags;
        }
    }
}
