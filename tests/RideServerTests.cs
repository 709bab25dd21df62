using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Login;
using Sydenor.Backend.PersonalRecords.Analyzers;
using Sydenor.Backend.PersonalRecords.Api;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.UI.Device;
using Sydenor.UI.Training;
using Sydenor.UI.UserProfile.PersonalRecords;
using Sydenor.UI.Workout.Training;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RideServerTests : IHandle<ActivityUploadStatusMessage>
    {
        private ActivityUploadState uploadState;

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message) => uploadState = message.State;

        /// <summary>
        /// A finished ride on route 1, sent by the program's upload operation with a signed-in
        /// token, is kept: the check call finds it and the route's leaderboard times its splits.
        /// </summary>
        [Fact]
        public async Task AnUploadedRideIsCheckedAndTimedAtTheRouteSplits()
        {
            using var server = new TestServer();
            server.PointSettings();
            var previous = IoC.GetInstance;
            var messenger = new EventAggregator();
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : null;
            try
            {
                var tokens = new BasicOAuthTokenService(messenger, new RealDateTimeProvider(), new JwtTokenDataProvider());
                tokens.SetUserToken(new OAuth2Token { AccessToken = TestServer.Token("u1", "a@b.c") });
                var requests = new HttpRequestManager(new HttpClientFactory(), tokens, new CancellationManager(new CancellationSourceProvider()));

                // One distance sample a second: 1500 m each, so 3000 m is passed at 2 s and 6000 m at 4 s.
                var distance = new ActivityValuesBuffer();
                new[] { 0.0, 1500, 3000, 4500, 6000 }.ToList().ForEach(distance.Add);
                var activity = new ActivityDataBuilder().SetRouteId(1).SetActivityType(ActivityTrainingType.Route).SetDistance(6000)
                    .SetTimeSeries(new Dictionary<SydenorAttribute, ActivityValuesBuffer> { [SydenorAttribute.Distance] = distance })
                    .SetCareerInfo(120, 200, DateTime.UtcNow, 6000).SetRouteCompletionPercentage(1).Build();

                var id = await new ActivityUploadApiGatewayOperation(activity).SendAsync(requests, QueueId.Activities);
                Assert.False(string.IsNullOrEmpty(id));
                await new ActivityUploadCheckApiGatewayOperation(id, CancellationToken.None, null).SendAsync(requests, QueueId.Activities);

                var splits = await new GetRouteSplitsResultsApiGatewayOperation(1, CancellationToken.None).SendAsync(requests, QueueId.Main);
                Assert.Equal(new long[] { 2000, 4000 }, splits.Select(s => s.UserResults.Single().TimeMilliseconds));
                Assert.Equal("u1", splits[1].UserResults[0].FirebaseUid);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// Every route the catalog lists (one plain, one with video, one for AR) comes with a
        /// detail the program's consistency check accepts.
        /// </summary>
        [Fact]
        public async Task EveryListedRouteHasADetailTheProgramAccepts()
        {
            using var server = new TestServer();
            server.PointSettings();
            var previous = IoC.GetInstance;
            var api = new ApiManager(new HttpClientFactory());
            IoC.GetInstance = (service, key) => service == typeof(ApiManager) ? api : null;
            try
            {
                var routes = await new ApiOperationGetRoutesList(new RouteSearchFilter()).SendAsync();
                var details = await Task.WhenAll(routes.Select(r => new ApiOperationGetRouteDetail(r.Id, api).SendAsync()));

                Assert.Contains(details, d => d.RouteInfo.HasVideo && !d.RouteInfo.IsAr);
                Assert.Contains(details, d => d.RouteInfo.IsAr);
                Assert.All(details, d => Assert.True(d.CheckRouteConsistency(), d.RouteInfo.Name));
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// A ride whose upload the stopped server refuses is reported in the state for which the
        /// activity detail and the last-activities list offer to upload it again.
        /// </summary>
        [Fact]
        public void ARideWhoseUploadIsRefusedIsOfferedForUploadAgain()
        {
            ActivityManager activities;
            using (var server = new TestServer())
            {
                var container = server.SignIn(out var userId);
                container.Singleton<IStorageManager, StorageManager>();
                container.GetInstance<IEventAggregator>().Subscribe(this);
                activities = new ActivityManager(new ActivityDao(userId), container.GetInstance<HttpRequestManager>(), container.GetInstance<IOAuthTokenProvider>(), null, null);
            }

            TestEngine.Run(activities.UploadActivityAsync(new ActivityDataBuilder().SetRouteId(1).SetActivityType(ActivityTrainingType.Route).Build(), CancellationToken.None));

            Assert.Equal(ActivityUploadState.Error, uploadState);
        }

        /// <summary>
        /// A ride whose upload the stopped server refuses is kept with its local-only series (the
        /// target cadence), which the upload leaves out of what it sends.
        /// </summary>
        [Fact]
        public void ARideWhoseUploadIsRefusedIsKeptWithItsLocalOnlySeries()
        {
            ActivityManager activities;
            ActivityDao dao;
            int userId;
            using (var server = new TestServer())
            {
                var container = server.SignIn(out userId);
                container.Singleton<IStorageManager, StorageManager>();
                dao = new ActivityDao(userId);
                activities = new ActivityManager(dao, container.GetInstance<HttpRequestManager>(), container.GetInstance<IOAuthTokenProvider>(), null, null);
            }
            var cadence = new ActivityValuesBuffer();
            cadence.Add(90);
            var ride = new ActivityDataBuilder(new ActivityData { LocalId = Guid.NewGuid(), User = new ActivityUserData { UserId = userId } })
                .SetRouteId(1).SetActivityType(ActivityTrainingType.Route)
                .SetTimeSeries(new Dictionary<SydenorAttribute, ActivityValuesBuffer> { [SydenorAttribute.TargetCadence] = cadence }).Build();

            TestEngine.Run(activities.UploadActivityAsync(ride, CancellationToken.None));

            Assert.Equal(new[] { 90.0 }, dao.Load(ride.LocalId).Timeseries[((int)SydenorAttribute.TargetCadence).ToString()]);
        }

        /// <summary>
        /// A ride's career session, started before the rider's achievements have come (the server
        /// is stopped), counts the ride's seconds without them.
        /// </summary>
        [Fact]
        public void ARideCountsForTheCareerBeforeTheAchievementsHaveCome()
        {
            CareerManager career;
            using (var server = new TestServer())
            {
                var container = server.SignIn(out var userId);
                container.Singleton<IStorageManager, StorageManager>();
                career = new CareerManager(userId, container.GetInstance<HttpRequestManager>(), container.GetInstance<IOAuthTokenProvider>());
            }
            var session = career.CreateSession();
            session.Start();

            Assert.True(session.UpdateAchievements(CareerAchievementSampleAttribute.Time, new Dictionary<string, double> { { "sample", 1.0 } }));
        }

        /// <summary>
        /// The records come from the rider's rides, also from a ride whose power series holds the
        /// NaN that the program writes for a second with no reading.
        /// </summary>
        [Fact]
        public void ARideWithASecondWithoutPowerGivesTheRidersRecords()
        {
            using var server = new TestServer();
            var requests = server.SignIn(out _).GetInstance<HttpRequestManager>();
            UploadWholeRideOfRouteOne(requests);

            var records = TestEngine.Run(new PersonalRecordsApiGatewayOperation().SendAsync(requests, QueueId.Main));
            Assert.Equal(6000, records.Single(r => r.RootId == "longest-ride").Record.Value);
            Assert.Equal(200, records.Single(r => r.RootId == "1-minute-pp").Record.Value);
        }

        /// <summary>
        /// A ride uploaded at its end is not yet in the records the summary after it reads, so the
        /// program's comparison finds the record the ride set.
        /// </summary>
        [Fact]
        public void ARideJustEndedSetsARecordAtItsSummary()
        {
            using var server = new TestServer();
            var requests = server.SignIn(out _).GetInstance<HttpRequestManager>();
            var ride = new ActivityData { ActivityType = ActivityTrainingType.GroupRide, StartTimeUtc = DateTime.UtcNow.AddMinutes(-5), ElapsedTimeInSeconds = 300, TraveledDistanceInMetres = 2400 };
            TestEngine.Run(new ActivityUploadApiGatewayOperation(ride).SendAsync(requests, QueueId.Activities));

            var records = TestEngine.Run(new PersonalRecordsApiGatewayOperation().SendAsync(requests, QueueId.Main));
            Assert.Equal(2400, new PersonalRecordLongestRideAnalyzer().AnalyzeAndCompare(ride, null, records.Single(r => r.RootId == "longest-ride")).Value);
        }

        /// <summary>
        /// The profile's records list, after a ride of 60 kJ that counts for the records (it ended
        /// 25 minutes ago), lays out a row for each record the ride set, most energy with its
        /// all-time and its last month's value.
        /// </summary>
        [Fact]
        public void TheProfilesRecordsListShowsEachRecordOfARideOf60Kilojoules()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-records-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false));
                var power = new ActivityValuesBuffer();
                Enumerable.Repeat(200.0, 300).ToList().ForEach(power.Add);
                var ride = new ActivityDataBuilder(new ActivityData { ActivityType = ActivityTrainingType.GroupRide, StartTimeUtc = DateTime.UtcNow.AddMinutes(-30), ElapsedTimeInSeconds = 300 })
                    .SetTimeSeries(new Dictionary<SydenorAttribute, ActivityValuesBuffer> { [SydenorAttribute.Power] = power }).Build();
                TestEngine.Run(new ActivityUploadApiGatewayOperation(ride).SendAsync(IoC.Get<HttpRequestManager>(), QueueId.Activities));
                Assert.True(TestEngine.RunUntil(() => IoC.Get<FeatureManager>().HasFlag(FeatureFlag.PersonalRecords)));

                var view = PeldaRia.UI.UIRect.Create<PersonalRecordsView>(null, "personalRecordsView");
                Assert.True(TestEngine.RunUntil(() => view.Height > 0));
                Assert.Equal(new[] { "Most energy", "60 kJ", "60 kJ", "1 minute power", "200 W", "5 minutes power", "200 W" },
                    view.GetComponentsInChildren<PeldaRia.UI.UILabel>().Where(l => l.name.StartsWith("typeName_")).Select(l => l.Text));
                UnityEngine.Object.Destroy(view.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A ride of a challenge's whole route, whose completion the program sends as the fraction
        /// 1, finishes that route's segment of the challenge.
        /// </summary>
        [Fact]
        public void AWholeRideOfAChallengesRouteFinishesItsSegment()
        {
            using var server = new TestServer();
            UploadWholeRideOfRouteOne(server.SignIn(out _).GetInstance<HttpRequestManager>());

            var challenges = TestEngine.Run(new ApiOperationChallengeList().SendAsync());
            Assert.True(challenges.Single(c => c.Id == 2).ChallengeSegments.Single(s => s.RouteId == 1).Finished);
        }

        /// <summary>
        /// The tutorial route has a split on the way besides the finish that the program adds
        /// itself, so the ride is timed before its end.
        /// </summary>
        [Fact]
        public void TheTutorialRouteHasASplitBeforeItsFinish()
        {
            using var server = new TestServer();
            server.SignIn(out _);
            var detail = TestEngine.Run(new ApiOperationGetRouteDetail(93394, IoC.Get<ApiManager>()).SendAsync());

            Assert.Contains(detail.Splits, s => s.Distance < detail.RouteInfo.Length);
        }

        /// <summary>
        /// The AR route's file, asked for several times at once as the route's detail asks for it,
        /// is downloaded once into the AR cache, which keeps it in a readable index.
        /// </summary>
        [Fact]
        public void AnARFileAskedForSeveralTimesAtOnceIsStoredOnce()
        {
            using var server = new TestServer();
            server.SignIn(out _);
            var url = TestEngine.Run(new ApiOperationGetRouteDetail(3, IoC.Get<ApiManager>()).SendAsync()).RouteInfo.ARFileUrl;
            var dir = Path.Combine(Path.GetTempPath(), "ar-" + Guid.NewGuid().ToString("N"));
            var cache = new FileUrlCache(dir, TimeSpan.FromDays(1), TimeSpan.FromDays(180), new DownloaderRetryPolicy(4, DownloaderRetryPolicy.LinearDelayGenerator));

            var calls = Enumerable.Range(0, 3).Select(_ => cache.GetRefreshedAsync("3", url, QueueId.Main, CancellationToken.None)).ToList();
            var paths = TestEngine.Run(Task.WhenAll(calls));

            var served = new System.Net.Http.HttpClient().GetByteArrayAsync(url).Result;
            Assert.All(paths, p => Assert.Equal(served, File.ReadAllBytes(p)));
            Assert.Equal(new[] { "3", "_index.json" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Contains("3", Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(dir, "_index.json"))).Properties().Select(p => p.Name));
        }

        /// <summary>
        /// A screen stretched over the root canvas, as the screen stack places it, has the
        /// screen's size, so the route grid of the Change route screen has room for its cards.
        /// </summary>
        [Fact]
        public void AScreenOnTheRootCanvasHasTheScreenSize()
        {
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var screen = PeldaRia.UI.UIRect.Create<PeldaRia.UI.UIScreen>(canvas.transform);
            screen.Stretch();
            Assert.Equal(new Vector2(Screen.width, Screen.height), screen.Size);
        }

        /// <summary>
        /// The activity detail after a ride that reached a new level has the level-up drawn over the
        /// ride's screenshot by the camera of the level-up canvas, and shows the image it gets back.
        /// </summary>
        [Fact]
        public void ALevelUpIsDrawnOverTheScreenshotOfTheRide()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                var composer = new GameObject("activityDetail").AddComponent<LevelUpScreenshotComposer>();
                var rookie = new CareerMainLevelData { Title = "Rookie", Color = "#7FB800", BadgeData = new CareerBadgeData() };
                var change = new CareerLevelChange(null, 0, new CareerLevelData { Title = "Rookie II" }, 1, rookie);
                var screenshot = new Texture2D(1200, 800);
                Texture2D image = null;
                composer.StartCoroutine(composer.Compose(screenshot, change, result => image = result));

                // The screenshot comes back blended with the overlay (made opaque) and scaled for posting.
                Assert.True(TestEngine.RunUntil(() => image != null));
                Assert.Same(screenshot, image);
                Assert.Equal(1f, image.GetPixel(0, 0).a);
                Assert.Equal(1000, image.width);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// A workout ride's main readouts show the heart rate the rider's sensor gives, beside
        /// power and cadence, as the readouts' controller hands them on each second.
        /// </summary>
        [Fact]
        public void AWorkoutRidesMainReadoutsShowTheHeartRate()
        {
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                var readouts = PeldaRia.UI.UIRect.Create<MainTrainingValuesView>(null, "mainValuesView");
                readouts.UpdateValue(UiSydenorAttribute.Power, 200);
                readouts.UpdateValue(UiSydenorAttribute.Cadence, 90);
                readouts.UpdateValue(UiSydenorAttribute.HeartRate, 140);

                Assert.Contains("140", readouts.GetComponentsInChildren<PeldaRia.UI.UILabel>().Select(label => label.Text));
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// At a workout's start the interval bars show the first interval as current and the
        /// second, not the first again, as next.
        /// </summary>
        [Fact]
        public void AWorkoutsStartShowsTheSecondIntervalAsNext()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            var previous = IoC.GetInstance;
            IoC.GetInstance = (service, key) => null;
            try
            {
                var workout = new WorkoutData
                {
                    Type = WorkoutType.Power,
                    Intervals = new List<WorkoutIntervalData>
                    {
                        new WorkoutIntervalData { Duration = 60, PrimaryValue = 100 },
                        new WorkoutIntervalData { Duration = 30, PrimaryValue = 250 },
                        new WorkoutIntervalData { Duration = 120, PrimaryValue = 150 },
                    },
                };
                var bars = PeldaRia.UI.UIRect.Create<WorkoutIntervalProgressViewAnimator>(null, "intervals");
                bars.PrepareIntervals(0, workout, 70, 200);

                var next = bars.transform.Find("View Beta").GetComponentsInChildren<PeldaRia.UI.UILabel>().Select(label => label.Text);
                Assert.Contains(next, text => text.Contains("250"));
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// Uploads, as the program does at the end of a ride, a whole ride of route 1 (6000 m):
        /// 101 samples, one a second, the first with no power reading.
        /// </summary>
        private static void UploadWholeRideOfRouteOne(HttpRequestManager requests)
        {
            var distance = new ActivityValuesBuffer();
            var power = new ActivityValuesBuffer();
            for (var i = 0; i <= 100; i++)
            {
                distance.Add(60.0 * i);
                power.Add(i == 0 ? double.NaN : 200);
            }
            var activity = new ActivityDataBuilder().SetRouteId(1).SetActivityType(ActivityTrainingType.Route).SetDistance(6000)
                .SetTimeSeries(new Dictionary<SydenorAttribute, ActivityValuesBuffer> { [SydenorAttribute.Distance] = distance, [SydenorAttribute.Power] = power })
                .SetRouteCompletionPercentage(1).Build();
            TestEngine.Run(new ActivityUploadApiGatewayOperation(activity).SendAsync(requests, QueueId.Activities));
        }
    }
}
