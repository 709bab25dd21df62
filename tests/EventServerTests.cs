using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend;
using Sydenor.Backend.AR;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.UI.Dashboard.Event;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Events and instant rides against the server stand-in, through the program's EventManager and
    /// InstantRideManager with the API signed in as the backend's container sets it up.
    /// </summary>
    public class EventServerTests
    {
        /// <summary>
        /// Joining as the events dashboard does: the upcoming events, the race's detail, then
        /// registering with a wrong password (refused with the 4090 the program reads as a wrong
        /// password) and with the right one, after which the race lists the rider.
        /// </summary>
        [Fact]
        public void ARaceIsJoinedWithItsPasswordAfterAWrongOne()
        {
            using var server = new TestServer();
            var events = SignIn(server, out var userId);
            var upcoming = TestEngine.Run(events.GetEventsFromApi(ApiOnlineRaceStatusHelper.CreateFilterFor(EventsListFilter.Upcoming, true), CancellationToken.None));
            var race = TestEngine.Run(events.GetOnlineRaceDetailFromApi(Assert.Single(upcoming).Id, CancellationToken.None));
            Assert.True(race.PasswordRequired);

            var refused = Assert.ThrowsAny<ApiErrorException>(() => TestEngine.Run(events.Register(race, "wrong", CancellationToken.None)));
            Assert.StartsWith("4090", refused.Message);
            TestEngine.Run(events.Register(race, "harbour", CancellationToken.None));

            var joined = TestEngine.Run(events.GetOnlineRaceDetailFromApi(race.Id, CancellationToken.None));
            Assert.Equal(new[] { userId }, joined.RacerIds);
            Assert.Equal(EventRiderStatus.Registered, joined.Racers.Single(r => r.UserId == userId).Status);
        }

        /// <summary>
        /// A running group ride comes with its virtual leader's ride, which the program downloads
        /// and decodes (base64 of gzipped series) into the leader's settings.
        /// </summary>
        [Fact]
        public void TheRunningGroupRideComesWithItsLeadersRide()
        {
            using var server = new TestServer();
            var events = SignIn(server, out _);
            var current = TestEngine.Run(events.GetEventsFromApi(ApiOnlineRaceStatusHelper.CreateFilterFor(EventsListFilter.Current), CancellationToken.None));
            var ride = TestEngine.Run(events.GetGroupRideDetailFromApi(current.Single(e => e.Type == EventType.GroupRide && e.Status == EventStatus.Running).Id, CancellationToken.None));

            var distances = ride.VirtualLeaderSetting.TimeSeries[SydenorAttribute.Distance];
            Assert.True(ride.FreeAccess);
            Assert.Equal(distances.Count, ride.VirtualLeaderSetting.TimeSeries[SydenorAttribute.Power].Count);
            Assert.True(distances.Last() > distances.First());
        }

        /// <summary>
        /// Asking for the next instant ride of one difficulty, as the ride's end does, leaves the
        /// dashboard's list of instant rides whole.
        /// </summary>
        [Fact]
        public void TheNextInstantRideOfOneDifficultyLeavesTheRideListWhole()
        {
            using var server = new TestServer();
            var container = server.SignIn(out _);
            var rides = new InstantRideManager(container.GetInstance<HttpRequestManager>(), container.GetInstance<IEventAggregator>());
            var all = TestEngine.Run(rides.GetInstantRidesAsync());

            Assert.Equal("Tempo Hills", TestEngine.Run(rides.GetNextInstantRideAsync(InstantRideDifficulty.Hard)).Name);
            Assert.Equal(all.Select(r => r.Name), rides.GetInstantRides(out _).Select(r => r.Name));
        }

        /// <summary>
        /// Each event's distance is what its ride covers: its route's length, one lap's for a
        /// multi-lap event (the list shows its laps times it, the ride lays the route out that
        /// often), and any other event is ridden once.
        /// </summary>
        [Fact]
        public void EveryEventsDistanceIsItsRoutesLength()
        {
            using var server = new TestServer();
            var events = SignIn(server, out _);
            foreach (var e in TestEngine.Run(events.GetEventsFromApi(new ApiEventFilter(ApiOnlineRaceStatusHelper.DefaultLimit), CancellationToken.None)))
            {
                var route = TestEngine.Run(new ApiOperationGetRouteDetail(e.RouteId, IoC.Get<ApiManager>()).SendAsync());
                Assert.True(route.RouteInfo.Length == e.Distance && (e.IsMultiLap || e.Laps == 1), e.Name);
            }
        }

        /// <summary>
        /// The events' clock synchronises with the time server that the setting NtpServer names
        /// (host:port), which answers with the server's clock.
        /// </summary>
        [Fact]
        public void EventTimeSynchronisesWithTheTimeServerOfTheSettings()
        {
            using var server = new TestServer();
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-events-test"));
            server.PointSettings();
            var events = new EventManager(1, null, new EventAggregator());

            TestEngine.Run(events.SynchronizeServerTimeAsync());

            Assert.True(events.ServerTimeSynchronized);
            Assert.InRange((events.ServerTimeUtc - DateTime.UtcNow).TotalSeconds, -1, 1);
        }

        /// <summary>
        /// A lone rider in the group ride's room, connected by the program's multiplayer client to
        /// the server the event's address names, gets its own runtime data back: the program
        /// starts an event ride only once data has come from the server.
        /// </summary>
        [Fact]
        public void ALoneEventRiderGetsItsOwnRuntimeDataBack()
        {
            using var server = new TestServer();
            SignIn(server, out _);
            var info = TestEngine.Run(MultiplayerServerInfoDownloader.GetOnlineRace(3, CancellationToken.None));
            var rider = new Rider();
            var client = new Client("test", rider, null);
            client.Start(info.ConnectionString);
            for (var i = 0; i < 300 && rider.Received == null; i++)
            {
                client.Poll();
                Thread.Sleep(10);
            }
            client.Stop();

            Assert.Equal(RiderStatus.Prepared, rider.Received);
        }

        /// <summary>The EventManager of a new rider, signed in as the backend's container sets it up.</summary>
        private static EventManager SignIn(TestServer server, out int userId)
        {
            var container = server.SignIn(out userId);
            return new EventManager(userId, container.GetInstance<HttpRequestManager>(), container.GetInstance<IEventAggregator>());
        }

        /// <summary>A rider waiting for the group ride's start, as the program's event controller sends it.</summary>
        private sealed class Rider : IRouteClientWorker
        {
            public RiderStatus? Received;

            public RoomId RoomId => new RoomId(RideKind.OnlineRace, 3);

            public void FillRidersInfo(RidersInfoMessage msg)
            {
            }

            public void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
            {
                msg.RidersData.Add(new RiderRuntimeData { Id = 7, Status = RiderStatus.Prepared });
            }

            public void UpdateRidersInfo(RidersInfoMessage msg)
            {
            }

            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
            {
                Received = Assert.Single(msg.RidersData).Status;
            }
        }
    }
}
