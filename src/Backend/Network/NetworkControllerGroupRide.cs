/*
 * Reports the local rider's state in a group ride to the multiplayer channel and decides whether
 * the network client should keep running after the ride ends. FillRidersRuntimeData records when
 * the first finished status is sent. Incoming data that carries the local rider's own id sets
 * FinishedConfirmed and can raise the route distance. ShouldClientStart combines these, so the
 * client stays up until that echo arrives or five seconds pass after the first finish packet.
 * Other riders' data goes to the base class and is timed against the server time since the group
 * ride started.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Event;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Network
{
    public class NetworkControllerGroupRide : NetworkControllerRide
    {
        private readonly GroupRideTraining groupRideTraining;
        private readonly EventManager eventManager;

        /// <summary>
        /// How long the client waits for the server to echo back a finished status before it stops.
        /// </summary>
        private readonly TimeSpan confirmFinishedPacketTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// MinValue means no finish packet has been sent yet.
        /// </summary>
        private TimeSpan finishPacketTimestamp = TimeSpan.MinValue;
        
        public NetworkControllerGroupRide(GroupRideTraining training, EventManager eventManager, 
            NetworkControllerSetting settings, Caliburn.Micro.IEventAggregator messenger)
            : base(training, settings, messenger)
        {
            groupRideTraining = training;
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager), "Event manager can not be null");
        }


        public override RoomId RoomId => new(RideKind.OnlineRace, groupRideTraining.GroupRide.Id);

        public TimeSpan FinishPacketTimeStamp
        {
            get => finishPacketTimestamp;
            // Write-once: only the first assignment takes effect, so the stamp keeps the time of
            // the first finished packet even though FillRidersRuntimeData assigns it on every call
            // after completion.
            private set
            {
                if (finishPacketTimestamp == TimeSpan.MinValue)
                    finishPacketTimestamp = value;
            }
        }

        /// <summary>
        /// Returns MinValue itself, not zero, when nothing was sent, so callers must test for it.
        /// Example: stamped at 100 s and called at 103 s gives 3 s.
        /// </summary>
        public TimeSpan TimeSinceFinishPacketSend(TimeSpan now) => 
            FinishPacketTimeStamp == TimeSpan.MinValue ? FinishPacketTimeStamp : now - FinishPacketTimeStamp;

        public bool FinishedConfirmed { get; private set; }

        protected override bool ShouldClientStart()
        {
            if (groupRideTraining.State == TrainingState.Finished)
            {
                if (FinishedConfirmed)
                    return false;
                
                // Finished but not confirmed: keep running while at most 5 s have passed since the
                // first finish packet. At 5.1 s this returns false. With no packet stamped yet,
                // control falls through to the update and ban check.
                if (FinishPacketTimeStamp != TimeSpan.MinValue)
                    return !(TimeSinceFinishPacketSend(Clock.Now) > confirmFinishedPacketTimeout);
            }

            return !NeedAppUpdateOrBanned;
        }

        protected override void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Server-based time since the group ride's start, so other riders' data lines up with
            // the event clock.
            var eventTimeOffset = eventManager.GetServerTimeSince(groupRideTraining.GroupRide.StartTimeUtc);
            netRider.UpdateWithNetworkEventData(data, eventTimeOffset);
        }

        protected override bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            // The server echoes the local rider's own data back. It updates local state instead of
            // creating a net rider, and false is returned.
            if (groupRideTraining.MainRider.UserId == data.Id)
            {
                UpdateDataForRealRider(data);
                return false;
            }

            return base.UpdateDataForNetRider(netRider, data);
        }

        public override void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            var data = NetworkRuntimeDataFactory.CreateNormalRuntimeData(groupRideTraining);

            // Before the start, the rider is reported as prepared with zero time.
            if (groupRideTraining.IsPrepared)
            {
                data.Status = RiderStatus.Prepared;
                data.Time = 0;
            }
            else
            {
                var status = RiderStatus.Running;
                if (groupRideTraining.IsCompleted)
                {
                    status = RiderStatus.Finished;
                    // Called on every fill while completed, but the write-once setter keeps only
                    // the first time.
                    FinishPacketTimeStamp = Clock.Now;
                }
                
                data.Status = status;
                // Event time in seconds is converted to milliseconds and truncated by the cast.
                // For example, 12.3456 s becomes 12345.
                data.Time = (uint)(groupRideTraining.EventTime * 1000);
            }
            
            msg.RidersData.Add(data);
        }
        
        /// <summary>
        /// Deliberately empty, so remote user settings are ignored in group rides.
        /// </summary>
        protected override void HandleNewUserSettingsData(UserSettingsDataRemote userSettings)
        {
        }

        private void UpdateDataForRealRider(RiderRuntimeData data)
        {
            // The server has acknowledged the finish, which lets ShouldClientStart stop the
            // client.
            if (data.Status == RiderStatus.Finished)
                FinishedConfirmed = true;
            
            // Only raises the route distance and never lowers it.
            if (data.Distance > (float)groupRideTraining.MainRider.RouteDistance)
                groupRideTraining.MainRider.RouteDistance = data.Distance;
        }        
    }
}
