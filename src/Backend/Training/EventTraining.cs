/*
 * Event training with a gun time fixed at construction. Start refuses to begin until the event
 * manager has a server time sync. Once started, it records the server start time and the seconds
 * between it and the gun time as a start offset. That offset is pushed to every rider present and
 * to riders added later. EventTime combines the offset with elapsed training time, and analytics
 * report the offset as the delayed start.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training
{
    public abstract class EventTraining : RouteTraining
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        protected readonly EventData eventData;
        private readonly EventManager eventManager;

        protected EventTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route, int eventId,
            DateTime startTimeUtc, int lapCount, ActivityTrainingType activityType) : base(rider, trainingSessionId,
            route, activityType)
        {
            EventId = eventId;
            TrainingGunTime = startTimeUtc;

            // A lap count of zero or less leaves the training single-lap.
            if (lapCount > 0)
            {
                SetMultiLap(lapCount);
            }

            eventManager = IoC.Get<EventManager>();
        }

        public DateTime TrainingGunTime { get; }
        public int EventId { get; private set; }
        private double StartTimeOffset { get; set; }
        /// <summary>
        /// Event time is 0 while prepared and never negative otherwise. For example, starting 30 s
        /// before gun time gives an offset of -30, so EventTime stays 0 until 30 s of training time
        /// have passed.
        /// </summary>
        public double EventTime => IsPrepared ? 0 : Math.Max(0, StartTimeOffset + Time);

        public override bool Start()
        {
            // MinValue means no synchronization has completed yet; Start asks for one and returns
            // false, so the caller has to try again later.
            if (eventManager.SynchronizationDateTimeUtc == DateTime.MinValue)
            {
                Log.Once(this)?.Error("Cannot start training without NTP sync, trying to synchronize");
                eventManager.StartServerTimeSynchronization();
                return false;
            }

            var success = base.Start();
            if (success)
            {
                StartTimeUtc = eventManager.ServerTimeUtc;
                StartTimeOffset = (StartTimeUtc - TrainingGunTime).TotalSeconds;
                foreach (var rider in AllRiders)
                {
                    rider.StartTimeOffset = StartTimeOffset;
                }
            }

            return success;
        }

        protected override void AddRider(IRouteRider rider)
        {
            base.AddRider(rider);
            // Riders added before Start get the default offset 0; Start then overwrites the offset
            // on all riders.
            rider.StartTimeOffset = StartTimeOffset;
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();
            analyticsData.DelayedStart = StartTimeOffset;
            return analyticsData;
        }
    }
}
