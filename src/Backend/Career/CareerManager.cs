using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Utils;
using PeldaRia.Maths;

namespace Sydenor.Backend.Career
{
    public class CareerManager : EventAggregatorSubscriber, ICachedData, IDataEditable<CareerInfoData>, IHandle<ActivityUploadStatusMessage>, IUserMandatoryDataLoader, IRefreshable
    {
        private static readonly TimeSpan CareerLevelsRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromMinutes(1) : TimeSpan.FromDays(1);
        private static readonly TimeSpan CareerInfoRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromSeconds(30) : TimeSpan.FromMinutes(20);
        private static readonly TimeSpan CareerAchievementsRefreshSpan = AppConfig.AlwaysSchedule ? TimeSpan.FromSeconds(30) : TimeSpan.FromMinutes(20);
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public TimeSpan CacheRefreshDisabledLong { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan CacheRefreshDisabledShort { get; set; } = TimeSpan.FromSeconds(5);

        private const int RefreshRepeatSeconds = 10;

        private readonly CareerDao careerDao;

        private readonly HttpRequestManager requestManager;
        private readonly IOAuthTokenProvider tokenProvider;

        private List<CareerLevelData> levels;
        private List<CareerMainLevelData> mainLevels;
        private List<int> mainLevelSublevelsMapping;
        private readonly Dictionary<object, DateTime> careerInfoRefreshDisabledOn = new Dictionary<object, DateTime>();
        private readonly HashSet<CareerTrainingSession> managedSessions = new HashSet<CareerTrainingSession>();
        
        private CareerInfoData infoInternal;
        private CareerHistogramData histogram;
        private List<CareerAchievementData> achievements;

        private readonly SchedulePolicyAsync careerScheduler;

        internal CacheSyncOne<List<CareerLevelData>> CareerLevelsCacheSync { get; }
        internal CacheSyncOne<CareerInfoData> CareerInfoCacheSync { get; }
        internal CacheSyncOne<List<CareerAchievementData>> CareerAchievementsCacheSync { get; }
        internal CacheSyncOne<CareerHistogramData> CareerHistogramCacheSync { get; }

        public CareerManager
        (
            int userId,
            HttpRequestManager requestManager = null,
            IOAuthTokenProvider tokenProvider = null
        )
        {
            this.requestManager = requestManager ?? IoC.Get<HttpRequestManager>();
            this.tokenProvider = tokenProvider ?? IoC.Get<IOAuthTokenProvider>();

            careerDao = new CareerDao(userId);

            CareerLevelsCacheSync  = new CacheSyncOne<List<CareerLevelData>>(GetCareerLevelsInternal, RefreshCareerLevels, CareerLevelsRefreshSpan);
            CareerInfoCacheSync = new CacheSyncOne<CareerInfoData>(GetCareerInfoInternal, RefreshCareerInfo, CareerInfoRefreshSpan);
            CareerAchievementsCacheSync = new CacheSyncOne<List<CareerAchievementData>>(GetCareerAchievementsInternal, RefreshCareerAchievements, CareerAchievementsRefreshSpan);
            // The histogram uses the levels refresh span, not its own.
            CareerHistogramCacheSync = new CacheSyncOne<CareerHistogramData>(GetCareerHistogramInternal, RefreshCareerHistogram, CareerLevelsRefreshSpan);

            Init();

            careerScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(RefreshRepeatSeconds, TryRefreshCareerCaches);
        }

        public bool IsSessionActive => managedSessions.Count > 0;

        public CareerTrainingSession CreateSession()
        {
            var careerStatus = new CareerManagerCareerStatus(this);
            var session = new CareerTrainingSession(careerStatus);

            session.CareerLevelChanged += OnCareerLevelChanged;
            session.AchievementCompleted += OnAchievementCompleted;

            managedSessions.Add(session);

            return session;
        }

        public bool SaveSession(CareerTrainingSession session)
        {
            if (!managedSessions.Contains(session))
            {
                return false;
            }
            // Writes the merged info and achievements while the session is still registered,
            // because the merge reads managedSessions. Clearing the session first would drop its
            // points from what is saved.
            SaveInternal(GetCareerInfo());
            SaveInternal(GetCareerAchievements());
            ClearSession(session);
            return true;
        }

        public bool DeleteSession(CareerTrainingSession session)
        {
            if (!managedSessions.Contains(session))
            {
                return false;
            }
            ClearSession(session);
            return true;
        }

        /// <summary>
        /// Gets the current main level, which the rider is at.
        /// </summary>
        /// <param name="mainLevelIndex">gives the gets the current main level, which the rider is at.</param>
        /// <returns>the level from cache</returns>
        public CareerMainLevelData FindCurrentMainLevel(out int mainLevelIndex)
        {
            var currentLevel = FindLevelByPoints(GetCurrentCareerPoints(), out var subLevelIndex);
            mainLevelIndex = GetMainLevelIndex(subLevelIndex);
            if (currentLevel == null)
            {
                return null;
            }
            if (mainLevelIndex == -1 || mainLevelIndex > mainLevels.Count - 1)
            {
                return null;
            }
            // mainLevels is indexed without a null check here; it is set by ParseCareerLevelTree
            // during Init.
            return mainLevels[mainLevelIndex];
        }

        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                var info = GetCareerInfo();
                // Fresh data is fetched only when the cache is empty. Levels and achievements are
                // fetched again on null or an empty list as well.
                if (info == null)
                {
                    await GetFreshCareerInfoAsync();
                }
                ct.ThrowIfCancellationRequested();
                var freshLevels = GetCareerLevels();
                if (freshLevels == null || freshLevels.Count == 0)
                {
                    await GetFreshCareerLevelsAsync();
                }
                ct.ThrowIfCancellationRequested();
                var freshAchievements = GetCareerAchievements();
                if (freshAchievements == null || freshAchievements.Count == 0)
                {
                    await GetFreshCareerAchievementsAsync();
                }
                return true;
            }
            catch (OperationCanceledException e)
            {
                Log.Info(e, "Mandatory data cannot be loaded, cause operation was canceled!");
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, $"Mandatory data cannot be loaded, cause: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Achievements are not required here, although MandatoryDataInit loads them.
        /// </summary>
        public bool MandatoryDataReady => GetCareerInfo() != null && GetCareerLevels() != null;

        private int UserId => careerDao.UserId;

        /// <summary>
        /// Gets the cached career information's data and returns a copy of it.
        /// </summary>
        /// <returns>the copied data</returns>
        public CareerInfoData GetCareerInfo()
        {
            // While a session is active, the in-memory value is read directly so that CacheSyncOne
            // cannot start a refresh that would replace data the session is building on.
            var info = IsSessionActive ? GetCareerInfoInternal() : CareerInfoCacheSync.Get();
            if (info == null)
            {
                return null;
            }
            // Returns a copy with session progress merged in. Callers may change the result
            // without touching the cache.
            return TryIncludeSessionChanges(info.DeepCopy(), managedSessions);
        }

        /// <summary>
        /// Returns fresh (current) informaiton about the career.
        /// </summary>
        /// <returns>The fresh information</returns>
        public async Task<CareerInfoData> GetFreshCareerInfoAsync()
        {
            CareerInfoCacheSync.SetExpired();
            return await CareerInfoCacheSync
                    .GetFreshAsync()
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the cached career histogram's data.
        /// </summary>
        /// <returns>the cached data</returns>
        public CareerHistogramData GetCareerHistogram()
        {
            return IsSessionActive ?
                GetCareerHistogramInternal() : CareerHistogramCacheSync.Get();
        }

        /// <summary>
        /// Returns fresh (current) histogram data.
        /// </summary>
        /// <returns>The fresh histogram data</returns>
        public async Task<CareerHistogramData> GetFreshCareerHistogramAsync()
        {
            CareerHistogramCacheSync.SetExpired();
            return await CareerHistogramCacheSync
                    .GetFreshAsync()
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets overall percentile of the current career points.
        /// </summary>
        /// <returns>The percentile of the current level</returns>
        public int GetCurrentLevelPercentile()
        {
            var careerInfo = GetCareerInfo();
            var histogramData = GetCareerHistogram();
            if (careerInfo == null || histogramData == null)
            {
                return -1;
            }
            return CalculateCareerPointsPercentile(careerInfo.CareerPointsOverall, histogramData.Percentiles);
        }

        /// <summary>
        /// Gets overall distribution of all levels.
        /// </summary>
        /// <returns>The distribution of the levels up to the last level reached by any rider</returns>
        public float[] GetCareerLevelsDistribution()
        {
            var histogramData = GetCareerHistogram();
            if (histogramData == null || histogramData.Levels == null || histogramData.Levels.Count == 0)
            {
                return null;
            }

            // Trailing zero counts are cut off, so the distribution ends at the highest level
            // reached by any rider. If every count is 0, FindLastIndex gives -1 and the result is
            // empty.
            var lastActiveLevel = histogramData.Levels.FindLastIndex(d => d != 0);

            return histogramData.Levels
                .Take(lastActiveLevel + 1)
                .Select(d => (float) d)
                .ToArray();
        }

        /// <summary>
        /// Gets the cached career levels.
        /// </summary>
        /// <returns>the cached data</returns>
        public IReadOnlyList<CareerLevelData> GetCareerLevels()
        {
            return GetCareerLevelsList();
        }

        /// <summary>
        /// Returns fresh (current) career levels.
        /// </summary>
        /// <returns>The fresh career levels</returns>
        public async Task<IReadOnlyList<CareerLevelData>> GetFreshCareerLevelsAsync()
        {
            CareerLevelsCacheSync.SetExpired();
            return await CareerLevelsCacheSync.GetFreshAsync();
        }

        /// <summary>
        /// Gets the cached career achievements and returns a copy of it.
        /// </summary>
        /// <returns>the copied data</returns>
        public List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null)
        {
            var achievementsSource = IsSessionActive
                ? GetCareerAchievementsInternal() : CareerAchievementsCacheSync.Get();
            if (achievementsSource == null)
            {
                return null;
            }
            // The source list is deep-copied before session progress is merged, so the merge never
            // writes into the cached list.
            var achievements = TryIncludeSessionChanges(achievementsSource.DeepCopy(), managedSessions);
            return filter == null ? achievements : achievements.Where(filter).ToList();
        }

        /// <summary>
        /// Gets the previous achievement.
        /// </summary>
        /// <param name="achievement">Current achievement</param>
        /// <returns>The previous achievement</returns>
        public CareerAchievementData GetPreviousAchievement(CareerAchievementData achievement)
        {
            var achievements = GetCareerAchievements();

            if (achievements == null || achievement == null || achievement.PreviousAchievementId == null)
            {
                return null;
            }
            return achievements.Find(a => a.Id.Equals(achievement.PreviousAchievementId));
        }

        /// <summary>
        /// Gets the next achievement.
        /// </summary>
        /// <param name="achievement">Current achievement</param>
        /// <returns>The next achievement</returns>
        public CareerAchievementData GetNextAchievement(CareerAchievementData achievement)
        {
            var achievements = GetCareerAchievements();

            if (achievement == null || achievements == null)
            {
                return null;
            }
            return achievements.Find(a => a.PreviousAchievementId != null && a.PreviousAchievementId.Equals(achievement.Id));
        }

        /// <summary>
        /// Returns fresh (current) career achievements.
        /// </summary>
        /// <returns>The fresh career achievements</returns>
        public async Task<IReadOnlyList<CareerAchievementData>> GetFreshCareerAchievementsAsync()
        {
            CareerAchievementsCacheSync.SetExpired();
            return await CareerAchievementsCacheSync.GetFreshAsync();
        }

        /// <summary>
        /// Gets the main levels of the tree.
        /// </summary>
        /// <returns>the cached data</returns>
        public IReadOnlyList<CareerMainLevelData> GetMainLevels()
        {
            return mainLevels;
        }
        /// <summary>
        /// Gets the current level, which the rider is at. This method is heavy so be aware of the usage.
        /// </summary>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetCurrentLevel()
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out _);
        }

        /// <summary>
        /// Gets the current level, which the rider is at. This method is heavy so be aware of the usage.
        /// </summary>
        /// <param name="levelIndex">gives the index of the level</param>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetCurrentLevel(out int levelIndex)
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out levelIndex);
        }

        /// <summary>
        /// Gets the current level, which the rider is at. This method is heavy so be aware of the usage.
        /// </summary>
        /// <param name="mainLevelIndex">gives the main level index, in which the current level is placed</param>
        /// <param name="sublevelIndex">gives the index of the level</param>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetCurrentLevel(out int mainLevelIndex, out int sublevelIndex)
        {
            return FindLevelByPoints(GetCurrentCareerPoints(), out mainLevelIndex, out sublevelIndex);
        }

        /// <summary>
        /// Gets the current level, which the rider is at the projected points by parameter. This method is heavy so be aware of the usage.
        /// </summary>
        /// <param name="points">count of points</param>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetLevelByPoints(int points)
        {
            return FindLevelByPoints(points, out _);
        }

        /// <summary>
        /// Gets the current level, which the rider is at the projected points by parameter. This method is heavy so be aware of the usage.
        /// </summary>
        /// <param name="points">count of points</param>
        /// <param name="levelIndex">gives the index of the current level level</param>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetLevelByPoints(int points, out int levelIndex)
        {
            return FindLevelByPoints(points, out levelIndex);
        }

        /// <summary>
        /// Gets the current level, which the rider is at the projected points by parameter. This method is heavy so be aware of the usage.
        /// </summary>
        /// <param name="points">count of points</param>
        /// <param name="mainLevelIndex">gives the main level index, in which the current level is placed</param>
        /// <param name="sublevelIndex">gives the index of the current level</param>
        /// <returns>the level from cache</returns>
        public CareerLevelData GetLevelByPoints(int points, out int mainLevelIndex, out int sublevelIndex)
        {
            return FindLevelByPoints(points, out mainLevelIndex, out sublevelIndex);
        }

        /// <summary>
        /// Gets the current main level, which the rider is at.
        /// </summary>
        /// <returns>the level from cache</returns>
        public CareerMainLevelData GetCurrentMainLevel()
        {
            return FindCurrentMainLevel(out _);
        }

        /// <summary>
        /// Gets the current main level, which the rider is at.
        /// </summary>
        /// <param name="mainLevelIndex">gives the gets the current main level, which the rider is at.</param>
        /// <returns>the level from cache</returns>
        public CareerMainLevelData GetCurrentMainLevel(out int mainLevelIndex)
        {
            return FindCurrentMainLevel(out mainLevelIndex);
        }

        /// <summary>
        /// Gets the level, which the rider wants to reach. This method is heavy so be aware of the usage.
        /// If the rider is at the highest level and there is no next level, the null will be returned.
        /// </summary>
        /// <returns>the level from cache, but null if the rider is at the highest level</returns>
        public CareerLevelData GetNextLevel()
        {
            return FindNextLevelByPoints(GetCurrentCareerPoints(), out _);
        }

        /// <summary>
        /// Gets the level, which the rider wants to reach. This method is heavy so be aware of the usage.
        /// If the rider is at the highest level and there is no next level, the null will be returned.
        /// </summary>
        /// <param name="nextLevelIndex">gives the index of the level which is the next level</param>
        /// <returns>the level from cache, but null if the rider is at the highest level</returns>
        public CareerLevelData GetNextLevel(out int nextLevelIndex)
        {
            return FindNextLevelByPoints(GetCurrentCareerPoints(), out nextLevelIndex);
        }

        /// <summary>
        /// Gets the level, which the rider wants to reach by point. This method is heavy so be aware of the usage.
        /// If the rider is at the highest level and there is no next level, the null will be returned.
        /// </summary>
        /// <param name="points">points to find the next level</param>
        /// <returns>the level from cache, but null if the rider is at the highest level</returns>
        public CareerLevelData GetNextLevelByPoints(int points)
        {
            return FindNextLevelByPoints(points, out _);
        }

        /// <summary>
        /// Gets the next main level, which the rider wants to reach.
        /// If the rider is at the highest main level and there is no next main level, the null will be returned.
        /// </summary>
        /// <returns>the main level from cache, but null if the rider is at the highest main level</returns>
        public CareerMainLevelData GetNextMainLevel()
        {
            var currentLevel = FindLevelByPoints(GetCurrentCareerPoints(), out var currentLevelIndex);
            if (currentLevel == null)
            {
                return null;
            }
            var mainLevelIndex = GetMainLevelIndex(currentLevelIndex);
            //last main level
            if (mainLevelIndex >= mainLevels.Count - 1)
            {
                return null;
            }
            return mainLevels[++mainLevelIndex];
        }

        /// <summary>
        /// Gets the level history by level identifier.
        /// </summary>
        /// <param name="levelId">takes level identifier, which is the base of the level</param>
        /// <returns>the completion data of the level, or null if the level has not been reached</returns>
        public CareerLevelCompletionData GetLevelHistory(string levelId)
        {
            // Main level ids are recognised only by the substring "mainlevel"; every other id is
            // treated as a sublevel.
            return levelId.Contains("mainlevel") ? GetMainLevelHistory(levelId) : GetSublevelHistory(levelId);
        }

        #region Storage & IO

        /// <summary>
        /// Save the new career FTP because after retest is needed to find the right one.
        /// </summary>
        /// <param name="ftp">new estimated FTP</param>
        public void UpdateCareerFtp(int ftp)
        {
            Save(s => s.CareerFtp = ftp);
        }


        public void Save(Action<CareerInfoData> changeAction)
        {
            SaveIf(s =>
            {
                changeAction(s);
                return true;
            });
        }

        public void SaveIf(Func<CareerInfoData, bool> changeValuesFunc)
        {
            // Edits the raw cached info, not a copy with session progress, so session points are
            // never saved into the base value twice. With no cached info, a new empty object is
            // saved.
            var info = GetCareerInfoInternal() ?? new CareerInfoData();

            if (!changeValuesFunc(info))
            {
                return;
            }

            SaveInternal(info);
        }
        #endregion

        public void ClearCachedData()
        {
            infoInternal = null;
            levels = null;
            mainLevels = null;
            histogram = null;
            // Clears the persisted copy as well. Expiring the caches makes the next read fetch
            // from the server.
            careerDao.RemoveAll();
            careerInfoRefreshDisabledOn.Clear();
            SetCacheExpired();
        }

        public void SetCacheExpired()
        {
            CareerLevelsCacheSync.SetExpired();
            CareerInfoCacheSync.SetExpired();
            CareerAchievementsCacheSync.SetExpired();
            CareerHistogramCacheSync.SetExpired();
        }

        internal void AddCareerPoints(int careerPointsToAdd)
        {
            Save(s => s.CareerPointsOverall += careerPointsToAdd);
        }

        /// <summary>
        /// Calculate how many percent of all riders have the same amount or less than your.
        /// </summary>
        /// <param name="careerPoints">Total points riders have</param>
        /// <param name="percentiles">The distribution</param>
        /// <returns>percentile</returns>
        internal int CalculateCareerPointsPercentile(int careerPoints, List<double> percentiles)
        {
            // Only a distribution of exactly 100 entries is accepted; any other count, a null list
            // or negative points returns -1, which callers treat as unknown.
            if (percentiles == null || percentiles.Count != 100 || careerPoints < 0)
            {
                return -1;
            }

            // Zero points always map to percentile 0 without looking at the distribution.
            if (careerPoints == 0)
            {
                return 0;
            }

            // Counts the leading percentile entries that are at or above the points, then returns
            // how many remain. Example: if the first 30 entries are at least the points, the
            // result is 100 - 30 = 70. The result is capped at 99, so no rider is ever reported at
            // 100.
            return Math.Min(percentiles.Count - percentiles.TakeWhile(p => p >= careerPoints).Count(),
                99);
        }

        protected override void DoDisposeManaged()
        {
            // Only the level event handler is detached here. Session registrations are dropped
            // without the SaveSession or DeleteSession path, so no cache delay is set.
            managedSessions.ForEach(s => s.CareerLevelChanged -= OnCareerLevelChanged);
            managedSessions.Clear();
        }

        #region Init & Internal Logic as Get&Set, Save, Update cache & Database

        private void Init()
        {
            var info = careerDao.LoadCareerInfoData();
            if (info != null)
            {
                infoInternal = info;
            }
            var levelHistogram = careerDao.LoadCareerHistogram();
            if (levelHistogram != null)
            {
                histogram = levelHistogram;
            }
            var storedMainLevels = careerDao.LoadCareerLevelsTree();
            // Cached levels are loaded without writing them back to the DAO; only a CDN refresh
            // saves the tree.
            ParseCareerLevelTree(storedMainLevels, false, out _);

            var storedAchievements = careerDao.LoadCareerAchievements();
            if (storedAchievements != null)
            {
                achievements = storedAchievements;
            }
        }

        private async Task<CareerInfoData> RefreshCareerInfo()
        {
            var op = new CareerInfoApiGatewayOperation(CancellationToken.None);
            var freshInfo = await op.SendAsync(requestManager, QueueId.ServiceRequests);
            // A manager disposed while the request ran must not write the cache or publish
            // results.
            if (Disposed)
            {
                return null;
            }
            if (freshInfo != null)
            {
                SaveInternal(freshInfo);
            }
            // The message is published even when the fetch returned null, so listeners also learn
            // about a failed refresh.
            messenger.PublishOnCurrentThread(new CareerInfoRefreshedMessage(freshInfo));
            return freshInfo;
        }

        private CareerInfoData GetCareerInfoInternal() => infoInternal;

        private async Task<List<CareerLevelData>> RefreshCareerLevels()
        {
            List<CareerMainLevelData> freshMainLevels = await new CareerLevelsCdnOperation(CancellationToken.None).SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
            if (Disposed)
            {
                return null;
            }
            List<CareerLevelData> freshLevels = null;
            if (freshMainLevels != null)
            {
                ParseCareerLevelTree(freshMainLevels, true, out freshLevels);
            }
            messenger.PublishOnCurrentThread(new CareerLevelsRefreshedMessage(freshLevels));
            return freshLevels;
        }

        private List<CareerLevelData> GetCareerLevelsInternal() => levels;

        private async Task<CareerHistogramData> RefreshCareerHistogram()
        {
            var op = new CareerHistogramApiGatewayOperation(CancellationToken.None);
            var freshHistogram = await op.SendAsync(requestManager, QueueId.Main);

            if (Disposed) {
                return null;
            }
            if (freshHistogram != null) {
                SaveInternal(freshHistogram);
            }
            messenger.PublishOnCurrentThread(new CareerHistogramRefreshedMessage(freshHistogram));
            return freshHistogram;
        }

        private CareerHistogramData GetCareerHistogramInternal() => histogram;

        private async Task<List<CareerAchievementData>> RefreshCareerAchievements()
        {
            var op = new CareerAchievementsApiGatewayOperation(tokenProvider.FirebaseUid, CancellationToken.None);
            var freshAchievements = await op.SendAsync(requestManager, QueueId.ServiceRequests);
            if (Disposed)
            {
                return null;
            }
            if (freshAchievements != null)
            {
                SaveInternal(freshAchievements);
            }
            messenger.PublishOnCurrentThread(new CareerAchievementsRefreshedMessage(freshAchievements, UserId));
            return freshAchievements;
        }

        private List<CareerAchievementData> GetCareerAchievementsInternal() => achievements;

        /// <summary>
        /// Gets the actual overall career points. This method is heavy, so be aware of the usage.
        /// </summary>
        /// <returns>the career points, or -1 if no career information is available</returns>
        private int GetCurrentCareerPoints()
        {
            var info = GetCareerInfo();
            if (info == null)
            {
                return -1;
            }
            return info.CareerPointsOverall;
        }

        private CareerLevelData FindLevelByPoints(int points, out int mainLevelIndex, out int sublevelIndex)
        {
            var currentLevel = FindLevelByPoints(points, out var subLevelIndex);
            mainLevelIndex = GetMainLevelIndex(subLevelIndex);
            var levels = mainLevels;
            if (mainLevelIndex == -1 || mainLevelIndex > levels.Count - 1)
            {
                sublevelIndex = -1;

                return null;
            }
            CareerMainLevelData mainLevel = levels[mainLevelIndex];
            // The returned sublevel index is the position inside its main level, not the index in
            // the flat list.
            sublevelIndex = mainLevel.Sublevels.IndexOf(currentLevel);
            return currentLevel;
        }

        private CareerLevelData FindLevelByPoints(int points, out int index)
        {
            List<CareerLevelData> careerLevels = GetCareerLevelsList();
            index = SearchTheLevels(careerLevels, points);
            if (index == -1 || index > (careerLevels.Count - 1))
            {
                return null;
            }
            return careerLevels[index];
        }

        private CareerLevelData FindNextLevelByPoints(int points, out int nextLevelIndex)
        {
            List<CareerLevelData> careerLevels = GetCareerLevelsList();

            int currentLevelIndex = SearchTheLevels(careerLevels, points);
            if (currentLevelIndex == -1 || currentLevelIndex >= (careerLevels.Count - 1))
            {
                nextLevelIndex = -1;
                return null;
            }
            nextLevelIndex = currentLevelIndex + 1;
            return careerLevels[nextLevelIndex];
        }

        private List<CareerLevelData> GetCareerLevelsList()
        {
            return IsSessionActive ? GetCareerLevelsInternal() : CareerLevelsCacheSync.Get();
        }

        //main level index for current sublevel index
        private int GetMainLevelIndex(int sublevelIndex)
        {
            // Returns -1 for unknown indexes so callers can treat them as no level.
            if (sublevelIndex == -1 || sublevelIndex > (mainLevelSublevelsMapping.Count - 1))
            {
                return -1;
            }
            return mainLevelSublevelsMapping[sublevelIndex];
        }

        /// <summary>
        /// Flattens the tree into one sublevel list in tree order plus a parallel mapping from each
        /// sublevel index to its main level index. Example: main levels with 3 and 2 sublevels give
        /// the mapping 0,0,0,1,1. A null tree returns early without replacing the stored lists.
        /// </summary>
        private void ParseCareerLevelTree(List<CareerMainLevelData> careerLevelsTree, bool saveToDao, out List<CareerLevelData> levelsList)
        {
            levelsList = new List<CareerLevelData>();
            List<int> levelsMapping = new List<int>();

            if (careerLevelsTree == null) {
                return;
            }
            for (int i = 0; i < careerLevelsTree.Count; i++)
            {
                CareerMainLevelData mainLevel = careerLevelsTree[i];

                levelsList.AddRange(mainLevel.Sublevels);
                levelsMapping.AddRange(Enumerable.Repeat(i, mainLevel.Sublevels.Count));
            }

            SaveInternal(levelsList, careerLevelsTree, levelsMapping, saveToDao);
        }

        private CareerLevelCompletionData GetSublevelHistory(string levelId)
        {
            var info = GetCareerInfo();
            var levels = GetCareerLevelsList();

            if (info == null || levels == null)
            {
                return null;
            }
            var levelInfo = GetCareerLevelCompletionData(info, levelId);
            if (levelInfo == null)
            {
                return null;
            }
            FindLevelById(levelId, levels, out var sublevelIndex);
            // Duration is the time between reaching the previous sublevel and this one. It is left
            // unset for the first sublevel or when the previous one has no history entry.
            var previousLevel = levels.GetPrevious(sublevelIndex);
            if (previousLevel != null && info.History.TryGetValue(previousLevel.Id, out var previousLevelTimestamp))
            {
                levelInfo.Duration = levelInfo.ReachedAt - previousLevelTimestamp;
            }
            return levelInfo;
        }

        private CareerLevelCompletionData GetMainLevelHistory(string levelId)
        {
            var info = GetCareerInfo();
            if (info == null || mainLevels == null)
            {
                return null;
            }
            var mainLevel = FindLevelById(levelId, mainLevels, out var index);
            if (mainLevel == null)
            {
                return null;
            }
            // A main level counts as reached when its first sublevel is reached, so its history
            // timestamp is that sublevel's entry.
            var levelInfo = GetCareerLevelCompletionData(info, mainLevel.Sublevels[0].Id);
            if (levelInfo == null)
            {
                return null;
            }
            var previousMainLevel = mainLevels.GetPrevious(index);
            if (previousMainLevel != null && info.History.TryGetValue(previousMainLevel.Sublevels[0].Id, out var lastLevelTimestamp))
            {
                levelInfo.Duration = levelInfo.ReachedAt - lastLevelTimestamp;
            }
            return levelInfo;
        }

        private void ClearSession(CareerTrainingSession session)
        {
            session.CareerLevelChanged -= OnCareerLevelChanged;
            session.AchievementCompleted -= OnAchievementCompleted;
            managedSessions.Remove(session);

            if (!IsSessionActive)
            {
                // After the last session ends, refreshes are held off for the long delay so the
                // server can process the session's upload first. Fetching earlier could overwrite
                // the locally saved progress with stale server data.
                SetCacheExpirationAt(DateTime.UtcNow.Add(CacheRefreshDisabledLong));
            }

        }

        #endregion

        #region Static methods

        private static T FindLevelById<T>(string levelId, List<T> list, out int index) where T : CareerLevelBase
        {
            index = -1;
            if (list == null)
            {
                return null;
            }
            index = list.FindIndex(level => level.Id.Equals(levelId, StringComparison.OrdinalIgnoreCase));
            if (index == -1 || index > (list.Count - 1))
            {
                return null;
            }
            return list[index];
        }

        private static CareerLevelCompletionData GetCareerLevelCompletionData(CareerInfoData info, string levelId)
        {
            if (!info.History.TryGetValue(levelId, out var reachedAt))
            {
                return null;
            }
            return new CareerLevelCompletionData
            {
                LevelId = levelId,
                ReachedAt = reachedAt,
            };
        }

        #region Searching

        /// <summary>
        /// The levels list must be sorted ascending by CareerPoints under CareerLevelComparer, or
        /// the binary search gives undefined indexes. Negative points, including the -1 returned
        /// when no career info exists, yield -1.
        /// </summary>
        private static int SearchTheLevels(List<CareerLevelData> careerLevels, int points)
        {
            if (careerLevels == null || points < 0)
            {
                return -1;
            }

            var levelToFind = new CareerLevelData { CareerPoints = points };
            var searchResult = careerLevels.BinarySearch(levelToFind, new CareerLevelComparer());

            // BinarySearch returns the bitwise complement of the insertion point when no level
            // matches exactly, so ~result - 1 is the last level whose threshold is below the
            // points. Example: thresholds 0, 100, 250 and 180 points give insertion point 2, so
            // index 1. Points below the first threshold are clamped to index 0.
            return searchResult >= 0 ? searchResult : Math.Max(~searchResult - 1, 0);
        }

        /// <summary>
        /// Works on a deep copy made by the caller, so adding session points and FTP never changes
        /// the cached infoInternal.
        /// </summary>
        private static CareerInfoData TryIncludeSessionChanges(CareerInfoData source, HashSet<CareerTrainingSession> sessions)
        {
            if (source == null)
            {
                return null;
            }
            // A configured coefficient overrides the server value; NaN means no override is
            // configured.
            if (!double.IsNaN(AppConfig.CareerPointsCoefficient))
            {
                source.CareerPointsCoefficient = AppConfig.CareerPointsCoefficient;
            }
            if (sessions.IsNullOrEmpty())
            {
                return source;
            }
            var careerPointsFromSessions = sessions.Sum(s => s.CareerPoints);
            // Session points are summed before rounding, so fractional points from several
            // sessions are rounded once. Example: 0.4 + 0.4 is rounded as 0.8, not as two separate
            // 0.4 values.
            source.CareerPointsOverall += CareerHelper.RoundCareerPoints(careerPointsFromSessions);
            // The FTP is never lowered by a session, only raised to the highest session estimate.
            source.CareerFtp = Math.Max(source.CareerFtp, (int) sessions.Max(s => s.EstimatedFtp));
            return source;
        }

        internal static List<CareerAchievementData> TryIncludeSessionChanges(
            List<CareerAchievementData> achievementsSource,
            HashSet<CareerTrainingSession> sessions)
        {
            if (sessions.IsNullOrEmpty() || achievementsSource == null)
            {
                return achievementsSource;
            }

            // Only achievements not yet completed on the server copy are merged. Entries already
            // completed on the server keep their stored progress, so session progress is never
            // counted twice.
            foreach (var achievement in achievementsSource.Where(a => !a.IsCompleted()))
            {
                var achievementsFromSession = sessions
                    .Select(s => s.CompletedAchievements.FirstOrDefault(a => a.Id.Equals(achievement.Id)));

                // The earliest unlock time among all sessions wins. DateTime.MinValue on the
                // achievement means it is not yet unlocked, so the first session value is taken as
                // is.
                achievementsFromSession.ForEach(a =>
                {
                    if (a != null)
                    {
                        if (achievement.UnlockedAt == DateTime.MinValue ||
                            a.UnlockedAt < achievement.UnlockedAt)
                        {
                            achievement.UnlockedAt = a.UnlockedAt;
                        }
                    }
                });

                // The progress is taken from the session whose unlock time was chosen above, so
                // progress and unlock time come from the same session.
                if (achievement.IsCompleted())
                {
                    achievement.GoalsProgress = achievementsFromSession.Where(a =>
                        a != null && a.UnlockedAt == achievement.UnlockedAt).First().GoalsProgress;
                }

                if (achievement.GoalsProgress.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (var goal in achievement.GoalsProgress)
                {
                    var prevValue = goal.Value;
                    var updatedAt = DateTime.MinValue;
                    // Sums the increments for this goal over all active sessions, while updatedAt
                    // keeps the earliest start time among the sessions that touched the goal.
                    var goalsRecentSum = sessions.Sum(s =>
                    {
                        if (s.GoalsIncrements.IsNullOrEmpty())
                        {
                            return 0d;
                        }
                        var hasGoal = s.GoalsIncrements.TryGetValue(goal.Id.ToAchievementGoalName(), out var goalUpdate);
                        if (hasGoal)
                        {
                            if (updatedAt == DateTime.MinValue || updatedAt > s.StartTimeUtc)
                            {
                                updatedAt = s.StartTimeUtc;
                            }
                        }
                        return !hasGoal ? 0 : goalUpdate.Value;
                    });

                    //Hotfix - achievement is completed by goal, but its not yet completed due to its updated from Internet
                    //after session is done. This is for case completing again those completed achievements
                    if (!achievement.IsCompleted())
                    {
                        // Session increments are added only while the achievement is still
                        // incomplete. A completed achievement already carries the progress of the
                        // session that completed it.
                        goal.Value += goalsRecentSum;
                        // StartedAt is set only when the goal value actually grew. If no session
                        // touched the goal, updatedAt stays DateTime.MinValue and is not used
                        // here.
                        if (!achievement.IsStarted() && goal.Value > prevValue)
                        {
                            achievement.StartedAt = updatedAt;
                        }
                    }
                    else if (!achievement.IsStarted() || (updatedAt != DateTime.MinValue && updatedAt < achievement.StartedAt))
                    {
                        achievement.StartedAt = updatedAt;
                    }
                }
            }
            return achievementsSource;
        }

        #endregion

        #endregion

        #region Cache Control

        /// <summary>
        /// Info and achievements get exactly this expiration, even if it is earlier than before.
        /// Levels and histogram are only pushed later, never earlier, so their longer refresh spans
        /// are kept.
        /// </summary>
        private void SetCacheExpirationAt(DateTime expiration)
        {
            CareerInfoCacheSync.SetExpiration(expiration);
            CareerAchievementsCacheSync.SetExpiration(expiration);
            if (CareerLevelsCacheSync.GetExpiration() < expiration)
            {
                CareerLevelsCacheSync.SetExpiration(expiration);
            }
            if (CareerHistogramCacheSync.GetExpiration() < expiration)
            {
                CareerHistogramCacheSync.SetExpiration(expiration);
            }
        }

        private void CheckCareerInfoRefreshBlockers()
        {
            // check if there are any activities that have been
            // stuck in uploading state for more then allowed and release the block
            careerInfoRefreshDisabledOn
                .Where(b => DateTime.UtcNow > b.Value)
                .ToArray()
                .ForEach(b => careerInfoRefreshDisabledOn.Remove(b.Key));
        }

        #endregion

        #region Save to cache & database

        private void SaveInternal(CareerInfoData info)
        {
            careerDao.Save(info);
            infoInternal = info;
        }

        private void SaveInternal(List<CareerLevelData> levelsList, List<CareerMainLevelData> careerLevelsTree, List<int> levelsMapping, bool saveToDao)
        {
            levels = levelsList;
            mainLevelSublevelsMapping = levelsMapping;
            mainLevels = careerLevelsTree;
            if (saveToDao)
            {
                careerDao.Save(careerLevelsTree);
            }
        }

        private void SaveInternal(CareerHistogramData careerHistogram)
        {
            careerDao.Save(careerHistogram);
            histogram = careerHistogram;
        }

        private void SaveInternal(List<CareerAchievementData> freshAchievements)
        {
            careerDao.Save(freshAchievements);
            achievements = freshAchievements;
        }

        private void UpdateCareerHistory(CareerLevelBase reachedLevel)
        {
            if (reachedLevel == null)
            {
                return;
            }

            var info = GetCareerInfoInternal();
            if (info == null)
            {
                return;
            }

            // History is created on first use. Each reached level id keeps only its latest
            // timestamp.
            info.History ??= new SortedDictionary<string, DateTime>();
            info.History[reachedLevel.Id] = DateTime.UtcNow;

            SaveInternal(info);
        }
        #endregion

        private void OnCareerLevelChanged(object sender, CareerLevelChange e)
        {
            UpdateCareerHistory(e.NewLevel);
            messenger.PublishOnCurrentThread(new CareerLevelChangedMessage(UserId, e));
        }

        /// <summary>
        /// Returns the current percentage progress to the next league. This method is heavy so be aware of the usage.
        /// </summary>
        /// <returns>Progress percenage</returns>
        public float GetCurrentProgress()
        {
            int currentPoints = GetCurrentCareerPoints();

            if (currentPoints == -1)
            {
                return -1f;
            }

            var currentLevel = GetCurrentLevel();
            if (currentLevel == null)
            {
                return -1f;
            }
            var nextLevel = GetNextLevel();
            // At the last level there is no next threshold, so the progress is reported as 0, not
            // 1.
            if (nextLevel == null)
            {
                //most probably last level reached
                return 0f;
            }
            // Gives the fraction from the current level's threshold to the next one. Example:
            // thresholds 100 and 200 with 150 points give 0.5.
            return VTMath.InverseLerp(currentLevel.CareerPoints, nextLevel.CareerPoints, currentPoints);
        }

        private void OnAchievementCompleted(object sender, CareerAchievementData completedAchievement)
        {
            Log.Info($"Achievement {completedAchievement.Id} has been completed!");

            messenger.PublishOnCurrentThread(new CareerAchievementCompletedMessage(completedAchievement));
        }

        #region ActivityUpload Message Handling
        /// <summary>
        /// Blocks refresh while activities upload. Each activity id holds a block until its
        /// deadline; stale blocks are dropped first so a stuck upload cannot block forever.
        /// </summary>
        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // A message without an activity id cannot be tracked, so it is ignored.
            if (message == null || message.ActivityLocalId == default(Guid))
            {
                return;
            }
            CheckCareerInfoRefreshBlockers();
            switch (message.State)
            {
                case ActivityUploadState.Uploading:
                    var activityUploadUntil = DateTime.UtcNow.Add(CacheRefreshDisabledLong);
                    careerInfoRefreshDisabledOn[message.ActivityLocalId] = activityUploadUntil;
                    // During a session, refresh is already suppressed by IsSessionActive. The
                    // block is only recorded here and takes effect when the session ends.
                    if (!IsSessionActive)
                    {
                        SetCacheExpirationAt(activityUploadUntil);
                        return;
                    }
                    break;
                case ActivityUploadState.Uploaded:
                case ActivityUploadState.DuplicateNotUploaded:
                case ActivityUploadState.Error:
                    // An Uploaded activity keeps its block until the deadline passes, which gives
                    // the server time to count it. Duplicate and failed uploads release the block
                    // at once.
                    if (message.State != ActivityUploadState.Uploaded)
                    {
                        careerInfoRefreshDisabledOn.Remove(message.ActivityLocalId);
                    }
                    // Once no upload is pending and no session runs, refresh is allowed again
                    // after the short delay.
                    if (careerInfoRefreshDisabledOn.Count == 0 && !IsSessionActive)
                    {
                        SetCacheExpirationAt(DateTime.UtcNow.Add(CacheRefreshDisabledShort));
                        break;
                    }
                    break;
            }
        }

        #endregion

        async Task IRefreshable.RefreshAsync()
        {
            await careerScheduler.RunIfScheduled(CancellationToken.None);
        }

        private async Task<ScheduledActionResult> TryRefreshCareerCaches(CancellationToken _)
        {
            var refreshes = new List<Task<bool>>
            {
                TryRefreshCache(CareerInfoCacheSync), TryRefreshCache(CareerAchievementsCacheSync)
            };

            // Both refreshes run in parallel. The result is checked only after both finish, so one
            // failure does not cancel the other.
            await Task.WhenAll(refreshes);

            foreach (var refresh in refreshes)
            {
                if (!refresh.Result)
                {
                    // Any failed refresh reschedules the job after RefreshRepeatSeconds.
                    return ScheduledActionResultFactory.FailedWithCustomSchedule(RefreshRepeatSeconds);
                }
            }
            return ScheduledActionResultFactory.Successful;
        }

        private async Task<bool> TryRefreshCache<T>(CacheSyncOne<T> cache)
        {
            // Expired caches are not refreshed during a session, and this counts as success, so
            // the scheduler keeps its normal repeat.
            if (!cache.IsExpired() || IsSessionActive)
            {
                return true;
            }
            try
            {
                await cache.GetFreshAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
