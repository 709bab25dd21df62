/*
 * Base multiplayer controller that owns a network client and keeps a table of remote riders keyed
 * by user id. Update must be called repeatedly: it sweeps out riders that went quiet, then starts
 * the client, ends it or polls it. Rider info and runtime data arrive separately; runtime data for
 * an unknown rider is buffered and its info requested, and the buffered data is applied once that
 * info creates the rider. Client state changes drive the reconnection timing. The runtime data
 * send period is recomputed whenever the rider count or the client's MTU changes.
 */
using MPCommon;
using MPCommon.Messages;
using MPCommon.Monitoring;
using PeldaRia.Trajectories;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Network.Monitoring;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerWatch : EventAggregatorSubscriber, IRouteClientWorker
    {
        /// <summary>
        /// Minimum gap between connection attempts; the disconnect handlers reset the last attempt
        /// time so the gap is skipped.
        /// </summary>
        private const int ReconnectIntervalInSec = 60;

        private readonly int routeId;
        private readonly Trajectory trajectory;
        /// <summary>
        /// Runtime data received before the matching rider info, keyed by rider id, waiting for
        /// AddOrUpdateRiderInfo.
        /// </summary>
        private readonly Dictionary<int, RiderRuntimeData> notMatchRuntimeData = new Dictionary<int, RiderRuntimeData>();
        private readonly NetworkRuntimeDataUpdatePeriod runtimeDataUpdatePeriod;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected Client Client => client;
        /// <summary>
        /// Remote riders keyed by user id; their count feeds the send period calculation.
        /// </summary>
        protected readonly Dictionary<int, NetRider> riderInfos = new Dictionary<int, NetRider>();

        /// <summary>
        /// Time of the first rider info message; it stays MinValue until then and is set only once.
        /// </summary>
        protected DateTime infosUpdated = DateTime.MinValue;
        private static bool Debug => Log.IsDebugEnabled && Settings.AppConfig.DebugNetworkController;

        private DateTime lastDisconnectCheck = DateTime.UtcNow;
        private DateTime lastConnectionAttempt = DateTime.MinValue;

        private Client client;
        /// <summary>
        /// MTU the send period was last computed for; reset to 0 with each new client so the first
        /// runtime data recomputes the period.
        /// </summary>
        private long lastUsedMtuSize;
        private ClientState lastClientState;
        /// <summary>
        /// Records a first ServerRefusedRiderAlreadyConnected, which is retried silently before the
        /// state is ever reported.
        /// </summary>
        private bool alreadyFlagReceived;

        public event Action<NetRider> RiderConnected;
        public event Action<NetRider> RiderDisconnected;
        public event Action<ClientState> ClientConnectionStateChanged;

        public DateTime LastNetworkDisconnectTimestamp { get; private set; } = DateTime.MinValue;
        public bool DataReceived { get; private set; }
        public MpSessionMonitor MpSessionMonitor { get; }
        protected int? ForceMalePresetId { get;  set; }
        protected int? ForceFemalePresetId { get;  set; }

        private string EndPoint { get; }
        private string ClientAppId { get; }
        public ConnectionLimitationStatus ConnectionLimitation { get; protected set; }

        /// <summary>
        /// Reports 0 while there is no client or it is not connected.
        /// </summary>
        public uint ClientLatency
        {
            get
            {
                if (client == null || client.State != ClientState.Connected)
                    return 0;

                return client.Latency;
            }
        }

        /// <summary>
        /// True, if we try to connect to MP but the app version is too old or this user is banned
        /// </summary>
        protected bool NeedAppUpdateOrBanned { get; private set; }

        /// <summary>
        /// For route and group rides true, but for race and group ride watch is false
        /// </summary>
        protected virtual bool RemoveDisconnectedRiders => true;

        /// <summary>
        /// Settings and their trajectory are required; the other values are copied as given, and an
        /// empty endpoint later keeps the client from starting.
        /// </summary>
        public NetworkControllerWatch(NetworkControllerSetting settings, IEventAggregator messenger) : base(messenger, true)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings), "MP settings can not be null");

            trajectory = settings.Trajectory ?? throw new ArgumentNullException(nameof(Trajectory), "Trajectory property of settings can not be null");
            routeId = settings.RouteId;
            EndPoint = settings.MpEndPointUrl;
            ClientAppId = settings.MpClientAppId;
            ConnectionLimitation = settings.ConnectionLimitation;
            ForceMalePresetId = settings.ForceMalePresetId;
            ForceFemalePresetId = settings.ForceFemalePresetId;
            runtimeDataUpdatePeriod = new NetworkRuntimeDataUpdatePeriod();

            MpSessionMonitor = new MpSessionMonitor();
        }
        private void StartClient()
        {
            // Does nothing if a client already exists or no endpoint is set.
            if (client != null || string.IsNullOrEmpty(EndPoint))
                return;

            // HasFlag with both flags requires both limitations, so a client is still started when
            // only one direction is limited.
            if (ConnectionLimitation.HasFlag(ConnectionLimitationStatus.OutgoingLimitation | ConnectionLimitationStatus.IncomingLimitation))
            {
                return;
            }

            // Attempts are spaced at least 60 seconds apart; a negative elapsed time, e.g. after
            // the clock moves back, allows an immediate attempt.
            var secondsSinceLastConnection = DateTime.UtcNow.Subtract(lastConnectionAttempt).TotalSeconds;
            if (secondsSinceLastConnection >= 0 && secondsSinceLastConnection < ReconnectIntervalInSec)
                return;

            lastConnectionAttempt = DateTime.UtcNow;
            lastUsedMtuSize = 0;

            client = new Client(ClientAppId,this, MpSessionMonitor);
            // The state handler is attached before Start so state changes raised during start-up
            // reach it.
            client.StateChanged += Client_StateChanged;

            client.Start(EndPoint);
        }

        public void EndClient()
        {
            // Cleared so that DataReceived reflects only data from the next client.
            DataReceived = false;
            if (client != null)
            {
                // Detaching first means the stopped client's state changes no longer reach
                // Client_StateChanged.
                client.StateChanged -= Client_StateChanged;
                client.Stop();
                client = null;
            }
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // Repeated notifications of the same state are ignored.
            if (lastClientState == e)
                return;

            lastClientState = e;

            switch (e)
            {
                case ClientState.Connecting:
                    ClientConnectionStateChanged?.Invoke(e);
                    break;
                case ClientState.Connected:
                    // A successful connection clears the timestamp set by a network drop.
                    LastNetworkDisconnectTimestamp = DateTime.MinValue;
                    ClientConnectionStateChanged?.Invoke(e);
                    break;
                // Old app versions and bans set NeedAppUpdateOrBanned, which stops Update from
                // starting clients again.
                case ClientState.ServerRefusedOldClient:
                    NeedAppUpdateOrBanned = true;
                    ClientConnectionStateChanged?.Invoke(e);
                    UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerOldVersion");
                    EndClient();
                    break;
                case ClientState.Banned:
                    NeedAppUpdateOrBanned = true;
                    ClientConnectionStateChanged?.Invoke(e);
                    UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerRoomBan");
                    EndClient();
                    break;
                case ClientState.ServerRefusedRiderAlreadyConnected:
                    if (alreadyFlagReceived)
                    {
                        ClientConnectionStateChanged?.Invoke(e);
                        UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerRiderAlreadyConnected");
                    }
                    else
                    {
                        //set time to NOT exceed one minute by calling EndClient with property below
                        alreadyFlagReceived = true;
                        // With the 60 second interval, backdating by 55 seconds allows the next
                        // attempt about 5 seconds later; a second refusal is reported instead.
                        lastConnectionAttempt = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(55));
                    }
                    EndClient();
                    break;
                case ClientState.DisconnectedByClient:
                    ClientConnectionStateChanged?.Invoke(e);
                    // MinValue makes the next Update reconnect without waiting for the interval.
                    lastConnectionAttempt = DateTime.MinValue;
                    EndClient();
                    break;
                case ClientState.DisconnectedByNetwork:
                    ClientConnectionStateChanged?.Invoke(e);
                    // Network drops record their time before the client is ended, and reconnection
                    // is allowed at once.
                    LastNetworkDisconnectTimestamp = DateTime.UtcNow;
                    lastConnectionAttempt = DateTime.MinValue;
                    EndClient();
                    break;
            }
        }

        protected virtual bool ShouldClientStart()
        {
            // Derived classes add conditions; the base blocks starting only after an old-version
            // or ban refusal.
            return !NeedAppUpdateOrBanned;
        }

        public virtual void Update()
        {
            // Inactive riders are swept on every call, even while no client is running.
            RemoveInactiveUsers();

            if (client == null)
            {
                if (!ShouldClientStart())
                    return;

                StartClient();
            }
            else
            {
                //maybe we are going back from train to overview => outgoing is limited and other state maybe again incoming is not limited
                if (!ShouldClientStart())
                {
                    // A running client is ended as soon as ShouldClientStart stops holding, and is
                    // polled only while it still holds.
                    EndClient();
                }
                else
                {
                    client.Poll();
                }
            }
        }

        private void RemoveInactiveUsers()
        {
            // Riders are kept when a subclass opts out of removal.
            if (!RemoveDisconnectedRiders)
                return;

            var lastCheckLapsed = DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;

            // Runs at most every 5 seconds; a negative gap after a clock change forces a sweep.
            if (lastCheckLapsed >= 0 && lastCheckLapsed <= 5)
                return;

            lastDisconnectCheck = DateTime.UtcNow;

            var updateNecessity = false;
            var disconnectedLastTime = 120;
            // Riders silent longer than 30 low-rate periods, capped at 120 seconds, are dropped: a
            // period of 2 gives 60 seconds, and one of 5 reaches the 120 cap.
            var disconnectLimit = Math.Min(runtimeDataUpdatePeriod.LowRatePeriod * 30, disconnectedLastTime);

            // Iterates over a copy because riders are removed from the dictionary inside the loop.
            foreach (var netRider in riderInfos.Values.ToArray())
            {
                if (netRider.TimeSinceLastNetworkUpdate.TotalSeconds > disconnectLimit)
                {
                    OnRiderDisconnected(netRider);
                    riderInfos.Remove(netRider.UserId);
                    updateNecessity = true;
                }
            }

            if (updateNecessity)
            {
                // The send period is recomputed once after all removals.
                UpdateNetworkPeriod();
            }
        }

        public virtual RoomId RoomId => new RoomId(RideKind.Route, routeId);

        public virtual void FillRidersInfo(RidersInfoMessage msg) { }

        public virtual void FillRidersRuntimeData(RidersRuntimeDataMessage msg) { }

        protected virtual NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            // New riders get default physical settings and a weight of 75; only the id, avatar and
            // gender come from the info.
            if (!riderInfos.TryGetValue(info.Id, out var netRider))
            {
                var settings = new NetRiderSettings
                {
                    BikePhysicalModelProperties = BikePhysicalModelProperties.DefaultRoad,
                    Weight = 75,
                    UserId = info.Id,
                    Route = trajectory,
                    RuntimeDataUpdatePeriod = runtimeDataUpdatePeriod,
                    AvatarSetup = info.AvatarInfo.ToAvatarSetup(),
                    ForceMalePresetId = ForceMalePresetId,
                    ForceFemalePresetId = ForceFemalePresetId,
                    RiderGender = (UserGender)((int)info.Gender == 0 ? 0 : 1)
                };
                riderInfos.Add(info.Id, netRider = new NetRider(settings));

                // A new rider changes the rider count, so the send period is recomputed.
                UpdateNetworkPeriod();
            }

            UpdateNetRiderWithNetworkInfo(netRider, info);

            // Runtime data buffered before this info arrived is applied now, then removed so it is
            // not applied again.
            if (notMatchRuntimeData.TryGetValue(info.Id, out var runtimeData))
            {
                UpdateDataForNetRider(netRider, runtimeData);
                notMatchRuntimeData.Remove(info.Id);
            }

            return netRider;
        }

        protected virtual void UpdateNetRiderWithNetworkInfo(NetRider rider, RiderInfo info)
        {
            rider.UpdateWithNetworkInfo(info, false);
        }

        public virtual void UpdateRidersInfo(RidersInfoMessage msg)
        {
            DataReceived = true;

            // Recorded only for the first info message.
            if (infosUpdated == DateTime.MinValue)
                infosUpdated = DateTime.UtcNow;

            // Under incoming limitation, the info counts as received, but no riders are added or
            // updated.
            if (ConnectionLimitation.HasFlag(ConnectionLimitationStatus.IncomingLimitation))
            {
                return;
            }

            foreach (var info in msg.Riders)
            {
                AddOrUpdateRiderInfo(info);
            }
        }

        protected virtual void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            netRider.UpdateWithNetworkData(data);
        }

        protected virtual bool ShouldAddNetRiderByData(RiderRuntimeData firstRuntimeData)
        {
            // A rider first seen with Disconnected status is not added, and no info is requested
            // for it.
            return firstRuntimeData.Status != RiderStatus.Disconnected;
        }

        protected virtual bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            // Returns true only when the rider is unknown and ShouldAddNetRiderByData accepts the
            // data; the caller then buffers the data and requests the rider's info.
            var shouldRequestInfo = false;

            //maybe rider data is received for the first time
            if (netRider == null)
            {
                shouldRequestInfo = ShouldAddNetRiderByData(data);
                return shouldRequestInfo;
            }

            //maybe user should removed from list
            if (data.Status == RiderStatus.Disconnected || ConnectionLimitation.HasFlag(ConnectionLimitationStatus.IncomingLimitation))
            {
                if (RemoveDisconnectedRiders)
                {
                    if (riderInfos.TryGetValue(netRider.UserId, out var rider))
                    {
                        OnRiderDisconnected(netRider);
                        riderInfos.Remove(rider.UserId);
                        UpdateNetworkPeriod();
                    }
                }
            }
            else
            {
                // ReceivedRuntimeData is read before the update so that the first data raises
                // RiderConnected exactly once.
                var wasNotConnected = !netRider.ReceivedRuntimeData;
                UpdateNetRiderWithData(netRider, data);
                //the first data received
                if (wasNotConnected)
                {
                    OnRiderConnected(netRider);
                }
            }

            return shouldRequestInfo;
        }

        protected void OnRiderConnected(NetRider rider)
        {
            RiderConnected?.Invoke(rider);
        }

        protected void OnRiderDisconnected(NetRider rider)
        {
            RiderDisconnected?.Invoke(rider);
        }

        public virtual void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            DataReceived = true;

            if(Debug) Log.Debug("Runtime data received: [" + string.Join(",",msg.RidersData.Select(data => data.Id)) + "]");

            foreach (var data in msg.RidersData)
            {
                riderInfos.TryGetValue(data.Id, out var rider);

                var shouldRequestRiderInfo = UpdateDataForNetRider(rider, data);

                //for the first time, the info and runtime data are NOT synchronized, so ask for the missing info
                if (shouldRequestRiderInfo)
                {
                    // Only the latest unmatched data for each rider is kept.
                    notMatchRuntimeData[data.Id] = data;
                    infoRequestMsg.AddRiderId(data.Id);
                }
            }

            // A changed client MTU triggers one send period recalculation per change.
            if (client != null && lastUsedMtuSize != client.MtuSize)
            {
                UpdateNetworkPeriod();
                lastUsedMtuSize = client.MtuSize;
            }
        }

        private void UpdateNetworkPeriod()
        {
            // Skipped until the client reports a positive MTU, so calls made before connecting
            // leave the period unchanged.
            if (client != null && client.MtuSize > 0)
            {
                runtimeDataUpdatePeriod.UpdateLowRatePeriod(client.MtuSize, riderInfos.Count, 5);
            }
        }
    }
}
