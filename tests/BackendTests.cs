using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Tests;
using Xunit;
using IHttpClientFactory = Sydenor.Backend.Http.IHttpClientFactory;

namespace Sydenor.Tests
{
    /// <summary>
    /// The backend's rules that the app's jobs rest on: when scheduled work runs again, when a
    /// trial or subscription has ended, how the API's answers and errors are read, how stored
    /// files are checked, how configuration layers override each other, and what a ride's power
    /// samples count for.
    /// </summary>
    public class BackendTests
    {
        /// <summary>
        /// Answers every request with the same status and body, and keeps the last request.
        /// </summary>
        private sealed class FixedAnswerHandler : HttpMessageHandler
        {
            private readonly HttpStatusCode status;
            private readonly string body;

            public FixedAnswerHandler(HttpStatusCode status, string body)
            {
                this.status = status;
                this.body = body;
            }

            /// <summary>
            /// Set by every SendAsync, so after a call the test can check the method and URI of the
            /// request that was sent.
            /// </summary>
            public HttpRequestMessage LastRequest { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                LastRequest = request;
                // Each answer gets a new StringContent, so repeated calls can each read the body,
                // and it carries the request it answers.
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body), RequestMessage = request });
            }
        }

        /// <summary>
        /// Answers every request once Open is set.
        /// </summary>
        private sealed class GatedHandler : HttpMessageHandler
        {
            /// <summary>
            /// Every SendAsync awaits this, so requests stay in flight until the test calls
            /// SetResult; a request that is still queued never reaches the handler.
            /// </summary>
            public readonly TaskCompletionSource<bool> Open = new TaskCompletionSource<bool>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                await Open.Task;
                return new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = request };
            }
        }

        /// <summary>
        /// Both methods ignore extraHandler and wrap the same handler in a new HttpClient, so
        /// whatever client the code under test asks for, its requests end at the test's handler.
        /// </summary>
        private sealed class FixedClientFactory : IHttpClientFactory
        {
            private readonly HttpMessageHandler handler;

            public FixedClientFactory(HttpMessageHandler handler)
            {
                this.handler = handler;
            }

            public HttpClient Create(DelegatingHandler extraHandler = null) => new HttpClient(handler);

            public HttpClient CreateWithUA(DelegatingHandler extraHandler = null) => new HttpClient(handler);

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Loads AppConfig before building the ApiManager, then gives it a factory over the
        /// handler, so the operation's requests are answered by that handler.
        /// </summary>
        private static ApiManager Api(FixedAnswerHandler handler)
        {
            AppConfig.Load();
            return new ApiManager(new FixedClientFactory(handler));
        }

        /// <summary>
        /// A clock the test sets by hand, so elapsed time is exact and no test has to wait.
        /// </summary>
        private sealed class ManualClock : IClock
        {
            public TimeSpan Now { get; set; }
        }

        /// <summary>
        /// Gives every route list as out of date and empty, with no refresh on its way.
        /// </summary>
        private sealed class OutdatedRoutes : IRouteManager
        {
            public Task<RouteDetailData> GetRouteDetailAsync(int routeId) => Task.FromResult<RouteDetailData>(null);

            public RouteInfoData GetRouteInfo(int routeId) => null;

            /// <summary>
            /// Always reports the list as expired and returns it empty, the case where a collection
            /// can only wait for a refresh.
            /// </summary>
            public IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId, out bool expired)
            {
                expired = true;
                return new List<RouteInfoData>();
            }
        }

        /// <summary>
        /// Truncates the remaining time to whole seconds for ExpiresInSeconds. DeviceAllowed is
        /// true, so in these tests only the time decides validity.
        /// </summary>
        private static UserSubscriptionData Subscription(TimeSpan remaining, bool trial = false)
        {
            return new UserSubscriptionData
            {
                IsTrial = trial,
                ExpiresInSeconds = (long)remaining.TotalSeconds,
                LastServerUpdateUtc = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc),
                DeviceAllowed = true
            };
        }

        [Fact]
        public async Task ScheduledWorkRunsOnceThenWaitsForItsInterval()
        {
            var runs = 0;
            // The action always returns Failed, so only the schedule decides whether it runs
            // again.
            var policy = SchedulePolicyFactory.ClockSchedulePolicyAsync(60, _ =>
            {
                runs++;
                return Task.FromResult(ScheduledActionResultFactory.Failed);
            });

            await policy.RunIfScheduled();
            // The second check comes at once, inside the 60-unit interval, so the test expects no
            // second run.
            await policy.RunIfScheduled();
            Assert.Equal(1, runs);

            // A hub error asks for a reconnect at the next check.
            policy.ScheduleNextRun();
            await policy.RunIfScheduled();
            Assert.Equal(2, runs);
        }

        [Fact]
        public void ScheduledWorkFollowsTheScheduleItsResultAsksFor()
        {
            // The first result asks for a custom schedule of 0, so the next check runs again at
            // once. The second asks to stop the scheduler, so the third check does not run, and
            // the third queued result is never dequeued.
            var results = new Queue<ScheduledActionResult>(new[]
            {
                ScheduledActionResultFactory.FailedWithCustomSchedule(0),
                ScheduledActionResultFactory.SuccessfulStopScheduler,
                ScheduledActionResultFactory.Successful
            });
            var runs = 0;
            var policy = SchedulePolicyFactory.ClockSchedulePolicySync(60, () =>
            {
                runs++;
                return results.Dequeue();
            });

            policy.RunIfScheduled();
            policy.RunIfScheduled();
            policy.RunIfScheduled();
            Assert.Equal(2, runs);

            // After a stop, ScheduleNotRun is expected to leave the scheduler stopped, so the
            // count stays at 2.
            policy.ScheduleNotRun();
            policy.RunIfScheduled();
            Assert.Equal(2, runs);
        }

        [Fact]
        public void TrialEndsWhenItsTimeIsUsedUpWhateverTheDeviceDate()
        {
            var clock = new ManualClock { Now = TimeSpan.FromHours(5) };
            // The data was fetched 2 minutes ago with 10 minutes left, so the time left is 10 − 2
            // = 8 minutes.
            var subscription = new UserSubscription(Subscription(TimeSpan.FromMinutes(10), true), clock, TimeSpan.FromMinutes(2));

            Assert.True(subscription.IsValid);
            Assert.True(subscription.IsTrialActive);
            Assert.Equal(TimeSpan.FromMinutes(8), subscription.ExpiresIn);

            // Moving 9 minutes on leaves 8 − 9 = −1 minute, so the trial is expired and no longer
            // valid.
            clock.Now += TimeSpan.FromMinutes(9);
            Assert.True(subscription.IsExpired);
            Assert.False(subscription.IsValid);
            Assert.True(subscription.IsTrialExpired);

            // A device clock set back (negative age) gives no extra time.
            var setBack = new UserSubscription(Subscription(TimeSpan.FromMinutes(10)), clock, TimeSpan.FromDays(-3));
            Assert.Equal(TimeSpan.FromMinutes(10), setBack.ExpiresIn);
        }

        [Fact]
        public void SubscriptionIsNotValidWithoutGrantOrOnADeviceOverTheLimit()
        {
            var clock = new ManualClock();
            // No remaining time is set here, so the test expects no grant and an invalid
            // subscription even though the device is allowed.
            var none = new UserSubscriptionData { LastServerUpdateUtc = DateTime.UtcNow, DeviceAllowed = true };
            Assert.False(new UserSubscription(none, clock, TimeSpan.Zero).IsValid);

            var data = Subscription(TimeSpan.FromDays(30));
            // Thirty days remain, so the subscription has not expired. The device being over the
            // limit is enough to make it invalid.
            data.DeviceAllowed = false;
            var subscription = new UserSubscription(data, clock, TimeSpan.Zero);
            Assert.False(subscription.IsExpired);
            Assert.False(subscription.IsValid);
        }

        [Fact]
        public async Task ErrorAnswerOfTheApiBecomesAnApiErrorWithItsCode()
        {
            // A 400 answer with a JSON error body. The validator is expected to throw
            // ApiErrorException carrying the body's code and message.
            var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                Content = new StringContent("{\"code\":4058,\"message\":\"Workout not found\"}"),
                RequestMessage = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/interval/detail")
            };

            var error = await Assert.ThrowsAsync<ApiErrorException>(() => new BasicResponseValidator().InvokeValidationAsync(response));
            Assert.Equal((int)ApiErrorCode.WorkoutNotFound, error.Error.Code);
            Assert.Equal("Workout not found", error.Error.Message);

            // A body that is not JSON gives no error object. The test expects
            // ApiWrongResponseException instead, carrying the HTTP status.
            var notJson = new HttpResponseMessage(HttpStatusCode.BadGateway)
            {
                Content = new StringContent("<html>bad gateway</html>"),
                RequestMessage = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/route/list")
            };
            var wrong = await Assert.ThrowsAsync<ApiWrongResponseException>(() => new BasicResponseValidator().InvokeValidationAsync(notJson));
            Assert.Equal(HttpStatusCode.BadGateway, wrong.HttpStatusCode);
        }

        [Fact]
        public void UserProfileFromTheApiFallsBackToValidDefaults()
        {
            // Parse turns the text into plain values; the test asserts on the fields below. An ftp
            // of 5000 is expected to be replaced by the default. Weight and country are absent,
            // and the admin role is expected to make the user advanced.
            var json = (IDictionary<string, object>)fastJSON.JSON.Parse(
                "{\"userid\":42,\"username\":\"rider\",\"sex\":\"female\",\"units\":\"metric\",\"ftp\":5000," +
                "\"roles\":[\"admin\"],\"zones\":{\"hr\":[{\"color\":\"ff0000\",\"abs\":150}],\"power\":[]}}");

            var user = UserDataFactory.ParseUser(json);

            Assert.Equal(42, user.Id);
            Assert.Equal(UserGender.Female, user.Gender);
            Assert.Equal(UserData.MmdFtp.Default, user.Ftp);
            Assert.Equal(UserData.MmdWeight.Default, user.Weight, 3);
            Assert.Equal("us", user.CountryCode);
            // Reads the heart-rate zone's "abs" value of 150 through the parsed zones.
            Assert.Equal(150, user.GetZonesForAttribute(Sydenor.Backend.SydenorAttribute.HeartRate)[0].Value);
            Assert.True(user.IsAdvancedUser());
        }

        [Fact]
        public void JsonValuesSentAsNullTextReadAsAbsent()
        {
            // "a" holds the text "null", which the test expects to read as no value. "c" is 2.5
            // and reads as a double.
            var json = (IDictionary<string, object>)fastJSON.JSON.Parse("{\"a\":\"null\",\"b\":\" 7 \",\"c\":2.5}");

            Assert.Null(JsonConvertor.GetIntNullable(json, "a"));
            Assert.Null(JsonConvertor.GetIntNullable(json, "missing"));
            // A missing key gives the supplied default, 3.
            Assert.Equal(3, JsonConvertor.GetInt(json, "missing", 3));
            Assert.Equal(2.5, JsonConvertor.GetDouble(json, "c"));
        }

        [Fact]
        public void StoredFileCheckSumRejectsChangedContent()
        {
            // The test expects a 32-character text hash. A check is expected to accept it in upper
            // case and to reject it for content that differs by one character.
            var hash = SimpleHasher.HashUtf8("{\"Id\":5}");

            Assert.Equal(32, hash.Length);
            Assert.True(SimpleHasher.CheckHashUtf8("{\"Id\":5}", hash.ToUpperInvariant()));
            Assert.False(SimpleHasher.CheckHashUtf8("{\"Id\":6}", hash));
        }

        [Fact]
        public void LaterConfigurationLayersOverrideEarlierOnes()
        {
            var parser = new ConfigParser();
            // A line starting with # is ignored, so the commented ApiUrl never takes effect. The
            // "Local" layer parsed second then replaces ApiUrl; keys it does not set keep their
            // "Release" values.
            parser.ParseString("ApiUrl = https://api.example\n# ApiUrl = commented\nDebugCaching = true\nApiCheckingInterval = 30", "Release");
            parser.ParseString("ApiUrl = http://127.0.0.1:5000\n", "Local");

            Assert.Equal("http://127.0.0.1:5000", parser.GetValue("ApiUrl"));
            Assert.True(parser.GetBoolValue("DebugCaching"));
            Assert.Equal(30, parser.GetIntValue("ApiCheckingInterval", 10));
            // A missing key gives the default passed in.
            Assert.Equal(10, parser.GetIntValue("Missing", 10));

            // After Clear no layer is left, so every key reads as null.
            parser.Clear();
            Assert.Null(parser.GetValue("ApiUrl"));
        }

        [Fact]
        public async Task RetriedRequestIsACopyWithTheSameHeadersOptionsAndBody()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/user/profile")
            {
                Content = new StringContent("ftp=250", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            request.SetJwtToken("token");
            request.SetTimeout(TimeSpan.FromSeconds(7));

            // The copy must be a separate message, because an HttpRequestMessage cannot be sent
            // twice; a retry needs the same JWT header, timeout option, body and content type.
            using (var copy = await request.CloneAsync())
            {
                Assert.NotSame(request, copy);
                Assert.Equal("Bearer token", copy.Headers.Authorization.ToString());
                Assert.Equal(TimeSpan.FromSeconds(7), copy.GetTimeout());
                Assert.Equal("ftp=250", await copy.Content.ReadAsStringAsync());
                Assert.Equal("application/x-www-form-urlencoded", copy.Content.Headers.ContentType.MediaType);
            }
        }

        [Fact]
        public void OnlyChangedSettingsAreSentToTheCloud()
        {
            var stored = new UserSettingsDataRemote { SelectedRouteId = 5 };
            // DeepCopy writes the settings out and reads them back, so the nested route filter is
            // a separate object and changing it leaves stored as it was.
            var changed = fastJSON.JSON.DeepCopy(stored);
            changed.SelectedRouteId = 7;
            changed.LastSelectedRouteFilter.LastRouteFilterCycling.CategoryId = 3;

            // Two top-level changes are expected. SelectedRouteId is reported with its new value
            // 7. The nested CategoryId change is reported under its top-level member,
            // LastSelectedRouteFilter.
            var diff = stored.GetChangedAttributes(changed);

            Assert.Equal(2, diff.Count);
            Assert.Equal(7, diff[nameof(UserSettingsDataRemote.SelectedRouteId)]);
            Assert.True(diff.ContainsKey(nameof(UserSettingsDataRemote.LastSelectedRouteFilter)));
            // A copy with no changes is expected to give an empty diff.
            Assert.Empty(stored.GetChangedAttributes(fastJSON.JSON.DeepCopy(stored)));
        }

        [Fact]
        public void AppStateForTheCompanionAppNamesEnumsInCamelCase()
        {
            // Newtonsoft.Json with no settings is expected to write and read this enum by
            // camel-case name, so the enum's own attributes must give those names.
            Assert.Equal("\"paused\"", Newtonsoft.Json.JsonConvert.SerializeObject(AppStateTrainingState.Paused));
            Assert.Equal(AppStateTrainingState.Running, Newtonsoft.Json.JsonConvert.DeserializeObject<AppStateTrainingState>("\"running\""));
        }
        [Fact]
        public async Task OperationSendsItsQueryAndParsesTheAnswer()
        {
            // An ftp of 260 is kept, unlike the out-of-range 5000 in the profile test.
            var handler = new FixedAnswerHandler(HttpStatusCode.OK, "{\"userid\":7,\"username\":\"leader\",\"ftp\":260,\"roles\":[],\"zones\":{}}");

            var user = await new ApiOperationGetUser(7, Api(handler)).SendAsync();

            Assert.Equal(7, user.Id);
            Assert.Equal(260, user.Ftp);
            Assert.Equal(HttpMethod.Get, handler.LastRequest.Method);
            // The user id is expected to go out as a query string on a GET.
            Assert.EndsWith("/user/profile?userid=7", handler.LastRequest.RequestUri.ToString());
        }

        [Fact]
        public async Task OperationErrorsThrowOrGiveNothingAsTheCallerAsks()
        {
            var handler = new FixedAnswerHandler(HttpStatusCode.NotFound, "{\"code\":4058,\"message\":\"Workout not found\"}");
            var api = Api(handler);

            var error = await Assert.ThrowsAsync<ApiErrorException>(() => new ApiOperationGetUser(7, api).SendAsync());
            Assert.Equal(4058, error.Error.Code);
            // Passing false makes the same failing call give null instead of throwing.
            Assert.Null(await new ApiOperationGetUser(7, api).SendAsync(false));

            // An answer the operation cannot read is a wrong response, not a crash.
            var unreadable = new FixedAnswerHandler(HttpStatusCode.OK, "{\"userid\":7}");
            await Assert.ThrowsAsync<ApiWrongResponseException>(() => new ApiOperationGetUser(7, Api(unreadable)).SendAsync());
        }

        /// <summary>
        /// A request cancelled while it waits in a full queue gives up its place: once the running
        /// request ends, the one queued behind it runs.
        /// </summary>
        [Fact]
        public async Task ARequestCancelledInAFullQueueLetsTheNextOneRun()
        {
            var handler = new GatedHandler();
            // A queue created with 1 for this id. The doc comment above treats a second request as
            // waiting in a full queue.
            var queue = new HttpRequestQueue(QueueId.NetworkChecking, 1, new HttpClient(handler));
            HttpRequestOperation Request(CancellationToken ct) => new HttpRequestOperation(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/ping"), HttpCompletionOption.ResponseContentRead, ct);
            var cancel = new CancellationTokenSource();

            // The first request stays in the handler until the gate opens, and the other two wait
            // behind it.
            var running = queue.AddOperation(Request(CancellationToken.None));
            var cancelled = queue.AddOperation(Request(cancel.Token));
            var next = queue.AddOperation(Request(CancellationToken.None));
            // Cancelling before the gate opens means the second request is cancelled while it
            // waits, not while it is sent.
            cancel.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
            handler.Open.SetResult(true);
            await running;

            // Waiting at most 5 seconds makes the test fail instead of hanging if the third
            // request never runs.
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(5000)));
        }

        /// <summary>
        /// Workouts asked for together (a training plan's) whose request fails give the stored
        /// ones, here none, rather than a crash.
        /// </summary>
        [Fact]
        public async Task WorkoutsWhoseRequestFailsGiveTheStoredOnes()
        {
            // A new folder under the temp path for each run keeps stored workouts from other runs
            // out of this one.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-workouts-test-" + Guid.NewGuid().ToString("N")));
            var api = Api(new FixedAnswerHandler(HttpStatusCode.NotFound, "{\"code\":4058,\"message\":\"Workout not found\"}"));
            var storage = new StorageManager();
            // Keeps the previous resolver, so the finally block can put it back for later tests
            // whatever the assertion does.
            var previous = IoC.GetInstance;
            // Supplies the test's ApiManager and StorageManager to code that resolves them through
            // IoC; any other service resolves to null.
            IoC.GetInstance = (service, key) => service == typeof(ApiManager) ? api : service == typeof(IStorageManager) ? storage : null;
            try
            {
                // The API answers 404 for ids 1 and 2, and the store is empty, so an empty result
                // is expected.
                Assert.Empty(await new WorkoutManager(7).GetWorkoutItemsAsync(new[] { 1, 2 }));
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The favourites collection, whose routes are out of date with no refresh coming within
        /// its second, is empty rather than a failed request.
        /// </summary>
        [Fact]
        public async Task OutdatedFavouritesWithNoRefreshGiveAnEmptyCollection()
        {
            // Only the route manager and an event aggregator are given; the test expects the
            // favourites path to need nothing else.
            var manager = new RouteCollectionManager(new OutdatedRoutes(), null, null, null, new EventAggregator());

            var favourites = await manager.GetCollectionAsync(RouteCollectionType.Favorites);

            Assert.Equal("Favorites", favourites.Name);
            Assert.Empty(favourites.Routes);
        }

        /// <summary>
        /// A training step of exactly one second moves the local rider, the ghosts and the Strava
        /// riders on; only a longer one (a stall or a jump) is skipped.
        /// </summary>
        [Fact]
        public void ARidersOneSecondStepIsTakenAndALongerOneSkipped()
        {
            // ShouldUpdateCurrentValues is private and static on each rider type, so it is found
            // by reflection and invoked with a step of seconds as a double.
            foreach (var rider in new[] { typeof(RealRider), typeof(GhostRider), typeof(StravaRider) })
            {
                var shouldUpdate = rider.GetMethod("ShouldUpdateCurrentValues", BindingFlags.Static | BindingFlags.NonPublic);

                Assert.True((bool)shouldUpdate.Invoke(null, new object[] { 1.0 }));
                Assert.False((bool)shouldUpdate.Invoke(null, new object[] { 1.5 }));
            }
        }

        /// <summary>
        /// A resume resets, on each of the rider's buffers, the moving-average windows that the
        /// pause lasted more than a tenth of: a 3 s pause restarts the power's 5 s window but not
        /// its 30 s one, and a buffer kept without windows (cadence) has none to reset.
        /// </summary>
        [Fact]
        public void AResumeResetsTheWindowsThePauseOutlasted()
        {
            var power = new ActivityPowerBuffer();
            var cadence = new ActivityValuesBuffer();
            for (var i = 0; i < 30; i++)
            {
                power.Add(200);
                cadence.Add(85);
            }

            foreach (var buffer in new[] { power, cadence })
            {
                // The predicate is called with a window size in seconds. For the 5 s window, 3 / 5
                // = 0.6 > 0.1, so it is reset. For the 30 s window, 3 / 30 = 0.1, which is not
                // greater, so it is kept.
                buffer.ResetMovingAvgStats(windowSize => 3.0 / windowSize > 0.1);
            }

            // A reset window holds no samples, so its average is NaN until new samples come.
            Assert.True(double.IsNaN(power.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan5Seconds)));
            Assert.Equal(200, power.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan30Seconds));
            // The cadence buffer has no moving-average windows, so the reset leaves its 30 samples
            // and their average of 85.
            Assert.Equal(85, cadence.Average);
        }

        /// <summary>
        /// A ride's energy (the summary's kJ, its kcal) is that of the power samples the buffer
        /// holds: the seconds before the trainer's power came and those without a reading add none
        /// and take none off, so 150, 150, none and 200 W after two such seconds make 500 J.
        /// </summary>
        [Fact]
        public void ARidesEnergyIsThatOfItsPowerSamples()
        {
            // The buffer is created with 2, for the two seconds before the trainer's power came
            // that the doc comment describes.
            var power = new ActivityPowerBuffer(2);
            Array.ForEach(new[] { 150, 150, double.NaN, 200 }, power.Add);

            Assert.Equal(500, power.GetWork(), 9);
            // The expected value is traced from 500 J: 500 / 1000 = 0.5 kJ, / 4.184 ≈ 0.1195, /
            // 0.24 ≈ 0.498 kcal.
            Assert.Equal(500 / 1000.0 / 4.184 / 0.24, power.GetBurnedKCal(), 9);
        }
    }
}
