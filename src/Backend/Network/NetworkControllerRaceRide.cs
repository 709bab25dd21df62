/*
 * Sends the local rider's info, runtime data and split times during an online race, built on top
 * of a race-watch controller. SetSplitResult queues split times, and FillSplitResults releases
 * them one per call, at most one every two seconds. The result for the last split is also included
 * as the finish result in every runtime data message. Data carrying the local rider's own id marks
 * the finish as confirmed and can raise the route distance, and rider info for that id is skipped.
 * When the local rider's career level changes, rider info is resent if the client is connected.
 */
using System;
using System.Collections.Generic;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerRaceRide : NetworkControllerRaceWatch, Caliburn.Micro.IHandle<CareerLevelChangedMessage>
    {
        private readonly RaceTraining raceTraining;
        /// <summary>
        /// Stays null until the last split is recorded.
        /// </summary>
        private SplitResult finishResult;
        /// <summary>
        /// MinValue lets the first FillSplitResults call pass the two-second gate.
        /// </summary>
        private DateTime lastSplitSend = DateTime.MinValue;
        /// <summary>
        /// MinValue means the server has not yet echoed a finished status.
        /// </summary>
        private DateTime finishConfirmTimeStamp = DateTime.MinValue;
        
        private readonly List<LocalSplitResult> splitResultsToSend = new List<LocalSplitResult>();
        
        public NetworkControllerRaceRide(RaceTraining raceTraining, RouteDetailSplitData[] splits, NetworkControllerSetting settings, Caliburn.Micro.IEventAggregator messenger) 
            : base(raceTraining.OnlineRace, splits, settings, messenger)
        {
            this.raceTraining = raceTraining;
        }
        
        public bool IsFinishStatusConfirmed => finishConfirmTimeStamp != DateTime.MinValue;

        private RaceTraining GetOnlineRaceTraining() => raceTraining;

        /// <summary>
        /// The watched distance always follows the local rider, and the setter discards any
        /// assigned value.
        /// </summary>
        public override double WatchDistance
        {
            get => raceTraining.MainRider.Distance;
            set { }
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            if (raceTraining.MainRider.UserId == data.Id)
            {
                UpdateDataForRealRider(data);
                return false;
            }

            return base.UpdateDataForNetRider(netRider, data);
        }

        public override void FillSplitResults(SplitResultsMessage msg)
        {
            // Throttle: if the last send was at 10.0 s and it is now 11.5 s, the gap is 1.5 s, so
            // the method returns and leaves msg unchanged.
            if (DateTime.UtcNow.Subtract(lastSplitSend).TotalSeconds < 2)
                return;
            
            if (splitResultsToSend.Count == 0) return;
            
            // First in, first out: the oldest queued split goes out first and is removed only
            // after it has been added to msg.
            var pr = splitResultsToSend[0];
            msg.Index = (short)pr.splitIndex;
            msg.AddResult(pr.result);
            lastSplitSend = DateTime.UtcNow;
            splitResultsToSend.RemoveAt(0);
        }
        
        private void UpdateDataForRealRider(RiderRuntimeData data)
        {
            // Records only the first finished echo, so the confirmation time is not moved later.
            if (!IsFinishStatusConfirmed && data.Status == RiderStatus.Finished)
                finishConfirmTimeStamp = DateTime.UtcNow;

            // Only raises the route distance and never lowers it.
            if (data.Distance > (float)raceTraining.MainRider.RouteDistance)
                raceTraining.MainRider.RouteDistance = data.Distance;
        }
        
        public void SetSplitResult(int index, int userId, TimeSpan time)
        {
            var pr = new LocalSplitResult() 
                 { splitIndex = index, result = new SplitResult() { RiderId = userId, Time = (uint)time.TotalMilliseconds } };
 
            // With 5 splits, index 4 is the finish, and its result is kept for the runtime data.
            if (index == (splits.Length - 1)) finishResult = pr.result;

            splitResultsToSend.Add(pr);
        }

        protected override NetRider AddOrUpdateRiderInfo(RiderInfo info)
            => raceTraining.MainRider.UserId != info.Id ? base.AddOrUpdateRiderInfo(info) : null;

        public override void FillRidersInfo(RidersInfoMessage msg) =>
            msg.Riders.Add(NetworkRuntimeDataFactory.CreateRiderInfo(raceTraining));

        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg) => 
            msg.RidersData.Add(NetworkRuntimeDataFactory.CreateOnlineRaceRuntimeData(GetOnlineRaceTraining(), finishResult));

        void Caliburn.Micro.IHandle<CareerLevelChangedMessage>.Handle(CareerLevelChangedMessage message)
        {
            // Ignores null messages and level changes for other users.
            if (message == null || message.UserId != raceTraining.MainRider.UserId) return;
            
            // Resends info only on a live connection. Otherwise nothing is sent.
            if (Client?.State == ClientState.Connected)
                Client.SendRidersInfo();
        }

        /// <summary>
        /// Pairs a split index with its result until FillSplitResults sends it.
        /// </summary>
        private struct LocalSplitResult
        {
            public int splitIndex;
            public SplitResult result;
        }
    }
}
