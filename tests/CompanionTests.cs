/*
 * Tests for the companion link, exercised at three levels. The first test runs the program's hub
 * over a real SignalR connection to the test server, with a second client playing the companion;
 * this class subscribes to the messenger, and its two handlers complete the awaited completion
 * sources. The second test puts HeldStateUpdates under the hub to control when each StateUpdate
 * send finishes. The UI tests swap IoC.GetInstance for a resolver that returns the test's
 * messenger and state provider, publish companion messages directly, and restore the resolver in
 * finally.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Dialog.RideNext;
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
        /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline inside the
        /// messenger's publish call that completes this source.
        /// </summary>
        private readonly TaskCompletionSource<CompAppActionMessage<CompAppStartWorkoutAction>> started =
            new TaskCompletionSource<CompAppActionMessage<CompAppStartWorkoutAction>>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Completed only by a Pause action; every other non-generic companion action is ignored.
        /// </summary>
        private readonly TaskCompletionSource<CompAppActionMessage> paused = new TaskCompletionSource<CompAppActionMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// TrySetResult rather than SetResult, so a repeated startWorkout message is dropped
        /// instead of throwing InvalidOperationException.
        /// </summary>
        void IHandle<CompAppActionMessage<CompAppStartWorkoutAction>>.Handle(CompAppActionMessage<CompAppStartWorkoutAction> message) => started.TrySetResult(message);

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
            // Disposal at the end of the test stops the server after both connections are done
            // with it.
            using var server = new TestServer();
            server.PointSettings();
            // One token serves both the program's token service and the companion's connection, so
            // both sides authenticate as the same user u1.
            var token = TestServer.Token("u1", "a@b.c");
            var messenger = new EventAggregator();
            // Must happen before the companion acts, or the handlers above would miss the
            // messages.
            messenger.Subscribe(this);
            var tokens = new BasicOAuthTokenService(messenger, new RealDateTimeProvider(), new JwtTokenDataProvider());
            tokens.Init(new OAuth2Token { AccessToken = token }, null);
            var connection = new SignalRBestHttp(new Uri(server.Url + "/ar"), new SignalRAuthenticationProvider(tokens)) { ReconnectPolicy = new CompAppRetryPolicy() };
            var appState = new SignalRAppStateProvider(new RealDateTimeProvider());
            var hub = new CompAppHub(connection, appState, messenger, BuildConfig.GetInstance(), "1.0.0");
            // The program is connected before the companion starts, so the actions below find it
            // online.
            Assert.True(await hub.ConnectAsync());

            await using var companion = new HubConnectionBuilder().WithUrl(server.Url + "/ar", o => o.AccessTokenProvider = () => Task.FromResult(token)).Build();
            await companion.StartAsync();
            // The handshake is sent before any action.
            await companion.InvokeAsync("Handshake", "{\"version\":\"3.1\",\"protocol\":2,\"deviceName\":\"phone\"}");
            await companion.InvokeAsync("CompAppAction", "startWorkout", "{\"itemId\":5,\"routeId\":7}");

            // WaitAsync bounds the wait and throws TimeoutException after 10 s if no start action
            // arrives.
            var message = await started.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(CompAppIncomingActionType.StartWorkout, message.Action);
            Assert.Equal(7, message.Data.RouteId);
            Assert.True(hub.ComAppOnline);

            // During the ride the started workout brings, a pause of the companion reaches the program.
            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { WorkoutId = 5, RouteId = 7 });
            // An empty payload goes to the non-generic handler, which completes paused only for
            // Pause.
            await companion.InvokeAsync("CompAppAction", "pause", "");
            await paused.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await hub.DisconnectAsync();
        }

        /// <summary>
        /// App states go to the companion one at a time: a state that changes while the previous
        /// one is still being sent waits for that send.
        /// </summary>
        [Fact]
        public async Task AppStatesGoToTheCompanionOneAtATime()
        {
            var provider = new HeldStateUpdates();
            var appState = new SignalRAppStateProvider(new RealDateTimeProvider());
            // The fake provider replaces the network link, so the test alone decides when a send
            // finishes.
            var hub = new CompAppHub(provider, appState, new EventAggregator(), BuildConfig.GetInstance(), "1.0.0");
            Assert.True(await hub.ConnectAsync());
            // Invokes the handler the hub registered for ConnectionState; the dictionary lookup
            // throws if the hub never called On for that name.
            provider.Receive("ConnectionState", new ConnectionStateData { Status = CompAppState.Connected });
            // This first StateUpdate send stays pending because its completion source has not been
            // completed.
            Assert.True(await provider.Sent.WaitAsync(TimeSpan.FromSeconds(10)));

            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { RouteId = 7 });
            // A 500 ms wait that returns false shows the state change produced no second send
            // while the first is still pending.
            Assert.False(await provider.Sent.WaitAsync(TimeSpan.FromMilliseconds(500)));
            // The queue holds only that first send, so this dequeues the pending one.
            provider.Sends.TryDequeue(out var first);
            first.SetResult(null);
            // Once the first send completes, the held-back state is sent.
            Assert.True(await provider.Sent.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// A hub link that is connected at once and holds each StateUpdate send until the test
        /// ends it.
        /// </summary>
        private sealed class HeldStateUpdates : ISignalRProvider
        {
            /// <summary>
            /// Keyed by method name; a second On for the same name replaces the earlier handler.
            /// </summary>
            private readonly ConcurrentDictionary<string, Delegate> handlers = new ConcurrentDictionary<string, Delegate>();

            /// <summary>
            /// One completion source per StateUpdate send, in send order.
            /// </summary>
            public readonly ConcurrentQueue<TaskCompletionSource<object>> Sends = new ConcurrentQueue<TaskCompletionSource<object>>();

            /// <summary>
            /// Starts at zero and is released once per StateUpdate send, so each successful
            /// WaitAsync accounts for exactly one send.
            /// </summary>
            public readonly SemaphoreSlim Sent = new SemaphoreSlim(0);

            /// <summary>
            /// The empty accessors discard subscriptions, so these events never fire.
            /// </summary>
            public event Action OnConnectionStateChange { add { } remove { } }
            public event Action<string> OnError { add { } remove { } }
            public event Action OnReconnected { add { } remove { } }
            public SignalRStateType State { get; private set; }
            public BestHTTP.SignalRCore.IAuthenticationProvider AuthenticationProvider => null;
            public BestHTTP.SignalRCore.IRetryPolicy ReconnectPolicy { get; set; }

            /// <summary>
            /// The cast throws InvalidCastException if the handler was registered with a parameter
            /// type other than T.
            /// </summary>
            public void Receive<T>(string methodName, T data) => ((Action<T>)handlers[methodName])(data);

            public Task ConnectAsync()
            {
                // State reports Connected from the first connect onward; DisconnectAsync leaves it
                // unchanged.
                State = SignalRStateType.Connected;
                return Task.CompletedTask;
            }

            public Task DisconnectAsync() => Task.CompletedTask;

            public Task<object> SendAsync(string target, params object[] args) => SendAsync(target, CancellationToken.None, args);

            public Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args)
            {
                // Every target other than StateUpdate completes at once with null.
                if (target != "StateUpdate")
                {
                    return Task.FromResult<object>(null);
                }
                // Asynchronous continuations keep the test's SetResult from running the hub's
                // continuation inline on the test thread.
                var send = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                Sends.Enqueue(send);
                // Released after Enqueue, so a test woken by Sent always finds the send already
                // queued.
                Sent.Release();
                return send.Task;
            }

            public void On(string methodName, Action callback) => handlers[methodName] = callback;
            public void On<T1>(string methodName, Action<T1> callback) => handlers[methodName] = callback;
            public void On<T1, T2>(string methodName, Action<T1, T2> callback) => handlers[methodName] = callback;
            public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback) => handlers[methodName] = callback;
        }

        /// <summary>
        /// The companion's toggleGui hides the ride's GUI (its screen's canvas) and shows it again,
        /// telling the companion each time; a companion that leaves with the GUI hidden brings it back.
        /// </summary>
        [Fact]
        public void TheCompanionHidesAndShowsTheRidesGui()
        {
            // A fresh temp directory per run, 32 hex digits with no hyphens, keeps runs from
            // sharing stored data.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-companion-test-" + Guid.NewGuid().ToString("N")));
            // Saved so that finally restores the global resolver for other tests.
            var previous = IoC.GetInstance;
            var messenger = new EventAggregator();
            var appState = new SignalRAppStateProvider(new RealDateTimeProvider());
            // Everything other than these two services resolves to null.
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : service == typeof(ISignalRAppStateProvider) ? appState : null;
            try
            {
                var ride = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenAppleTv>();
                // A session state must exist for AppState to be the AppTrainingSessionData cast
                // below.
                appState.StartTrainingSessionState(new TrainingPrepareSettingsData { RouteId = 7 });
                var gui = ride.GetComponent<Canvas>();

                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                // The message is delivered synchronously, but the canvas changes in a later frame,
                // so RunUntil advances frames until the condition holds.
                Assert.True(TestEngine.RunUntil(() => !gui.enabled));
                Assert.False(((AppTrainingSessionData)appState.AppState).GuiVisible);
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                Assert.True(TestEngine.RunUntil(() => gui.enabled));
                Assert.True(((AppTrainingSessionData)appState.AppState).GuiVisible);

                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.ToggleGui));
                Assert.True(TestEngine.RunUntil(() => !gui.enabled));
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
        /// The companion's End for the ride-next dialog while another screen covers the ride is
        /// passed over, as a click there is: the dialog stays for the end or next that comes later.
        /// </summary>
        [Fact]
        public void TheCompanionsEndLeavesTheRideNextDialogWhileAnotherScreenCoversTheRide()
        {
            // Not in a using block; disposal in finally runs on a pool thread whose task
            // TestEngine.Run waits for.
            var server = new TestServer();
            try
            {
                server.StartProgram("program-ride-next-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("ride.next@example.com", "secret1", false));
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                var ride = UIRect.Create<UIScreen>(null, "ride");
                ride.KeepActive = true;
                screens.Push(ride);
                // The dialog is a child of the ride screen, so the menu pushed next covers it
                // together with the ride.
                var dialog = UIRect.Create<RideNextView>(ride.transform, nameof(RideNextView));
                var ended = false;
                // Records whether the companion's end reached the dialog's main button.
                dialog.MainButtonClickAction = () => ended = true;
                screens.Push(UIRect.Create<UIScreen>(null, "menu"));

                IoC.Get<IEventAggregator>().PublishOnCurrentThread(new CompAppActionMessage<CompAppDialogActionData>(CompAppIncomingActionType.DialogAction, "{\"dialog\":\"rideNextDialogJustRide\",\"action\":\"end\"}"));
                // One frame gives the dialog its chance to react.
                EngineHost.Frame();

                Assert.False(ended);
                // Unity's overloaded comparison makes a destroyed dialog equal null, so this
                // checks that the dialog still exists.
                Assert.True(dialog != null);
                UnityEngine.Object.Destroy(screens.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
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
            // Only the messenger resolves; any other lookup gets null.
            IoC.GetInstance = (service, key) => service == typeof(IEventAggregator) ? messenger : null;
            try
            {
                // A bare controller on an empty object has no AR view attached.
                var ride = new GameObject("TrainingScreenDesktop").AddComponent<TrainingScreenController>();

                // The test passes if none of the three camera actions throws.
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeRearView));
                messenger.PublishOnCurrentThread(new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeAutoPanorama));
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
