using System;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Buffer;
using MPCommon.Buffer.Args;
using MPCommon.Messages;
using MPCommon.Monitoring;

namespace MPCommon
{
    /// <summary>
    /// The multiplayer client of one room. It connects over UDP to the endpoint it is given,
    /// sends the worker's rider info and runtime data, and hands the messages it receives to the
    /// worker. Everything it raises runs inside Poll, on the polling thread.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// The protocol version this client writes and reads; RiderInfo adds fields up to it.
        /// </summary>
        public const uint ProtocolVersion = 10;

        private static readonly TimeSpan RuntimeDataInterval = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan RiderInfoInterval = TimeSpan.FromSeconds(1);

        private readonly string appId;
        private readonly IRouteClientWorker worker;
        private readonly IMpMonitor monitor;
        private readonly EventBasedNetListener listener = new EventBasedNetListener();
        private readonly NetManager netManager;
        private readonly RiderInfoSendingBuffer riderInfoBuffer = new RiderInfoSendingBuffer(RiderInfoInterval);
        private readonly NetDataWriter writer = new NetDataWriter();
        private NetPeer peer;
        private DateTime lastRuntimeDataSent = DateTime.MinValue;
        private bool stopping;

        public Client(string appId, IRouteClientWorker worker, IMpMonitor monitor)
        {
            this.appId = appId ?? string.Empty;
            this.worker = worker ?? throw new ArgumentNullException(nameof(worker));
            this.monitor = monitor;
            netManager = new NetManager(listener);
            listener.PeerConnectedEvent += OnConnected;
            listener.PeerDisconnectedEvent += OnDisconnected;
            listener.NetworkReceiveEvent += OnReceive;
            listener.NetworkLatencyUpdateEvent += OnLatency;
            riderInfoBuffer.SendRiderInfo += OnSendRiderInfo;
        }

        public event EventHandler<ClientState> StateChanged;

        public ClientState State { get; private set; } = ClientState.Disconnected;

        /// <summary>
        /// Last measured latency in milliseconds.
        /// </summary>
        public uint Latency { get; private set; }

        /// <summary>
        /// The largest packet the connection carries, or 0 before it is connected.
        /// </summary>
        public int MtuSize => peer?.Mtu ?? 0;

        /// <summary>
        /// Connects to "host:port". The connection data carries the app id, the protocol version
        /// and the room, which the server checks before it accepts.
        /// </summary>
        public void Start(string endPoint)
        {
            var separator = endPoint.LastIndexOf(':');
            var host = endPoint.Substring(0, separator);
            var port = int.Parse(endPoint.Substring(separator + 1));

            netManager.Start();
            var connectData = new NetDataWriter();
            connectData.Put(appId);
            connectData.Put(ProtocolVersion);
            worker.RoomId.Serialize(connectData, ProtocolVersion);
            SetState(ClientState.Connecting);
            peer = netManager.Connect(host, port, connectData);
        }

        public void Stop()
        {
            stopping = true;
            riderInfoBuffer.Dispose();
            netManager.DisconnectAll();
            netManager.Stop();
            peer = null;
            SetState(ClientState.DisconnectedByClient);
        }

        /// <summary>
        /// Runs the network events that came in since the last call and sends runtime data and
        /// split-result requests that are due.
        /// </summary>
        public void Poll()
        {
            netManager.PollEvents();
            if (State != ClientState.Connected)
            {
                return;
            }

            var now = UtcTimeSource.Now;
            if (now - lastRuntimeDataSent >= RuntimeDataInterval)
            {
                lastRuntimeDataSent = now;
                var runtimeData = new RidersRuntimeDataMessage();
                worker.FillRidersRuntimeData(runtimeData);
                Send(MessageType.RidersRuntimeData, runtimeData, DeliveryMethod.Unreliable);

                if (worker is IOnlineRaceClientWorker raceWorker)
                {
                    var splitResults = new SplitResultsMessage();
                    raceWorker.FillSplitResults(splitResults);
                    if (!splitResults.IsEmpty)
                    {
                        Send(MessageType.SplitResults, splitResults, DeliveryMethod.ReliableOrdered);
                    }
                }
            }

            if (worker is IOnlineRaceClientWorker race)
            {
                var splitIndex = race.RequestSplitResults();
                if (splitIndex >= 0)
                {
                    Send(MessageType.SplitResultsRequest, new SplitResultsRequestMesage { Index = splitIndex }, DeliveryMethod.ReliableOrdered);
                }
            }
        }

        /// <summary>
        /// Sends the worker's rider info; sends closer together than a second are merged into
        /// one.
        /// </summary>
        public void SendRidersInfo(bool ordered = true)
        {
            var message = new RidersInfoMessage();
            worker.FillRidersInfo(message);
            riderInfoBuffer.Send(message, ordered);
        }

        private void OnSendRiderInfo(object sender, SendRiderInfoEventArgs e)
        {
            Send(MessageType.RidersInfo, e.Message, e.Ordered ? DeliveryMethod.ReliableOrdered : DeliveryMethod.ReliableUnordered);
        }

        private void Send(MessageType type, IMPNetSerializable message, DeliveryMethod method)
        {
            var target = peer;
            if (target == null)
            {
                return;
            }

            lock (writer)
            {
                writer.Reset();
                writer.Put((byte)type);
                message.Serialize(writer, ProtocolVersion);
                target.Send(writer, method);
            }
        }

        private void OnConnected(NetPeer connected)
        {
            peer = connected;
            monitor?.OnConnect();
            SetState(ClientState.Connected);
            SendRidersInfo();
        }

        /// <summary>
        /// A refused connection carries the refusal as one byte holding the ClientState the
        /// server gives the reason as; any other end of the connection counts as the network's.
        /// </summary>
        private void OnDisconnected(NetPeer disconnected, DisconnectInfo info)
        {
            monitor?.OnDisconnect(info);
            if (stopping)
            {
                return;
            }

            var state = ClientState.DisconnectedByNetwork;
            if (info.Reason == DisconnectReason.ConnectionRejected && info.AdditionalData != null
                && info.AdditionalData.AvailableBytes > 0)
            {
                state = (ClientState)info.AdditionalData.GetByte();
            }
            peer = null;
            SetState(state);
        }

        private void OnLatency(NetPeer latencyPeer, int latency)
        {
            Latency = (uint)Math.Max(latency, 0);
            monitor?.OnLatency(latency);
        }

        private void OnReceive(NetPeer from, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            var type = (MessageType)reader.GetByte();
            var infoRequest = new RidersInfoRequestMessage();
            switch (type)
            {
                case MessageType.RidersInfo:
                    var info = new RidersInfoMessage();
                    info.Deserialize(reader, ProtocolVersion);
                    worker.UpdateRidersInfo(info);
                    break;
                case MessageType.RidersRuntimeData:
                    var runtimeData = new RidersRuntimeDataMessage();
                    runtimeData.Deserialize(reader, ProtocolVersion);
                    worker.UpdateRidersRuntimeData(runtimeData, infoRequest);
                    break;
                case MessageType.RidersInfoRequest:
                    SendRidersInfo();
                    break;
                case MessageType.SplitResults:
                    if (worker is IOnlineRaceClientWorker raceWorker)
                    {
                        var results = new SplitResultsMessage();
                        results.Deserialize(reader, ProtocolVersion);
                        raceWorker.UpdateSplitResults(results, infoRequest);
                    }
                    break;
            }
            reader.Recycle();

            if (infoRequest.HasRiderIds)
            {
                Send(MessageType.RidersInfoRequest, infoRequest, DeliveryMethod.ReliableOrdered);
            }
        }

        private void SetState(ClientState state)
        {
            if (State == state)
            {
                return;
            }
            State = state;
            StateChanged?.Invoke(this, state);
        }
    }
}
