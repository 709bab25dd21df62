// Stand-in for the app's servers: the multiplayer server (LiteNetLib over UDP on this machine), its
// address for a route or race, and the count of riders on a route.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// Starts the multiplayer server with the service and answers where it is.
    /// </summary>
    public static class Multiplayer
    {
        private static readonly ConditionalWeakTable<ServerState, MultiplayerServer> Servers = new ConditionalWeakTable<ServerState, MultiplayerServer>();

        public static void Map(WebApplication app, ServerState state)
        {
            var server = Servers.GetValue(state, s => new MultiplayerServer());
            server.Start();
            app.Lifetime.ApplicationStopping.Register(server.Stop);

            app.MapGet("/multiplayer/server", async (HttpRequest request) =>
            {
                var p = await Api.Params(request);
                var known = int.TryParse(p.GetValueOrDefault("raceid"), out var raceId) && raceId > 0
                    || RouteCatalog.Of(state).Find(p.GetValueOrDefault("routeid")) != null;
                if (!known || p.GetValueOrDefault("sporttype") != "cycling")
                {
                    return Api.Error(4040, "No multiplayer server for this ride.", 404);
                }
                return Results.Json(new JsonObject { ["connectionstring"] = $"{IPAddress.Loopback}:{server.Port}", ["communicationlimit"] = "no_limit" });
            });

            app.MapGet("/multiplayer/riders/count", (int routeId) => Results.Json(new JsonObject { ["count"] = RidersOn(state, routeId) }));
        }

        /// <summary>How many riders the multiplayer server holds in the rooms of a route.</summary>
        public static int RidersOn(ServerState state, int routeId)
        {
            return Servers.TryGetValue(state, out var server) ? server.RidersIn(MultiplayerServer.RouteRoom, routeId) : 0;
        }
    }

    /// <summary>
    /// A plain multiplayer server working on the bytes of the messages: it accepts a client of
    /// protocol version 10 into the room its connect data names (app id, version, room kind and
    /// id) and refuses other versions with the one-byte client state ServerRefusedOldClient. In a
    /// room it hands each rider the others' rider info and the room's runtime data (its own echoed
    /// back, which confirms an event rider's state), answers rider-info requests from the infos it
    /// holds, and passes split results on, keeping them for requests.
    /// </summary>
    public sealed class MultiplayerServer
    {
        public const short RouteRoom = 0;
        private const uint ProtocolVersion = 10;
        private const byte ServerRefusedOldClient = 3;
        private const byte RidersInfo = 0, RidersRuntimeData = 1, RidersInfoRequest = 2, SplitResults = 3, SplitResultsRequest = 4;
        private const int RuntimeDataSize = 18;

        private readonly EventBasedNetListener listener = new EventBasedNetListener();
        private readonly NetManager manager;
        private readonly Dictionary<int, Rider> riders = new Dictionary<int, Rider>();
        private readonly Dictionary<(short, int, short), Dictionary<int, uint>> splits = new Dictionary<(short, int, short), Dictionary<int, uint>>();

        public MultiplayerServer()
        {
            manager = new NetManager(listener) { UnsyncedEvents = true, IPv6Enabled = false };
            listener.ConnectionRequestEvent += OnConnectionRequest;
            listener.PeerConnectedEvent += OnConnected;
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                lock (riders)
                {
                    riders.Remove(peer.Id);
                }
            };
            listener.NetworkReceiveEvent += OnReceive;
        }

        /// <summary>The UDP port it listens on, on 127.0.0.1.</summary>
        public int Port => manager.LocalPort;

        public void Start()
        {
            manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
        }

        public void Stop()
        {
            manager.Stop();
        }

        /// <summary>The riders connected in a room.</summary>
        public int RidersIn(short kind, int id)
        {
            lock (riders)
            {
                return riders.Values.Count(r => r.Kind == kind && r.RoomId == id);
            }
        }

        /// <summary>One connection: its room, the ids its runtime data carried and its last rider info.</summary>
        private sealed class Rider
        {
            public NetPeer Peer;
            public short Kind;
            public int RoomId;
            public HashSet<int> Ids = new HashSet<int>();
            public byte[] Info;
        }

        private void OnConnectionRequest(ConnectionRequest request)
        {
            try
            {
                request.Data.GetString();
                var version = request.Data.GetUInt();
                if (version != ProtocolVersion)
                {
                    request.Reject(new[] { ServerRefusedOldClient });
                    return;
                }
                var kind = request.Data.GetShort();
                var roomId = request.Data.GetInt();
                var peer = request.Accept();
                lock (riders)
                {
                    riders[peer.Id] = new Rider { Peer = peer, Kind = kind, RoomId = roomId };
                }
            }
            catch (Exception)
            {
                request.Reject();
            }
        }

        /// <summary>A rider who comes in gets the rider info of those already in the room.</summary>
        private void OnConnected(NetPeer peer)
        {
            foreach (var other in Others(peer).Where(o => o.Info != null))
            {
                peer.Send(other.Info, DeliveryMethod.ReliableOrdered);
            }
        }

        private void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            var packet = reader.GetRemainingBytes();
            reader.Recycle();
            Rider rider;
            lock (riders)
            {
                if (packet.Length == 0 || !riders.TryGetValue(peer.Id, out rider))
                {
                    return;
                }
            }
            var body = new NetDataReader(packet, 1, packet.Length);
            switch (packet[0])
            {
                case RidersInfo:
                    rider.Info = packet;
                    SendToOthers(peer, packet, DeliveryMethod.ReliableOrdered);
                    break;
                case RidersRuntimeData:
                    var count = body.GetInt();
                    for (var i = 0; i < count && body.AvailableBytes >= RuntimeDataSize; i++)
                    {
                        lock (riders)
                        {
                            rider.Ids.Add(body.GetInt());
                        }
                        body.SkipBytes(RuntimeDataSize - sizeof(int));
                    }
                    SendToOthers(peer, packet, DeliveryMethod.Unreliable);
                    peer.Send(packet, DeliveryMethod.Unreliable);
                    break;
                case RidersInfoRequest:
                    var wanted = new HashSet<int>();
                    for (var n = body.GetInt(); n > 0 && body.AvailableBytes >= sizeof(int); n--)
                    {
                        wanted.Add(body.GetInt());
                    }
                    List<byte[]> infos;
                    lock (riders)
                    {
                        infos = Others(peer).Where(o => o.Info != null && o.Ids.Overlaps(wanted)).Select(o => o.Info).ToList();
                    }
                    infos.ForEach(info => peer.Send(info, DeliveryMethod.ReliableOrdered));
                    break;
                case SplitResults:
                    KeepSplitResults(rider, body);
                    SendToOthers(peer, packet, DeliveryMethod.ReliableOrdered);
                    break;
                case SplitResultsRequest:
                    peer.Send(KeptSplitResults(rider, body.GetShort()), DeliveryMethod.ReliableOrdered);
                    break;
            }
        }

        private void KeepSplitResults(Rider rider, NetDataReader body)
        {
            var index = body.GetShort();
            lock (splits)
            {
                var key = (rider.Kind, rider.RoomId, index);
                var results = splits.TryGetValue(key, out var r) ? r : splits[key] = new Dictionary<int, uint>();
                for (var n = body.GetInt(); n > 0 && body.AvailableBytes >= 8; n--)
                {
                    results[body.GetInt()] = body.GetUInt();
                }
            }
        }

        /// <summary>A SplitResults message of all results the room sent for the split.</summary>
        private byte[] KeptSplitResults(Rider rider, short index)
        {
            var writer = new NetDataWriter();
            writer.Put(SplitResults);
            writer.Put(index);
            lock (splits)
            {
                var results = splits.TryGetValue((rider.Kind, rider.RoomId, index), out var r) ? r : new Dictionary<int, uint>();
                writer.Put(results.Count);
                foreach (var (riderId, time) in results)
                {
                    writer.Put(riderId);
                    writer.Put(time);
                }
            }
            return writer.CopyData();
        }

        private void SendToOthers(NetPeer peer, byte[] packet, DeliveryMethod method)
        {
            foreach (var other in Others(peer))
            {
                other.Peer.Send(packet, method);
            }
        }

        private List<Rider> Others(NetPeer peer)
        {
            lock (riders)
            {
                if (!riders.TryGetValue(peer.Id, out var self))
                {
                    return new List<Rider>();
                }
                return riders.Values.Where(r => r != self && r.Kind == self.Kind && r.RoomId == self.RoomId).ToList();
            }
        }
    }
}
