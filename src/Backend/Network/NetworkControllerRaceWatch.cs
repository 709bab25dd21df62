/*
 * Tracks an online race for watching: on top of the base networking it keeps, for each route
 * split, a table of rider split times, and it asks for split results as the watched position nears
 * each split. Finish results arrive two ways. Runtime data with a Finished status adds entries to
 * the last split table, and server split messages are merged in and re-ranked by time.
 * UpdateSplitResults only stores a received message; the next Update merges it, raises
 * SplitDataChanged, and then checks whether another split should be requested. Split results or
 * runtime data for riders without known info are buffered and applied once their info arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Caliburn.Micro;

using NLog;
using PeldaRia.Logging;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRaceWatch : NetworkControllerWatch, IOnlineRaceClientWorker
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Finish-split results for riders whose info was not yet known, keyed by rider id;
        /// AddOrUpdateRiderInfo applies and removes an entry when that info arrives.
        /// </summary>
        private readonly Dictionary<int, SplitResult> notMatchesFinishedResult = new Dictionary<int, SplitResult>();
        private readonly EventManager eventManager;
        private readonly EventData onlineRaceData;
        /// <summary>
        /// One table per split, in the same order as splits, each keyed by user id; the last table
        /// holds finish results.
        /// </summary>
        private readonly List<Dictionary<int, UserSplitResultData>> splitsResults = new List<Dictionary<int, UserSplitResultData>>();
        /// <summary>
        /// Split indexes already requested, so each split is asked for at most once per controller.
        /// </summary>
        private readonly HashSet<int> requestedSplits = new HashSet<int>();

        private DateTime lastSplitRequestCheck = DateTime.MinValue;
        /// <summary>
        /// -1 means no request is pending; the parameterless RequestSplitResults hands out a
        /// pending index and clears it.
        /// </summary>
        private short requestedSplitIndex = -1;
        private List<SplitResult> receivedSplitResults;
        /// <summary>
        /// Set together with receivedSplitResults by UpdateSplitResults and consumed by Update; -1
        /// means nothing is waiting.
        /// </summary>
        private int receivedSplitIndex = -1;

        protected readonly RouteDetailSplitData[] splits;

        public event Action<int, List<UserSplitResultData>> SplitDataChanged;

        /// <summary>
        /// Race riders stay listed after disconnecting, so finishers remain in the results; this
        /// also turns off the periodic inactivity sweep in the base class.
        /// </summary>
        protected override bool RemoveDisconnectedRiders => false;

        public virtual double WatchDistance { get; set; }

        public NetworkControllerRaceWatch(EventData raceData, RouteDetailSplitData[] splits, NetworkControllerSetting settings, IEventAggregator messenger)
            : base(settings, messenger)
        {
            this.splits = splits;
            onlineRaceData = raceData;

            eventManager = IoC.Get<EventManager>();

            // Creates one empty table per split so every valid split index maps to an existing
            // dictionary.
            for (int index = 0; index < splits.Length; index++)
            {
                splitsResults.Add(new Dictionary<int, UserSplitResultData>());
            }
        }

        public List<UserSplitResultData> GetSplitResults(int splitIndex)
        {
            // An index at or past the number of splits yields an empty list rather than an
            // exception.
            var dict = splitIndex < splitsResults.Count ? splitsResults[splitIndex] : null;
            return dict != null ? dict.Values.ToList() : new List<UserSplitResultData>();
        }

        public override void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // Counts finish entries before the base update so the event fires only when this batch
            // added new finishers.
            var lastIndex = splits.Length - 1;
            var splitResultCount = splitsResults[lastIndex].Count;

            base.UpdateRidersRuntimeData(msg, infoRequestMsg);

            if (splitsResults[lastIndex].Count > splitResultCount)
                SplitDataChanged?.Invoke(lastIndex, splitsResults[lastIndex].Values.ToList());
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            var result = base.UpdateDataForNetRider(netRider, data);

            if (data.Status == RiderStatus.Finished)
            {
                // A Finished status records a finish entry in the last split the first time it is
                // seen for a rider; later Finished messages leave that first entry unchanged.
                var lastIndex = splits.Length - 1;
                if (!splitsResults[lastIndex].ContainsKey(data.Id))
                {
                    var rSplitResult = ConvertSplitResult(data.Id, data.Time);
                    splitsResults[lastIndex].Add(data.Id, rSplitResult);

                    // if has not info -> update balance will be done after update info
                    if (!riderInfos.ContainsKey(data.Id))
                    {
                        // Returning true makes the base caller buffer this data and request the
                        // rider's info; when the info arrives, UpdateRidersInfo fills in the
                        // entry's names.
                        return true;
                    }
                }
            }
            return result;
        }

        private List<UserSplitResultData> ConvertSplitResults(List<SplitResult> mpSplitResult) => mpSplitResult.Select(ConvertSplitResult).ToList();

        private UserSplitResultData ConvertSplitResult(SplitResult mpSplitResult) => ConvertSplitResult(mpSplitResult.RiderId, mpSplitResult.Time);

        /// <summary>
        /// Turns a millisecond time into a TimeSpan, e.g. 3723500 gives 1:02:03.5, and attaches the
        /// rider's info, or the default value when no info is known yet.
        /// </summary>
        private UserSplitResultData ConvertSplitResult(int riderUserId,uint timeMs)
        {
            return new UserSplitResultData
            {
                UserId = riderUserId,
                Time = TimeSpan.FromMilliseconds(timeMs)
            }.UpdateRiderInfo(riderInfos.GetValueOrDefault(riderUserId));
        }

        public override void UpdateRidersInfo(RidersInfoMessage msg)
        {
            base.UpdateRidersInfo(msg);

            // Names are filled in for entries created before their rider's info arrived, detected
            // by an empty NameLong; events fire only after the loop, so handlers see every table
            // already completed.
            var indexesToFire = new List<int>();
            //update split balances
            for (int index = 0; index < splitsResults.Count; index++)
            {
                var itemsToComplete = splitsResults[index].Values.Where(x => string.IsNullOrEmpty(x.NameLong)).ToArray();
                if (itemsToComplete.Length == 0)
                    continue;

                indexesToFire.Add(index);

                foreach (var item in itemsToComplete)
                {
                    item.UpdateRiderInfo(riderInfos.GetValueOrDefault(item.UserId));
                }
            }

            foreach (var indexToFire in indexesToFire)
                SplitDataChanged?.Invoke(indexToFire, splitsResults[indexToFire].Values.ToList());
        }

        protected override void UpdateNetRiderWithNetworkInfo(NetRider rider, RiderInfo info)
        {
            // Passes whether the event is external, unlike the base class, which always passes
            // false.
            rider.UpdateWithNetworkInfo(info, onlineRaceData.IsExternal());
        }

        /// <summary>
        /// The room is keyed by the race event id instead of the route id used by the base class.
        /// </summary>
        public override RoomId RoomId => new RoomId(RideKind.OnlineRace, onlineRaceData.Id);

        public void RequestSplitResults(short splitIndex)
        {
            // Only one request can be pending at a time, and a split already requested is never
            // queued again, whether it was asked for here or by CheckRequestSplitIndex.
            if (requestedSplitIndex != -1)
                return;

            if (requestedSplits.Contains(splitIndex))
                return;

            requestedSplitIndex = splitIndex;
            requestedSplits.Add(splitIndex);
        }

        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            var rider = base.AddOrUpdateRiderInfo(info);

            // A buffered finish result is applied only when the base returned a rider.
            if (notMatchesFinishedResult.ContainsKey(info.Id) && rider != null)
            {
                var finishResult = notMatchesFinishedResult[info.Id];
                var wasNotConnected = !rider.ReceivedRuntimeData;

                rider.UpdateWithFinishTime(finishResult);

                // If the rider had no runtime data yet, the finish result is its first data, so it
                // is announced as connected.
                if (wasNotConnected)
                {
                    OnRiderConnected(rider);
                }

                notMatchesFinishedResult.Remove(info.Id);
            }

            return rider;
        }

        private void CheckRequestSplitIndex()
        {
            // Runs at most every 2 seconds, and not until 5 seconds after the first rider info
            // arrived.
            if (DateTime.UtcNow.Subtract(lastSplitRequestCheck).TotalSeconds < 2)
                return;

            if (splits == null || splits.Length == 0 || infosUpdated == DateTime.MinValue || DateTime.UtcNow.Subtract(infosUpdated).TotalSeconds < 5)
                return;

            lastSplitRequestCheck = DateTime.UtcNow;

            // Queues the first unrequested split whose distance lies ahead within 600 of the
            // watched distance; e.g. with a split at 5000, any WatchDistance above 4400 and below
            // 5000 queues it. Only one split is queued per check.
            for (short index = 0; index < splits.Length; index++)
            {
                if (!requestedSplits.Contains(index))
                {
                    var split = splits[index];
                    const double maxDiffSplitDistance = 600;
                    if (WatchDistance < split.Distance && WatchDistance > split.Distance - maxDiffSplitDistance)
                    {
                        requestedSplitIndex = index;
                        requestedSplits.Add(index);
                        return;
                    }
                }
            }
        }

        private void UpdateSplitsResults(int index,IEnumerable<UserSplitResultData> list)
        {
            // Entries are merged by user id, so a newer time replaces the old one, and riders
            // absent from the list keep their entries.
            var dictionary = splitsResults[index];
            foreach (var rSplitResult in list)
            {
                dictionary[rSplitResult.UserId] = rSplitResult;
            }

            // Positions are reassigned over the whole table by ascending time: times of 61 s, 59 s
            // and 60 s get positions 3, 1 and 2. OrderBy is stable, so equal times keep the
            // table's enumeration order.
            var orderedSplitTimes = dictionary.Values.OrderBy(x => x.Time);
            var position = 1;
            foreach (var splitResult in orderedSplitTimes)
            {
                splitResult.Position = position;
                position++;
            }
        }

        public override void Update()
        {
            // The base update runs first: it removes inactive riders and then starts, ends or
            // polls the client.
            base.Update();

            if (receivedSplitIndex > -1)
            {
                Log.Info("Split results received in online race controller index:{0}", receivedSplitIndex);
                // Results stored by UpdateSplitResults are merged and ranked here, then the
                // pending slot is cleared so the same message is not applied twice.
                UpdateSplitsResults(receivedSplitIndex, ConvertSplitResults(receivedSplitResults));
                SplitDataChanged?.Invoke(receivedSplitIndex, splitsResults[receivedSplitIndex].Values.ToList());

                receivedSplitIndex = -1;
                receivedSplitResults = null;
            }

            CheckRequestSplitIndex();
        }

        protected override void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Runtime data is timed against the server time elapsed since the race start, not
            // against local time.
            var ticksSinceStart = eventManager.GetServerTimeSince(onlineRaceData.StartTimeUtc);
            netRider.UpdateWithNetworkEventData(data, ticksSinceStart);
        }

        /// <summary>
        /// Empty here; derived classes may override it.
        /// </summary>
        public virtual void FillSplitResults(SplitResultsMessage msg)
        {
        }

        public short RequestSplitResults()
        {
            // Returns the pending split index once and resets it, so a caller polling this gets -1
            // until another split is queued.
            var index = (short)-1;
            if (requestedSplitIndex > -1)
            {
                index = requestedSplitIndex;
                requestedSplitIndex = -1;
                Log.Info("Split index:{Index} requested from controller", index);
            }
            return index;
        }

        public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            // An index outside the split tables is logged and dropped without touching the stored
            // results.
            if (msg.Index < 0 || msg.Index >= splitsResults.Count)
            {
                Log.Warn("Split results received for unknown split index:{Index}", msg.Index);
                return;
            }

            // Only the last split is the finish line, so only its results update rider finish
            // times.
            var finishSplitResult = msg.Index == (splits.Length - 1);
            for (var index = 0; index < msg.Results.Count; index++)
            {
                var result = msg.Results[index];
                // Unknown riders get an info request; finish results for them are kept until
                // AddOrUpdateRiderInfo can apply them.
                if (!riderInfos.ContainsKey(result.RiderId))
                {
                    infoRequestMsg.AddRiderId(result.RiderId);
                    if (finishSplitResult)
                    {
                        notMatchesFinishedResult[result.RiderId] = result;
                    }
                    continue;
                }

                if (finishSplitResult)
                {
                    riderInfos[result.RiderId].UpdateWithFinishTime(result);
                }

            }

            // The whole list, including riders still without info, is handed to Update, which
            // builds the table entries from it.
            receivedSplitResults = msg.Results;
            receivedSplitIndex = msg.Index;
        }
    }
}
