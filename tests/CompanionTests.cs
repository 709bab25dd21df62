/*
 * Runs the companion path in both directions. The program's CompAppHub connects over SignalR to a
 * test server, a SignalR client stands in for the companion and invokes hub methods, and the
 * resulting actions arrive as messages on the program's event aggregator. This class handles those
 * messages and completes task sources the test awaits. Two further tests publish companion
 * messages straight onto an aggregator that a stub IoC resolver hands to a ride screen, then check
 * its canvas and the app state.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using PeldaRia.Configurations;
using PeldaRia.UI;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Training;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The companion app and the program meet in the server's hub.
    /// </summary>
    public class CompanionTests : IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>, IHandle<CompAppActionMessage>
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test from continuing inside Handle,
        /// and so inside the aggregator's publish.
        /// </summary>
        private readonly TaskCompletionSource<CompAppActionMessage<CompAppStartWorkoutAction>> started =
            new TaskCompletionSource<CompAppActionMessage<CompAppStartWorkoutAction>>(TaskCreationOptions.RunContinuationsAsynchronously);

        private readonly TaskCompletionSource<CompAppActionMessage> paused = new TaskCompletionSource<CompAppActionMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// TrySetResult ignores later start messages instead of throwing.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartWorkoutAction> message) => started.TrySetResult(message);

        /// <summary>
        /// Only a Pause action completes paused; every other action sent as a plain message is
        /// ignored.
        /// </summary>
        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            if (message.Action == CompAppIncomingActionType.Pause)
            {
                paused.TrySetResult(message);
            }
        }

        [Fact]
        public async Task AnActionOfTheUsersCompanionReachesTheProgram()
        {
            using var server = new TestServer();
            server.PointSettings();
            // The program and the companion connect with the same token, so both connections
            // belong to one user.
            var token = TestServer.Token("u1", "a@b.c");
            var messenger = new EventAggregator();
            messenger.Subscribe(this);
            var tokens = new BasicOAuthTokenService(messenger, new RealDateTimeProvider(), new JwtTokenDataProvider());
            // The service starts from just an access token, and the authentication provider takes
            // the hub connection's credentials from it.
            tokens.Init(new OAuth2Token { AccessToken = token }, null);
            var connection = new SignalRBestHttp(new Uri(server.Url + "/ar"), new SignalRAuthenticationProvider(tokens)) { ReconnectPolicy = new CompAppRetryPolicy() };
            var appState = new SignalRAppStateProvider(new RealDateTimeProvider());
            var hub = new CompAppHub(connection, appState, messenger, BuildConfig.GetInstance(), "1.0.0");
            Assert.True(await hub.ConnectAsync());

            await using var companion = new HubConnectionBuilder().WithUrl(server.Url + "/ar", o => o.AccessTokenProvider = () => Task.FromResult(token)).Build();
            await companion.StartAsync();
            // The companion sends its handshake first and only then an action.
            await companion.InvokeAsync("Handshake", "{\"version\":\"3.1\",\"protocol\":2,\"deviceName\":\"phone\"}");
            await companion.InvokeAsync("CompAppAction", "startWorkout", "{\"itemId\":5,\"routeId\":7}");

            // WaitAsync throws TimeoutException if no start message arrives within 10 s.
            var message = await started.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(CompAppIncomingActionType.StartWorkout, message.Action);
            Assert.Equal(7, message.Data.RouteId);
            Assert.True(hub.ComAppOnline);

            // During the ride the started workout brings, a pause of the companion reaches the program.
            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { WorkoutId = 5, RouteId = 7 });
            await companion.InvokeAsync("CompAppAction", "pause", "");
            await paused.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await hub.DisconnectAsync();
        }

        /// <summary>
        /// The companion's toggleGui hides the ride's GUI (its screen's canvas) and shows it again,
        /// telling the companion each time; a companion that leaves with the GUI hidden brings it back.
        /// </summary>
        [Fact]
        public void TheCompanionHidesAndShowsTheRidesGui()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-companion-test-" + Guid.NewGuid().ToString("N")));
            var previous = IoC.GetInstance;
            var messenger = new EventAggregator();
            var appState = new SignalRAppStateProvider(new RealDateTimeProvider());
            // The resolver answers the aggregator and the app state, so the ride screen uses the
            // same instances the test publishes to and reads.
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : service == typeof(ISignalRAppStateProvider) ? appState : null;
            try
            {
                var ride = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenAppleTv>();
                appState.StartTrainingSessionState(new TrainingPrepareSettingsData { RouteId = 7 });
                var gui = ride.GetComponent<Canvas>();

                // Each ToggleGui action flips the canvas and records the new visibility in the
                // session state; the cast relies on a session having been started.
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                Assert.True(TestEngine.RunUntil(() => !gui.enabled));
                Assert.False(((AppTrainingSessionData)appState.AppState).GuiVisible);
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                Assert.True(TestEngine.RunUntil(() => gui.enabled));
                Assert.True(((AppTrainingSessionData)appState.AppState).GuiVisible);

                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                Assert.True(TestEngine.RunUntil(() => !gui.enabled));
                // A disconnect while the GUI is hidden makes the canvas enabled again.
                messenger.PublishOnCurrentThread(new CompAppConnectionMessage(CompAppState.Disconnected, null));
                Assert.True(TestEngine.RunUntil(() => gui.enabled));

                UnityEngine.Object.Destroy(ride.gameObject);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }

        /// <summary>
        /// The companion's camera actions during a ride on a route without AR are passed over:
        /// the ride's controller has no AR view whose camera they would switch.
        /// </summary>
        [Fact]
        public void CameraActionsOfTheCompanionArePassedOverOnARouteWithoutAr()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-companion-test-" + Guid.NewGuid().ToString("N")));
            var previous = IoC.GetInstance;
            var messenger = new EventAggregator();
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : null;
            try
            {
                // The controller is added to a bare game object, so no AR view exists for it to
                // switch.
                var ride = new GameObject("TrainingScreenDesktop").AddComponent<TrainingScreenController>();

                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeRearView));
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeAutoPanorama));
                // The test has no assertion, so it passes as long as none of the three camera
                // actions throws.
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeFrontView));

                UnityEngine.Object.Destroy(ride.gameObject);
            }
            finally
            {
                IoC.GetInstance = previous;
            }
        }
    }
}
