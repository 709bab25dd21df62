/*
 * Keeps a SignalR hub connection to a companion app and sends it the handshake, application state,
 * ride data, actions and keep-alives, while turning its incoming messages into messages published
 * on the event aggregator. Connect, disconnect and reconnect each go through their own
 * OnlyOneTask<bool> wrapper instead of calling the internal methods directly. Two clock schedulers
 * run only when RefreshAsync is called: one retries connecting and the other sends keep-alives.
 * Network-status messages, hub errors, hub state changes and application pause decide when each
 * scheduler is armed and when the connection is dropped. State changes are queued and drained by
 * one loop at a time, and sends are skipped unless the hub is connected and, for most of them, the
 * companion app has reported itself connected.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Action;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public class CompAppHub :
        BaseSignalRHub, IRefreshable, IHandle<NetworkStatusChangedMessage>
    {
        /// <summary>
        /// Clock period of the reconnect scheduler; a failed ConnectAsync inside its handler leaves
        /// retries to this clock.
        /// </summary>
        private const int ReconnectAttemptRepeatSeconds = 30;
        /// <summary>
        /// Short delay used whenever a reconnect check is pushed out: after a failed connect, after
        /// an error during pause handling, and after an unpause that finds the hub still busy.
        /// </summary>
        private const int CheckReconnectAfterUnpauseSeconds = 2;
        /// <summary>
        /// Used both as the keep-alive clock period and as the first delay after the hub reports
        /// Connected, so the first KeepAlive goes out 60 seconds after connecting.
        /// </summary>
        private const int KeepAliveIntervalSeconds = 60;
        
        /// <summary>
        /// Both schedulers start unscheduled (ScheduleNotRun in the constructor), and their
        /// handlers only run from RefreshAsync through RunIfScheduled.
        /// </summary>
        private readonly SchedulePolicyAsync reconnectScheduler;
        private readonly SchedulePolicyAsync keepAliveScheduler;
        
        private readonly ISignalRAppStateProvider appStateProvider;
        private readonly IBuildConfig buildConfig;
        private readonly string appVersion;
        
        /// <summary>
        /// The public ConnectAsync, DisconnectAsync and private ReconnectAsync route through these
        /// wrappers, built over the matching *InternalAsync methods.
        /// </summary>
        private readonly OnlyOneTask<bool> connectingTask;
        private readonly OnlyOneTask<bool> disconnectingTask;
        private readonly OnlyOneTask<bool> reconnectingTask;
        
        /// <summary>
        /// Starts true so that the first Connected network status starts a connect.
        /// ConnectInternalAsync and DisconnectInternalAsync clear it, and Handle sets it only after
        /// starting the disconnect. While it is true, OnSignalRError does not arm the reconnect
        /// scheduler.
        /// </summary>
        private bool disconnectedByNetwork = true;

        /// <summary>
        /// Pending application states for the companion app. It is cleared when the hub connects,
        /// when the companion app reports Disconnected and after a successful disconnect, so stale
        /// states are not sent to a new session.
        /// </summary>
        private readonly ConcurrentQueue<IAppState> appChangeStateQueue = new ConcurrentQueue<IAppState>();

        /// <summary>
        /// Lets one drain loop of the queue run at a time.
        /// </summary>
        private readonly SemaphoreSlim appChangeStateQueueLock = new SemaphoreSlim(1, 1);

        
        #region Connection

        /// <summary>
        /// Gates the extra Debug and Info logging used throughout the hub.
        /// </summary>
        private static bool Debug => AppConfig.DebugSignalR;

        /// <summary>
        /// Sent in the handshake together with the device name and app version.
        /// </summary>
        public int ProtocolVersion => 2;
        
        #endregion

        #region State
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        public SignalRStateType HubConnectionState => SignalRHubProvider.State;
        public bool HubConnected => HubConnectionState == SignalRStateType.Connected;

        /// <summary>
        /// The hub states treated as a connection in progress; ConnectInternalAsync returns true
        /// without connecting when any of them is current.
        /// </summary>
        public bool HubConnecting =>
            HubConnectionState == SignalRStateType.Authenticating ||
            HubConnectionState == SignalRStateType.Negotiating ||
            HubConnectionState == SignalRStateType.Reconnecting ||
            HubConnectionState == SignalRStateType.Redirected;

        /// <summary>
        /// Written only by SetCompAppConnectionState, and only while the hub is connected. It keeps
        /// its last value after the hub drops.
        /// </summary>
        public CompAppState CompAppConnectionState { get; private set; }
        /// <summary>
        /// Because CompAppConnectionState is not reset when the hub drops, the HubConnected term is
        /// what makes this false then.
        /// </summary>
        public bool ComAppOnline =>
            HubConnected && CompAppConnectionState == CompAppState.Connected;
        #endregion
        
        /// <summary>
        /// Subscribes to the state provider and hub events, then builds the wrappers and
        /// schedulers. The schedulers are left unscheduled until a connect failure, an error, a hub
        /// state change or an unpause arms them.
        /// </summary>
        public CompAppHub(ISignalRProvider signalRProvider, ISignalRAppStateProvider appStateProvider,
            IEventAggregator messenger, IBuildConfig buildConfig, string appVersion) :
            base(signalRProvider, messenger)
        {
            this.appVersion = appVersion;
            this.appStateProvider = appStateProvider;
            this.buildConfig = buildConfig;
            
            //event application state changed: action from app 
            this.appStateProvider.RideDataChanged += OnRideChanged;
            this.appStateProvider.AppStateChanged += OnAppStateChanged;
            
            //send action from CompApp to app
            this.appStateProvider.SendActionEvent += OnSendAction;

            //event connections
            SignalRHubProvider.OnError += OnSignalRError;
            SignalRHubProvider.OnReconnected += OnSignalRReconnected;
            SignalRHubProvider.OnConnectionStateChange += OnHubConnectionStateChanged;
            
            connectingTask = new OnlyOneTask<bool>(ConnectInternalAsync);
            disconnectingTask = new OnlyOneTask<bool>(DisconnectInternalAsync);
            reconnectingTask = new OnlyOneTask<bool>(ReconnectInternalAsync);
            
            // Reconnect handler: ConnectAsync also returns true when the hub is already connected
            // or connecting, so that case stops the scheduler just like a fresh connection does.
            reconnectScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(ReconnectAttemptRepeatSeconds,
                async token =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Reconnecting handler [HubState: {HubConnectionState}]");
                    }
                    if(await ConnectAsync())
                    {
                        Log.Info($"Reconnecting success [HubState: {HubConnectionState}]");
                        return ScheduledActionResultFactory.SuccessfulStopScheduler;
                    }
                    Log.Warn($"Reconnecting failed [HubState: {HubConnectionState}]");
                    return ScheduledActionResultFactory.Failed;
                });
            reconnectScheduler.ScheduleNotRun();
            
            // Keep-alive handler: nothing is sent while the hub is down, but the tick still
            // reports Successful. A send exception is logged and reported as Failed instead of
            // escaping the scheduler.
            keepAliveScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(KeepAliveIntervalSeconds,
                async tick =>
                {
                    try
                    {
                        if (HubConnected)
                        {
                            await SendData("KeepAlive");
                        }
                        return ScheduledActionResultFactory.Successful;
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "KeepAlive failed");
                        return ScheduledActionResultFactory.Failed;
                    }
                });
            keepAliveScheduler.ScheduleNotRun();
        }

        /// <summary>
        /// Any status other than Connected starts a disconnect and marks the drop as
        /// network-caused. A Connected status reconnects only if the last drop was network-caused
        /// and the hub is neither connected nor connecting. For example, with the initial flag
        /// true, the first Connected status starts ConnectAsync.
        /// </summary>
        void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message)
        {
            if (Debug)
            {
                Log.Debug($"Network status change [HubState: {HubConnectionState}]");
            }

            if (message.Status.Status != NetworkCheckingStatusType.Connected)
            {
                DisconnectAsync().AsyncCall();
                // Set after starting the disconnect, because DisconnectInternalAsync clears this
                // flag itself.
                disconnectedByNetwork = true;
                return;
            }
            if (!HubConnected && !HubConnecting && disconnectedByNetwork)
            {
                ConnectAsync().AsyncCall();
            }
        }
        
        /// <summary>
        /// Returns true when the hub is already connected or connecting or the connect succeeded,
        /// and false when the provider's connect threw.
        /// </summary>
        public override async Task<bool> ConnectAsync()
        {
            return await connectingTask.GetOrInvokeAsync().ConfigureAwait(false);
        }

        public override async Task<bool> DisconnectAsync()
        {
            return await disconnectingTask.GetOrInvokeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A null state is sent as an empty string. Exceptions are logged and not rethrown, so the
        /// queue drain loop keeps going after a failed send.
        /// </summary>
        private async Task CompStateUpdateAsync(IAppState appState)
        {
            if(!ComAppOnline)
            {
                return;
            }
            try
            {
                var data = appState == null ? string.Empty : appState.ToJson();
                await SendData("StateUpdate", data);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to send SignalR message with application state update");
            }
        }

        /// <summary>
        /// Gives each scheduler its chance to run its handler if it is due; this is the only place
        /// either handler is invoked.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            await reconnectScheduler.RunIfScheduled();
            await keepAliveScheduler.RunIfScheduled();
        }
        
        /// <summary>
        /// Updates are ignored while the hub is down. The state is assigned before the switch so
        /// that OnAppStateChanged sees ComAppOnline as true and queues the current state for the
        /// newly connected companion app.
        /// </summary>
        private void SetCompAppConnectionState(ConnectionStateData data)
        {
            if(!HubConnected)
            {
                return;
            }
            CompAppConnectionState = data.Status;
            switch (data.Status)
            {
                case CompAppState.Connected:
                    OnAppStateChanged(appStateProvider, new AppStateEventArgs(appStateProvider.AppState));
                    PushConnectionMessage(CompAppState.Connected, data.DeviceInfo);
                    break;
                
                case CompAppState.Disconnected:
                    PushConnectionMessage(CompAppState.Disconnected);
                    
                    //clear queue when comp app is offline send info about current application state.
                    appChangeStateQueue.Clear();
                    break;
            }
        }

        protected override void DoDisposeManaged()
        {
            DisconnectAsync().AsyncCall();
            
            //event application state changed: action from app 
            appStateProvider.AppStateChanged -= OnAppStateChanged;
            appStateProvider.RideDataChanged -= OnRideChanged;
            
            //event connections
            SignalRHubProvider.OnError -= OnSignalRError;
            SignalRHubProvider.OnReconnected -= OnSignalRReconnected;
            SignalRHubProvider.OnConnectionStateChange -= OnHubConnectionStateChanged;

            base.DoDisposeManaged();
        }

        /// <summary>
        /// Steps in order: connect the provider, clear the network flag, register incoming
        /// handlers, send the handshake, then stop reconnect retries. A handshake failure is caught
        /// inside CompHandshakeAsync, so it does not fail the connect.
        /// </summary>
        private async Task<bool> ConnectInternalAsync()
        {
            if (HubConnected || HubConnecting)
            {
                return true;
            }
            Log.Info($"Try to connected [HubState: {HubConnectionState}]");

            try
            {
                await SignalRHubProvider.ConnectAsync().ConfigureAwait(false);
                disconnectedByNetwork = false;
                RegisterIncomingCompAppData();
                await CompHandshakeAsync().ConfigureAwait(false);
                reconnectScheduler.ScheduleNotRun();
                Log.Info($"Connected [HubState: {HubConnectionState}]");
                return true;
            }
            catch (Exception ex)
            {
                // On failure, subscribers get the hub state and the exception text, and a
                // reconnect check is armed 2 seconds out.
                Log.Warn(ex, "SignalR connection to CompApp AR Hub error");
                messenger?.PublishOnCurrentThread(new CompAppHubConnectionChangeStateMessage(
                    SignalRHubProvider.State, ex.Message));
                reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
            }
            return false;
        }

        /// <summary>
        /// Returns false and keeps the queued states when the provider's disconnect throws. On
        /// success the queue is emptied.
        /// </summary>
        private async Task<bool> DisconnectInternalAsync()
        {
            if (Debug)
            {
                Log.Debug($"Try to disconnected [HubState: {HubConnectionState}]");
            }
            try
            {
                disconnectedByNetwork = false;
                await SignalRHubProvider.DisconnectAsync().ConfigureAwait(false);
                appChangeStateQueue.Clear();
                Log.Info($"disconnected [HubState: {HubConnectionState}]");
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"SignalR disconnection from CompApp AR Hub error [HubState: {HubConnectionState}]");
            }
            return false;
        }

        private async Task<bool> ReconnectAsync()
        {
            return await reconnectingTask.GetOrInvokeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The disconnect result is ignored and only the connect result is returned. The
        /// "Reconnected" line is logged whether or not the connect succeeded.
        /// </summary>
        private async Task<bool> ReconnectInternalAsync()
        {
            if (Debug)
            {
                Log.Debug($"Try to reconnect [HubState: {HubConnectionState}]");
            }
            await DisconnectAsync();
            var result = await ConnectAsync();
            Log.Info($"Reconnected [HubState: {HubConnectionState}]");
            return result;
        }

        /// <summary>
        /// Sends device name, app version and protocol as one JSON argument. Exceptions are
        /// swallowed so that both the connect path and the reconnected event carry on.
        /// </summary>
        private async Task CompHandshakeAsync()
        {
            try
            {
                if (Debug)
                {
                    Log.Debug("Try to send handshake for: Device:" +
                              $"{appStateProvider.DeviceName}, Version: {appVersion}, Protocol: {ProtocolVersion}");
                }
                await SendData("Handshake", new CompAppHandshakeData
                {
                    DeviceName = appStateProvider.DeviceName,
                    Version = appVersion,
                    Protocol = ProtocolVersion
                }.ToJson());
                
                if (Debug)
                {
                    Log.Debug("CompApp handshake has been sent successfully.");
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "SignalR Handshake failed, cause: " + ex.Message);
            }
        }

        /// <summary>
        /// A null payload is sent as an empty string, with the action type as a separate argument.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        public async Task SendActionAsync(SendActionType type, ISendActionData data)
        {
            if (!ComAppOnline)
            {
                return;
            }
            try
            {
                var content = data == null ? string.Empty : data.ToJson();
                await SendData("SendAction", type, content);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to send SignalR message with SendAction data");
            }
        }

        /// <summary>
        /// Handled only on tvOS, iOS and Android builds. Pausing stops reconnect retries and
        /// disconnects. Unpausing either defers a 2-second check when the hub is still closing,
        /// connected or connecting, or reconnects at once and arms a 2-second retry if that fails.
        /// Since this is async void, the catch keeps exceptions from escaping to a caller that
        /// cannot observe them.
        /// </summary>
        public async void OnApplicationPause(bool isPaused)
        {
            if (!buildConfig.IsTvOs && !buildConfig.IsIOs && !buildConfig.IsAndroid)
            {
                return;
            }

            if (Debug)
            {
                Log.Debug($"Paused/Unpaused handling started for isPaused:{isPaused} [HubState: {HubConnectionState}]");
            }
            try
            {
                if (isPaused)
                {
                    reconnectScheduler.ScheduleNotRun();
                    await DisconnectAsync();
                }
                else
                {
                    if (HubConnectionState == SignalRStateType.CloseInitiated ||
                        HubConnected || HubConnecting)
                    {
                        if (Debug)
                        {
                            Log.Debug($"Unpaused handling: ComApp still CONNECTED or CONNECTING " +
                                          $"or close connection in progress, check status later [HubState: {HubConnectionState}]");
                        }
                        reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
                    }
                    else
                    {
                        if (Debug)
                        {
                            Log.Debug($"Unpaused handling: Try to reconnect [HubState: {HubConnectionState}]");
                        }
                        if (await ReconnectAsync())
                        {
                            Log.Info($"Unpaused handling: Reconnect success [HubState: {HubConnectionState}]");
                        }
                        else
                        {
                            Log.Warn($"Unpaused handling: Reconnect fail [HubState: {HubConnectionState}]");
                            reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"Paused/Unpaused handling finished by ERROR for isPaused: {isPaused} [HubState: {HubConnectionState}]");
                reconnectScheduler.ScheduleNextRun(CheckReconnectAfterUnpauseSeconds);
            }
        }

        /// <summary>
        /// This method does not check ComAppOnline itself; OnRideChanged does that before calling
        /// it. A null payload becomes an empty string.
        /// </summary>
        private async Task RideDataUpdateAsync(AppTrainingData rideData)
        {
            try
            {
                var content = rideData == null ? string.Empty : rideData.ToJson();
                await SendData("RideData", content);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to send SignalR message with ride data update to CompApp.");
            }
        }

        /// <summary>
        /// Runs on every successful connect, before the handshake. ConnectionState drives the
        /// companion app's status, CompAppAction is parsed into an action message, and
        /// CompAppStateUpdate is published as the raw string.
        /// </summary>
        private void RegisterIncomingCompAppData()
        {
            SignalRHubProvider.On<ConnectionStateData>("ConnectionState", data =>
            {
                SetCompAppConnectionState(data);
                if (Debug)
                {
                    Log.Info($"SignalR incoming action:Method-ConnectionState;Data-{data}");   
                }
            });

            SignalRHubProvider.On<string, string>("CompAppAction", (action, data) =>
            {
                if (Debug)
                {
                    Log.Info("SignalR incoming action:Method-CompAppAction;Action-" +
                             $"{action},Data-{data}");   
                }
                try
                {
                    // Unknown or null action names make the factory throw; the catch logs them
                    // with their data and drops them.
                    var msg = CompAppIncomingDataFactory.CreateMessage(action, data);
                    ProcessMessage(msg);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, $"Unable to process incoming SignalR action message - action [{action}], msgData [{data}]");
                }
            });
            
            SignalRHubProvider.On<string>("CompAppStateUpdate", appState =>
            {
                messenger?.PublishOnCurrentThread(new CompAppStateUpdateMessage(appState));
                if (Debug)
                {
                    Log.Info("SignalR incoming action:Method-CompAppStateUpdate;Data-" + appState);
                }
            });
        }

        /// <summary>
        /// States raised while the companion app is offline are dropped rather than queued. The
        /// drain is started without awaiting, so the event handler returns at once.
        /// </summary>
        private void OnAppStateChanged(object sender, AppStateEventArgs appState)
        {
            if(!ComAppOnline)
            {
                return;
            }
            appChangeStateQueue.Enqueue(appState.AppState);
            ProcessAppChangeStateQueue().AsyncCall();
        }

        private async Task ProcessAppChangeStateQueue()
        {
            // One loop at a time runs until the queue is empty; a state enqueued while a send is
            // awaited is picked up by that loop or by the next one, after it.
            await appChangeStateQueueLock.WaitAsync();
            try
            {
                while (appChangeStateQueue != null && appChangeStateQueue.Count != 0)
                {
                    // Another thread can Clear the queue between the Count check and this call, so
                    // a failed dequeue just sends the loop back to recheck Count.
                    if (appChangeStateQueue.TryDequeue(out var appState))
                    {
                        await CompStateUpdateAsync(appState);
                    }
                }
            }
            finally
            {
                appChangeStateQueueLock.Release();
            }
        }
        
        private void OnRideChanged(object sender, RideDataEventArgs rideData)
        {
            if (ComAppOnline)
            {
                RideDataUpdateAsync(rideData.RideData).AsyncCall();
            }
        }

        /// <summary>
        /// When the hub is connected, the first keep-alive is armed and states left over from
        /// before are cleared; the current state is sent once the companion app reports Connected.
        /// Otherwise keep-alives stop and subscribers are told the companion app is disconnected.
        /// The hub state is published in both cases.
        /// </summary>
        private void OnHubConnectionStateChanged()
        {
            if (HubConnected)
            {
                keepAliveScheduler.ScheduleNextRun(KeepAliveIntervalSeconds);
                appChangeStateQueue.Clear();

            }
            else
            {
                keepAliveScheduler.ScheduleNotRun();
                PushConnectionMessage(CompAppState.Disconnected);
            }
            messenger?.PublishOnCurrentThread(new CompAppHubConnectionChangeStateMessage(SignalRHubProvider.State));
        }

        /// <summary>
        /// The send is started without awaiting; SendActionAsync logs its own failures.
        /// </summary>
        private void OnSendAction(object sender, SendActionEventArgs sendAction)
        {
            if (ComAppOnline)
            {
                SendActionAsync(sendAction.Type, sendAction.Data);
            }
        }

        /// <summary>
        /// After an error that did not come from a network drop, the reconnect scheduler is armed
        /// with no delay argument. After a network drop, reconnecting is left to the next Connected
        /// network status.
        /// </summary>
        private void OnSignalRError(string errMsg)
        {
            if(!disconnectedByNetwork)
            {
                reconnectScheduler.ScheduleNextRun();
            }
            Log.Warn($"SignalR AR Hub error {errMsg}.");
        }

        /// <summary>
        /// The handshake is re-sent after the provider reconnects by itself, because that path does
        /// not go through ConnectInternalAsync.
        /// </summary>
        private async void OnSignalRReconnected()
        {
            await CompHandshakeAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns silently while the hub is down, so every send is then a no-op. Exceptions from
        /// SendAsync reach the callers, and each of them catches and logs.
        /// </summary>
        private async Task SendData(string method, params object[] data)
        {
            if(!HubConnected)
            {
                return;
            }
            await SignalRHubProvider.SendAsync(method, data);
            if (Debug)
            {
                // String.Concat joins the arguments with no separator, so the logged data runs
                // them together.
                Log.Info($"SignalR outgoing event:Method-{method};Data-{String.Concat(data)}");
            }
        }

        /// <summary>
        /// A missing device info is replaced with an empty instance, so subscribers never receive
        /// null data.
        /// </summary>
        private void PushConnectionMessage(CompAppState action, CompAppDeviceInfoData data = null)
        {
            if(data == null) {data = new CompAppDeviceInfoData();}
            messenger?.PublishOnCurrentThread(new CompAppConnectionMessage(action, data));
        }

        /// <summary>
        /// Start actions are published only when no ride is active, and any other action only when
        /// a ride is active. In each mismatched case the current state is re-sent so the companion
        /// app can resync. For example, startRace during a ride is rejected and resent, while pause
        /// with no ride is also rejected and resent.
        /// </summary>
        internal void ProcessMessage(CompAppActionMessage message)
        {
            if (message.Action.IsStartTrainingSessionAction())
            {
                if (appStateProvider.AppState.State == AppStateType.NoRide)
                {
                    messenger?.PublishOnCurrentThread(message);
                    return;
                }
                ForceSendAppState();
                Log.Warn($"Duplicity start of {message.Action} from CompApp when current app state is in ride.");
                return;
            }
            
            //this part is for actions when command start seems to be lost.
            if (!message.Action.IsStartTrainingSessionAction() && appStateProvider.AppState.State != AppStateType.NoRide)
            {
                messenger?.PublishOnCurrentThread(message);
                return;
            }
            
            ForceSendAppState();
            Log.Warn("The incoming action message can not be processed because app state do not allow " +
                     $"to process this message. State [{appStateProvider.AppState.State}], action message type [{message.Action}]");
        }

        /// <summary>
        /// Goes through OnAppStateChanged, so nothing is queued unless the companion app is online.
        /// </summary>
        private void ForceSendAppState()
        {
            OnAppStateChanged(appStateProvider, new AppStateEventArgs(appStateProvider.AppState));
        }
    }
}
