/*
 * Manages the user's workouts on top of CategoryItemsManager. Category and list fetching come from
 * the base class, and this class adds a per-workout detail cache, search, favourites, delete,
 * rename, import and effort lookups against the API. Workouts fetched or imported here are written
 * to the items DAO with AddOrUpdate and announced with a WorkoutRefreshedMessage on the messenger.
 * The class also builds three FTP tests and a default recommended route locally, without any
 * server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout.Api;
using UnityEngine;

namespace Sydenor.Backend.Workout
{
    public class WorkoutManager : CategoryItemsManager<WorkoutData>
    {
        /// <summary>
        /// FtpTestsCategoryId, FtpTestMeasuredIntervalId and FtpTest1Id all share the value -1, but
        /// they are used in different id spaces: categories, intervals and workouts.
        /// </summary>
        public const int FtpTestsCategoryId = -1;
        public const int CreatedCategoryId = 2;
        public const int RecommendedCategoryId = 13;
        public const int TrainingPeaksCategoryId = 11;
        public const int FtpTestMeasuredIntervalId = -1;
        public const string Type = "workouts";
        /// <summary>
        /// The measured interval of every FTP test lasts this long, which is 1200 seconds once
        /// stored on the interval.
        /// </summary>
        public readonly static TimeSpan FtpTestMeasuredIntervalDuration = TimeSpan.FromMinutes(20);

        /// <summary>
        /// Workout ids of the three locally built FTP tests; IsFtpTest recognises exactly these
        /// three.
        /// </summary>
        private const int FtpTest1Id = -1;
        private const int FtpTest2Id = -2;
        private const int FtpTest3Id = -3;

        /// <summary>
        /// The per-workout detail cache, built with GetCachedWorkout as its reader, RefreshWorkout
        /// as its loader and the base class's DataSyncSpan.
        /// </summary>
        private readonly CacheSync<int, WorkoutData> detailCacheSync;

        public WorkoutManager(int userId) : base(new WorkoutCategoryDao(userId, Type), new WorkoutDao(userId, Type))
        {
            detailCacheSync =
                new CacheSync<int, WorkoutData>(GetCachedWorkout, RefreshWorkout, DataSyncSpan);
        }

        public override void ClearCachedData()
        {
            // Besides the base class's clearing, every detail cache entry is also marked expired.
            base.ClearCachedData();

            detailCacheSync.SetExpiredAll();
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation => new ApiOperationGetWorkoutCategories();

        protected override ApiOperation<IReadOnlyList<WorkoutData>> GetCategoryItemsApiOperation(int categoryId)
        {
            return new ApiOperationGetWorkoutList(categoryId);
        }

        public WorkoutData GetWorkout(int workoutId)
        {
            // Goes through the detail cache rather than reading the items store directly.
            return detailCacheSync.Get(workoutId);
        }

        [ItemCanBeNull]
        public async Task<IReadOnlyList<WorkoutData>> SearchWorkouts(string name, CancellationToken token)
        {
            // Search by name skips both the cache and the items store; results are returned as
            // received and are not saved.
            return await new ApiOperationGetWorkoutList(name)
                .SendAsync(token, false)
                .ConfigureAwait(false);
        }

        [ItemCanBeNull]
        public async Task<WorkoutData> GetFreshWorkoutAsync(int workoutId, CancellationToken token)
        {
            return await detailCacheSync.GetFreshAsync(workoutId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Serves what it can from stored, unexpired workouts and fetches the rest in one batch
        /// request. Duplicate ids are collapsed first, so ids {3, 3, 7} yield at most two workouts.
        /// The result lists stored items first and fetched ones after, not in the order of ids. A
        /// null ids array gives an empty list.
        /// </summary>
        public async Task<IReadOnlyList<WorkoutData>> GetWorkoutItemsAsync(int[] ids,
            CancellationToken ct = default)
        {
            if (ids is null)
                return Array.Empty<WorkoutData>();

            var resultList = new List<WorkoutData>();

            ids = ids.Distinct().ToArray();

            // Only ids whose detail entry has not expired may be served from storage.
            var cachedList = ids.Where(id => !detailCacheSync.IsExpired(id)).ToList();
            var cachedItems = GetCachedItems(workout => cachedList.Contains(workout.Id)); 
            if (!(cachedItems is null)) resultList.AddRange(cachedItems);

            // Ids with no match among the stored items, including expired ones, go to the server.
            var notLoadedList = ids.Where(id => !(cachedItems is null) && cachedItems.All(w => w.Id != id)).ToList();

            if (notLoadedList.Count == 0)
                return resultList.AsReadOnly();

            var result = await new ApiOperationGetWorkoutEnum(notLoadedList.ToArray())
                .SendAsync(ct, false)
                .ConfigureAwait(false);

            // A cancellation during the request surfaces here as an exception, before anything is
            // stored.
            ct.ThrowIfCancellationRequested();

            if (result is null)
                return resultList.AsReadOnly();

            // Each fetched workout is stored and gets its own WorkoutRefreshedMessage.
            foreach (var workoutData in result)
            {
                resultList.Add(workoutData);
                RefreshWorkoutDao(workoutData);
            }

            return resultList.AsReadOnly();
        }

        public async Task<bool> AddToFavourites(int workoutId)
        {
            return await SetFavouriteWorkout(workoutId, OperationFavouriteType.Add);
        }

        public async Task<bool> RemoveFromFavourites(int workoutId)
        {
            return await SetFavouriteWorkout(workoutId, OperationFavouriteType.Remove);
        }

        public async Task DeleteWorkout(int workoutId)
        {
            // The local copy is deleted only when the server call returns true.
            if (!await new ApiOperationDeleteWorkout(workoutId).SendAsync(false))
                return;
            
            ItemsDao.Delete((WorkoutData data) => data.Id == workoutId);
        }

        public async Task<List<WorkoutEffortData>> GetWorkoutEfforts(int workoutId, string userName)
        {
            return await new ApiOperationGetWorkoutEfforts(workoutId, userName).SendAsync(false);
        }

        /// <summary>
        /// Linear search of the loaded items; it returns the first match, or null when none
        /// matches.
        /// </summary>
        protected WorkoutData GetCachedWorkout(int id)
        {
            return Items.Find(w => w.Id == id);
        }

        private async Task<bool> SetFavouriteWorkout(int workoutId, OperationFavouriteType type)
        {
            try
            {
                await new ApiOperationFavouriteWorkout(workoutId, type).SendAsync(true);

                // Refetches the workout so the stored copy shows the new favourite state. The
                // result is true only when the refetch returns a workout, and an exception from
                // either call turns into false.
                return await RefreshWorkout(workoutId, CancellationToken.None) != null;
            }
            catch
            {
                return false;
            }
        }

        private async Task<WorkoutData> RefreshWorkout(int workoutId, CancellationToken token)
        {
            // A null result leaves storage untouched and returns null; otherwise the workout is
            // stored and announced before it is returned.
            var workout = await new ApiOperationGetWorkout(workoutId)
                .SendAsync(token, false)
                .ConfigureAwait(false);

            if (workout is null)
                return null;

            RefreshWorkoutDao(workout);

            return workout;
        }

        private void RefreshWorkoutDao(WorkoutData workout)
        {
            // The index returned by AddOrUpdate sets the flag for TryClearCachedData: an index
            // above 200 passes true.
            var index = ItemsDao.AddOrUpdate(workout);
            
            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(workout));

            TryClearCachedData(index > 200);
        }

        /// <summary>
        /// Announces refreshed categories with a workout-specific message type.
        /// </summary>
        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            messenger.PublishOnCurrentThread(new WorkoutCategoriesRefreshedMessage(categories));
        }

        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId,
            IReadOnlyList<WorkoutData> itemsList)
        {
            messenger.PublishOnCurrentThread(new WorkoutsCategoryItemsRefreshedMessage(categoryId, itemsList));
        }

        [ItemCanBeNull]
        public async Task<WorkoutImportResultData> ImportWorkout(string filename, string importFileContent, CancellationToken token)
        {
            // The import request gets a 60-second TimeSpan, and its workout is then stored and
            // announced the same way RefreshWorkoutDao does it.
            var result = await new ApiOperationImportWorkout(new WorkoutImportRequestData() { FileName = filename, Content = importFileContent},
                TimeSpan.FromSeconds(60), null)
                .SendAsync(token, false);

            if (result is null)
                return null;
            
            var index = ItemsDao.AddOrUpdate(result.Workout);

            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(result.Workout));

            TryClearCachedData(index > 200);

            return result;
        }

        public async Task<bool> UpdateWorkout(int workoutId, string newName, string description, CancellationToken token)
        {
            var data = new WorkoutUpdateData()
            {
                Name = newName,
                Description = description
            };

            var result = await new ApiOperationUpdateWorkout(workoutId, data)
                .SendAsync(token, false);

            if (!result)
                return false;

            // The server update has already succeeded, so a workout missing from the cache still
            // counts as success; only a local copy that is found gets patched, saved and
            // announced.
            var workout = GetWorkout(workoutId);
            if (workout is null)
                return true;

            workout.Name = newName;
            workout.Description = description;

            ItemsDao.AddOrUpdate(workout);
            messenger.PublishOnCurrentThread(new WorkoutRefreshedMessage(workout));
            return true;
        }

        /// <summary>
        /// Route id paired with GetDefaultRecommendedRoute; every FTP test uses it as its
        /// recommended route.
        /// </summary>
        public static int GetDefaultRecommendedRouteId()
        {
            return 78756; 
        }
        
        /// <summary>
        /// Builds the route description locally. Its video list holds the same four qualities (540,
        /// 720, 1080 and 1440) twice, once with IsOFlow false and once with it true.
        /// </summary>
        public static RouteInfoData GetDefaultRecommendedRoute()
        {
            return new RouteInfoData
            {
                Name = "Lavender fields in Provence",
                VideoScreen = "https://images.cdn.example/routes/78756/video/thumbnail_313x147.png",
                Length = 34000,
                Upclimb = 281,
                CountryCode = "FR",
                Id = WorkoutManager.GetDefaultRecommendedRouteId(),
                Videos = new List<RouteVideoData>
                {
                    new RouteVideoData
                    {
                        IsOFlow = false,
                        Quality = 540,
                        Size = 586857550,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_540.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = false,
                        Quality = 720,
                        Size = 1172955674,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_720.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = false,
                        Quality = 1080,
                        Size = 3517065626,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_1080.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = false,
                        Quality = 1440,
                        Size = 5861102413,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_1440.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = true,
                        Quality = 540,
                        Size = 586878260,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_540_ar.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = true,
                        Quality = 720,
                        Size = 1172961729,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_720_ar.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = true,
                        Quality = 1080,
                        Size = 3517193248,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_1080_ar.mp4"
                    },
                    new RouteVideoData
                    {
                        IsOFlow = true,
                        Quality = 1440,
                        Size = 5861310008,
                        Url = "https://videos.cdn.example/routes/78756/video/78756_1440_ar.mp4"
                    }
                }
            };            
        }

        /// <summary>
        /// Returns new objects on each call, one per FTP test id, all scaled to the given baseFtp.
        /// </summary>
        public static List<WorkoutData> GetFtpTests(int baseFtp)
        {
            return new()
            {
                CreateFtpTest(FtpTest1Id, baseFtp),
                CreateFtpTest(FtpTest2Id, baseFtp),
                CreateFtpTest(FtpTest3Id, baseFtp),
            };
        }

        public static bool IsFtpTest(int id)
        {
            return id is FtpTest1Id
                or FtpTest2Id
                or FtpTest3Id;
        }

        /// <summary>
        /// The category entry for the FTP tests, with a localized name and id -1.
        /// </summary>
        public static CategoryData GetFtpTestsCategory()
        {
            return new CategoryData
            {
                Id = FtpTestsCategoryId,
                Name = I18n.Workout.Get("ftpTestsCategoryName")
            };
        }

        /// <summary>
        /// Any id other than the three FTP test ids throws ArgumentException from the warm-up
        /// lookup before the workout is built. The type is Power, so PrimaryValue holds watts.
        /// </summary>
        public static WorkoutData CreateFtpTest(int id, int baseFtp)
        {
            var warmUpDuration = GetFtpTestWarmUpDuration(id);
            var coolDownDuration = GetFtpTestCoolDownDuration(id);
            // With a baseFtp of 200, warm-up and cool-down hold 100 W and the measured interval
            // holds 200 / 0.95, about 210.5 W.
            var workout = new WorkoutData
            {
                Intervals = new List<WorkoutIntervalData>
                {
                    new WorkoutIntervalData
                    {
                        Duration = (float)warmUpDuration.TotalSeconds,
                        PrimaryValue = baseFtp * 0.5f
                    },
                    new WorkoutIntervalData
                    {
                        Id = FtpTestMeasuredIntervalId,
                        Duration = (float)FtpTestMeasuredIntervalDuration.TotalSeconds,
                        PrimaryValue = baseFtp / 0.95f
                    },
                    new WorkoutIntervalData
                    {
                        Duration = (float)coolDownDuration.TotalSeconds,
                        PrimaryValue = baseFtp * 0.5f
                    }
                }
            };
            // The total is the sum of the three intervals; for test -2 that is 300 + 1200 + 300 =
            // 1800 seconds.
            workout.Duration = workout.Intervals.Sum(i => i.Duration);
            // The localized name is formatted with the warm-up length in minutes: 2, 5 or 10.
            workout.Name = string.Format(I18n.Workout.Get("ftpTestName"), warmUpDuration.TotalMinutes);
            workout.Description = I18n.Workout.Get("ftpTestDescription");
            workout.Id = id;
            workout.Type = WorkoutType.Power;
            workout.RecommendedRouteId = GetDefaultRecommendedRouteId();

            return workout;
        }

        private static TimeSpan GetFtpTestWarmUpDuration(int ftpTestId)
        {
            return ftpTestId switch
            {
                FtpTest1Id => TimeSpan.FromMinutes(2),
                FtpTest2Id => TimeSpan.FromMinutes(5),
                FtpTest3Id => TimeSpan.FromMinutes(10),
                _ => throw new ArgumentException("Invalid FTP test ID", nameof(ftpTestId))
            };
        }

        /// <summary>
        /// The cool-down always matches the warm-up, so each test has equal blocks on both sides of
        /// the 20-minute measured interval.
        /// </summary>
        private static TimeSpan GetFtpTestCoolDownDuration(int ftpTestId)
        {
            return GetFtpTestWarmUpDuration(ftpTestId);
        }
    }
}
