using System;
using System.Threading;
using Caliburn.Micro;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.AR;
using Sydenor.Backend.Http;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Riding an event against the server stand-in.
    /// </summary>
    public class EventRideTests
    {
        /// <summary>
        /// A lone rider in the group ride's room, connected by the program's multiplayer client to
        /// the server the event's address names, gets its own runtime data back: the program
        /// starts an event ride only once data has come from the server.
        /// </summary>
        [Fact]
        public void ALoneEventRiderGetsItsOwnRuntimeDataBack()
        {
            using var server = new TestServer();
            server.PointSettings();
            var previous = IoC.GetInstance;
            var api = new Sydenor.Backend.Api.ApiManager(new HttpClientFactory());
            IoC.GetInstance = (service, key) => service == typeof(Sydenor.Backend.Api.ApiManager) ? api : null;
            try
            {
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
            finally
            {
                IoC.GetInstance = previous;
            }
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
