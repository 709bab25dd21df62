/*
 * Group ride training for either a scheduled group ride or an instant ride, chosen by constructor;
 * a null GroupRide marks an instant ride throughout. In magnet mode, Start gives a main rider who
 * is not the leader a MagnetRealityCalculator, built from the leader and a power spline. Update
 * then recomputes ride reality at most every 0.5 s of training time, optionally teleporting the
 * main rider just behind the leader. Update also raises TrainingCompleted once, when the distance
 * or duration target is reached. Activity and analytics data are tagged with either the event id
 * or the instant ride id.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.GroupRide.MagnetReality;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
    public class GroupRideTraining : EventTraining, IRouteRiderProvider
    {
        private MagnetRealityCalculator magnetCalculator;
        private WeakEvent<EventHandler> trainingCompleted;
        /// <summary>
        /// Starting at MinValue makes the first throttle check pass as soon as a calculator exists.
        /// </summary>
        private double lastRideRealityUpdateTimestamp = double.MinValue;
        /// <summary>
        /// Minimum training time, in seconds, between two ride reality recomputations.
        /// </summary>
        private const double RideRealitySamplingGap = 0.5;
        
        private const int TeleportPowerThreshold = 10;

        /// <summary>
        /// Latch so TrainingCompleted is raised only once per training.
        /// </summary>
        private bool targetValueReached = false;
        private bool useTeleport;
        
        public GroupRideTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route,
            GroupRideData eventData) : base(rider, trainingSessionId, route, eventData.Id, eventData.StartTimeUtc,
            eventData.Laps, ActivityTrainingType.GroupRide)
        {
            GroupRide = eventData;

            // Only magnet mode sets a default reality and buffers reality level samples, which
            // PowerSaving averages.
            if (GroupRide.Mode == GroupRideMode.Magnet)
            {
                MainRider.RideReality = GroupRideReality.CreateDefault();
                MainRider.AddAttributeBuffer(SydenorAttribute.RealityLevel);
            }
        }
        
        // Instant ride constructor
        public GroupRideTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route,
            InstantRideDetail instantGroupRide) : base(rider, trainingSessionId, route, instantGroupRide.Info.Id,
            instantGroupRide.Info.StartTime.ToUniversalTime(), 1, ActivityTrainingType.InstantRide)
        {
            InstantRideInfo = instantGroupRide.Info;
            // Instant rides always get magnet setup, matching GetMode, which falls back to Magnet
            // when GroupRide is null.
            MainRider.RideReality = GroupRideReality.CreateDefault();
            MainRider.AddAttributeBuffer(SydenorAttribute.RealityLevel);
        }

        public int GetLeaderId()
        {
            // Instant ride info takes precedence; otherwise the group ride's leader is used.
            return InstantRideInfo?.LeaderId ?? GroupRide.LeaderId;
        }

        private double GetMagnetModeTeleportGap()
        {
            if (InstantRideInfo != null)
            {
                // Instant rides use a fixed teleport gap of 60 instead of an event setting.
                return 60.0;
            }

            return GroupRide.MagnetModeTeleportGap;
        }

        private GroupRideMode GetMode()
        {
            return GroupRide?.Mode ?? GroupRideMode.Magnet;
        }

        /// <summary>
        /// The calculator exists only after a magnet-mode Start for a non-leader, and recomputation
        /// is throttled by RideRealitySamplingGap.
        /// </summary>
        private bool UpdateMagnet => magnetCalculator != null && State == TrainingState.Running &&
                                     (Time - lastRideRealityUpdateTimestamp > RideRealitySamplingGap);

        /// <summary>
        /// Teleport needs all three conditions: it was enabled at Start, the reality time gap
        /// exceeds the teleport gap, and current power is above the threshold.
        /// </summary>
        private bool UseTeleport => useTeleport &&
                                    RideReality.TimeGap > GetMagnetModeTeleportGap() &&
                                    MainRider.GetCurrentValue(SydenorAttribute.Power) > TeleportPowerThreshold;

        public double MaxMagnetTimeGap => magnetCalculator?.MaxMagnetTimeGap ?? 0.0;

        public double PowerSaving
        {
            get
            {
                // Without a reality level buffer, reality stays 100, so the saving is 0.
                int reality = 100;
                
                if (MainRider.SamplesBuffers.TryGetValue(SydenorAttribute.RealityLevel, out var realityAverage))
                {
                    reality = (int)realityAverage.Average;
                }

                // Example: an average reality of 75 gives (100 - 75) / 100 = 0.25; the int cast
                // truncates, so 74.9 counts as 74, giving 0.26.
                return (100 - reality) / 100.0f;
            }
        }

        public GroupRideData GroupRide { get; }
        public InstantRideInfoData InstantRideInfo { get; }

        /// <summary>
        /// A virtual leader, when present, is preferred over the networked leader.
        /// </summary>
        public IRouteRider Leader => VirtualLeader as IRouteRider ?? NetLeader;

        public double LeaderRouteDistance()
        {
            if (VirtualLeader != null)
            {
                return VirtualLeader.GetCurrentValue(SydenorAttribute.Distance);
            }

            return NetLeader?.RouteDistance ?? 0;
        }
        
        private VirtualRider VirtualLeader => VirtualRiders.Values
            .FirstOrDefault(r => r.RiderType == global::Sydenor.Backend.Route.VirtualPartner.VirtualRiderType.VirtualLeader);

        private NetRider NetLeader => GetNetRiderByUserId(GetLeaderId());

        /// <summary>
        /// A zero duration means no duration target; instant rides have neither a duration nor a
        /// distance target.
        /// </summary>
        private bool DurationCompleted => GroupRide != null && GroupRide.DurationSeconds != 0 &&
                                          EventTime >= GroupRide.DurationSeconds;

        private bool DistanceCompleted => GroupRide != null && GroupRide.DistanceMeters != 0 &&
                                          MainRider.RouteDistance >= GroupRide.DistanceMeters;

        public bool LeaderFinished { get; set; }

        public GroupRideReality RideReality => MainRider.RideReality;

        /// <summary>
        /// Reaching the route finish also counts as completed, although only the distance and
        /// duration targets raise TrainingCompleted.
        /// </summary>
        public bool IsCompleted => MainRider.IsAtFinish || DistanceCompleted || DurationCompleted;

        IRouteRider IRouteRiderProvider.GetRider(int userId)
        {
            // The main rider is answered directly; any other id goes to the net rider lookup.
            if (userId == MainRider.UserId)
            {
                return MainRider;
            }

            return GetNetRiderByUserId(userId);
        }

        public event EventHandler TrainingCompleted
        {
            add => trainingCompleted += value;
            remove => trainingCompleted -= value;
        }

        public bool IsLeader(NetRider rider)
        {
            var leaderId = GetLeaderId();
            
            
            // For a null rider, the comparison is against a null UserId, so a null rider is never
            // the leader.
            return leaderId.Equals(rider?.UserId);
        }

        public override void Update()
        {
            base.Update();

            if (!targetValueReached)
            {
                if (DistanceCompleted || DurationCompleted)
                {
                    targetValueReached = true;
                    SafeInvoke(trainingCompleted);
                }
            }

            if (UpdateMagnet)
            {
                lastRideRealityUpdateTimestamp = Time;
                // The rider is placed 1 behind the leader's route distance before reality is
                // recomputed from the new position.
                if (UseTeleport && Leader != null)
                {
                    MainRider.RouteDistance = Leader.RouteDistance - 1;
                }

                MainRider.RideReality = magnetCalculator.ComputeRideReality();
            }
        }

        public override bool Start()
        {
            var success = base.Start();

            if (success && GetMode() == GroupRideMode.Magnet)
            {
                // The leader gets no magnet calculator, so it is never pulled toward itself.
                if (MainRider.UserId != GetLeaderId())
                {
                    // The amount of event time that is not training time, e.g. joining 120 s after
                    // gun time gives 120.
                    var interruptOffset = EventTime - Time;
                    LinearSpline frcSpline;

                    if (GroupRide == null || GroupRide.MagnetModeSpline.IsNullOrEmpty())
                    {
                        frcSpline = MagnetRealityCalculator.GetDefaultFrcSpline();
                    }
                    else
                    {
                        // The spline is built from the event's key/value pairs; a null or empty
                        // set falls back to the default spline.
                        frcSpline = new LinearSpline();
                        foreach (var power in GroupRide.MagnetModeSpline)
                        {
                            frcSpline.AddPoint(power.Key, power.Value);
                        }
                    }

                    if (VirtualLeader != null)
                    {
                        magnetCalculator = new MagnetRealityCalculator(MainRider.UserId, VirtualLeader,
                            this, interruptOffset, frcSpline);
                    }
                    else
                    {
                        magnetCalculator = new MagnetRealityCalculator(MainRider.UserId,
                            GetLeaderId(), this, interruptOffset, frcSpline);
                    }

                    // Teleport is enabled only when the calculator's maximum magnet gap is
                    // positive and below the teleport gap, e.g. 30 against 60; null comparisons
                    // evaluate to false.
                    useTeleport = GetMagnetModeTeleportGap() > magnetCalculator?.MaxMagnetTimeGap &&
                                  magnetCalculator?.MaxMagnetTimeGap > 0;

                    if (useTeleport)
                    {
                        // The start-time jump to the leader happens only once the leader is past
                        // route distance 100.
                        if (Leader?.RouteDistance > 100)
                        {
                            MainRider.RouteDistance = Leader.RouteDistance;
                        }
                    }
                }
            }

            return success;
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var dataBuilder = base.SetUpActivityDataBuilder();

            if (dataBuilder == null)
            {
                return null;
            }

            dataBuilder
                .SetActivityType(GroupRide != null
                    ? ActivityTrainingType.GroupRide
                    : ActivityTrainingType.InstantRide)
                .SetDrafting(GroupRide?.Drafting ?? false)
                .SetRaceTime(EventTime)
                .SetPowerSavingPercentage(PowerSaving);

            if (GroupRide != null)
            {
                dataBuilder.SetEventId(GroupRide.Id);
            }
            else
            {
                // Both constructors set exactly one of GroupRide and InstantRideInfo, so
                // InstantRideInfo is set whenever GroupRide is null.
                dataBuilder.SetInstantRideId(InstantRideInfo.Id);
            }

            return dataBuilder;
        }
        private void SafeInvoke(WeakEvent<EventHandler> callback)
        {
            ExceptionUtils.SafeInvoke(callback, this, EventArgs.Empty);
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var analyticsData = base.GetAnalyticsData();

            if (GroupRide != null)
            {
                analyticsData.EventId = GroupRide?.Id;
            }
            else
            {
                analyticsData.InstantRideId = InstantRideInfo.Id;
            }

            return analyticsData;
        }

        public override AnalyticTrainingType GetAnalyticTrainingType()
        {
            if (GroupRide == null)
            {
                return AnalyticTrainingType.InstantRide;
            }
            
            return AnalyticTrainingType.GroupRide;
        }
    }
}
