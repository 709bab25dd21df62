/*
 * Runs the lifecycle of live segments along a training route: it maps segment data onto route
 * distances, spawns ghost Strava riders ahead of each segment, times the main rider through it and
 * records results and passes. Update is meant to be called repeatedly; it compares the main
 * rider's lap distance with the previous call, and the change in each segment's GetPosition value
 * drives the stages. A segment moves from ready (riders created and eased into place), to active
 * (timed), to finished or canceled, and its riders are terminated afterwards. Teleports,
 * reality-level drops and backward movement all funnel into TryTerminateSegment, which cancels the
 * run and invalidates its open pass.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Training.LiveSegment {

    public class LiveSegmentsController : EventAggregatorSubscriber, IHandle<UserSettingsChangedMessage> {

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Distance in metres before a segment's start at which it becomes ready. It is also the
        /// span over which ghost riders close their initial gap.
        /// </summary>
        private const int SegmentReadySetDistance = 150;

        /// <summary>
        /// Spawn offsets passed to the rider factory for the PR ghost (15) and the KOM/QOM ghost
        /// (30).
        /// </summary>
        private const int SpawnDistanceBehindRiderPr = 15;

        private const int SpawnDistanceBehindRiderKom = 30;

        /// <summary>
        /// Once a rider is at the segment finish, it is removed when it is at least this far ahead
        /// of the main rider.
        /// </summary>
        private const int TerminationDistanceBeforeMainRider = 100;

        /// <summary>
        /// While the main rider is past a finished segment, that segment's riders are removed once
        /// they fall at least this far behind.
        /// </summary>
        private const int TerminationDistanceBehindMainRider = 15;

        private readonly IUserManager userManager;

        private readonly IAssetInstanceManager assetInstanceManager;

        private readonly RouteTraining training;

        private readonly List<TrainingLiveSegment> segments = new List<TrainingLiveSegment>();

        /// <summary>
        /// Segments that are currently timed, keyed by segment id; activeSegmentsOrder keeps their
        /// start order, and its first entry is the one FirstActiveSegment and the list-visibility
        /// logic refer to.
        /// </summary>
        private readonly Dictionary<long, ActiveLiveSegment> activeSegments = new Dictionary<long, ActiveLiveSegment>();

        private readonly List<long> activeSegmentsOrder = new List<long>();

        private readonly List<LiveSegmentResult> completedSegments = new List<LiveSegmentResult>();

        /// <summary>
        /// Shared with training.LiveSegmentPasses, so passes recorded here are visible through the
        /// training.
        /// </summary>
        private readonly List<LiveSegmentPass> passedSegments = new List<LiveSegmentPass>();

        /// <summary>
        /// Main rider lap distance seen on the previous Update; starts at 0.
        /// </summary>
        private double lastDistance;

        /// <summary>
        /// Segments in the ready stage with the riders created for them; an entry is removed when
        /// the segment starts or is unset.
        /// </summary>
        private readonly Dictionary<long, List<StravaRider>> readySegmentsRiders = new Dictionary<long, List<StravaRider>>();

        /// <summary>
        /// Ids already scaled. Scaling rewrites the segment's point times in place, so a second
        /// pass would compound the factors.
        /// </summary>
        private readonly HashSet<long> scaledSegments = new HashSet<long>();

        /// <summary>
        /// Id of the segment whose ready notification is still pending; 0 means none is pending.
        /// </summary>
        private long introductionNotificiationSegment;
		private readonly bool scalableSegments;

        public bool LiveSegmentsEnabled { get; private set; }

        /// <summary>
        /// The constructor subscribes to the main rider's distance and reality-level events, and
        /// OnDestroy must be called to remove those handlers again.
        /// </summary>
        public LiveSegmentsController(RouteTraining training, RouteLiveSegments liveSegments, IUserManager uManager = null, IEventAggregator eventAggregator = null) : base(eventAggregator, true)
        {
            this.training = training;

            ConnectionType = liveSegments.ConnectionType;
			scalableSegments = liveSegments.ScalableSegments;

            messenger = eventAggregator ?? IoC.Get<IEventAggregator>();
            userManager = uManager ?? IoC.Get<IUserManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();

            InitLiveSegments(liveSegments?.Segments);

            training.MainRider.RouteDistanceModifiedAction += OnPinTeleport;
            training.MainRider.RealityLevelModifiedAction += OnRealityLevelChange;
            training.LiveSegmentPasses = passedSegments;

            // The initial enabled state comes from remote settings; later changes arrive through
            // the UserSettingsChangedMessage handler.
            LiveSegmentsEnabled = IsLiveSegmentsEnabled(userManager.GetRemoteSettings());
        }

        public LiveSegmentConnectionType ConnectionType { get; private set; }

        public Action<TrainingLiveSegment> SegmentStarted { get; set; }

        public Action<TrainingLiveSegment, LiveSegmentResult> SegmentFinished { get; set; }

        /// <summary>
        /// Returns null rather than an empty list when no usable segments remain after
        /// InitLiveSegments.
        /// </summary>
        public IReadOnlyList<TrainingLiveSegment> Segments => segments.Count > 0 ? segments : null;

        public IReadOnlyList<LiveSegmentResult> CompletedSegments => completedSegments;

        public ActiveLiveSegment FirstActiveSegment => activeSegmentsOrder.Count == 0 ? null : activeSegments[activeSegmentsOrder.First()];

        /// <summary>
        /// A reality level below 1.0 makes segment passes invalid and terminates ready or active
        /// segments.
        /// </summary>
        public static bool IsRealityLevelValid(double value) => value >= 1.0;

        public static bool IsLiveSegmentsEnabled(UserSettingsDataRemote settings) => settings.LiveSegmentsEnabled && IsRealityLevelValid(settings.RealityLevel);

        public void Update()
        {
            var mainRiderDistance = training.MainRider.LapDistance;
            // Absolute distance moved since the last Update; readiness is only checked when the
            // rider has actually moved.
            var isJumpedDistance = Math.Abs(mainRiderDistance - lastDistance);

            foreach (var segment in segments)
            {
                // The stage transitions below are read from this value: negative to 0 starts the
                // segment, 0 to 1 finishes it, staying at 1 terminates trailing riders, and any
                // move from 0 or more back to negative terminates it.
                var currPosition = segment.GetPosition(mainRiderDistance);
                var prevPosition = segment.GetPosition(lastDistance);

                if (isJumpedDistance > 0)
                {
                    // Readiness needs the rider to be before the segment on both samples and
                    // within 150 m of its start. For example, a start at 1000 and a rider at 860
                    // gives 140, so the segment becomes ready.
                    if (prevPosition < 0 && currPosition < 0 && ShouldSegmentSetReady(segment, mainRiderDistance))
                    {
                        SetSegmentReady(segment, training.MainRider);
                    }
                }
                // Runs on every Update while riders exist for the segment, so ghost positions
                // follow the main rider continuously.
                if (IsSegmentReady(segment))
                {
                    HandleSegmentReady(segment, training.MainRider);
                }
                if (prevPosition < 0 && currPosition == 0)
                {
                    HandleSegmentStart(segment, training.MainRider);
                }
                if (prevPosition == 0 && currPosition == 1)
                {
                    HandleSegmentFinish(segment);
                }
                if (prevPosition == 1 && currPosition == 1)
                {
                    HandleSegmentTerminating(segment);
                }
                if (prevPosition >= 0 && currPosition < 0)
                {
                    TryTerminateSegment(segment);
                }
            }

            // Stored before the rider cleanup so the next call compares against this frame's
            // distance.
            lastDistance = mainRiderDistance;

            UpdateExistingStravaRiders();
            RemoveTerminatedStravaRiders();
        }

        public void OnDestroy()
        {
            training.MainRider.RouteDistanceModifiedAction -= OnPinTeleport;
            training.MainRider.RealityLevelModifiedAction -= OnRealityLevelChange;
        }

        private void InitLiveSegments(List<LiveSegmentItem> liveSegments)
        {
            // A null list leaves segments untouched, so Segments reports null.
            if (liveSegments is null) return;

            segments.Clear();

            var segmentsWithoutOverlapping = new List<TrainingLiveSegment>();

            foreach (var liveSegment in liveSegments)
            {
                // Segments whose end points cannot be placed on the route, or that are longer than
                // it, are skipped.
                if (!TryGetLiveSegmentEndPoints(liveSegment, training.Route, out var startDistance, out var endDistance))
                {
                    continue;
                }

                var segment = new TrainingLiveSegment
                {
                    Data = liveSegment, StartDistance = startDistance, EndDistance = endDistance
                };
                segmentsWithoutOverlapping.Add(segment);
            }

            SetNonOverlappingSegments(segmentsWithoutOverlapping);
        }

        private void SetNonOverlappingSegments(List<TrainingLiveSegment> uncheckedSegments)
        {
            // After sorting by start distance, a segment is kept only if it starts strictly after
            // the end of the last kept one. With segments [100,400], [300,600] and [450,700], the
            // second is dropped and the third is kept.
            uncheckedSegments.Sort((x, y) => x.StartDistance.CompareTo(y.StartDistance));

            var lastUsableEndDistance = double.MinValue;
            foreach (var segment in uncheckedSegments)
            {
                if (segment.StartDistance <= lastUsableEndDistance)
                {
                    continue;
                }

                segments.Add(segment);
                lastUsableEndDistance = segment.EndDistance;
            }
        }

        private void UpdateExistingStravaRiders()
        {
            // Frees riders that have reached the finish and are 100 m or more ahead of the main
            // rider, even when no segment is active.
            TryTerminateRiders(removalCondition: rider => rider.IsAtSegmentFinish && rider.LapDistance - TerminationDistanceBeforeMainRider >= training.MainRider.LapDistance);

            if (activeSegments.Count == 0) return;

            var firstSegmentId = activeSegmentsOrder[0];
            // Only riders of the earliest started active segment stay in list views, and only
            // while live segments are enabled.
            training.StravaRiders.Values.ForEach(r => r.HiddenInRiderListViews = !LiveSegmentsEnabled || r.SegmentId != firstSegmentId);
        }

        private bool IsSegmentReady(TrainingLiveSegment segment) => readySegmentsRiders.TryGetValue(segment.Data.SegmentId, out _);

        private bool ShouldSegmentSetReady(TrainingLiveSegment segment, double mainRiderDistance)
        {
            // A segment already in readySegmentsRiders is not readied twice, so its riders are not
            // duplicated.
            if (IsSegmentReady(segment)) return false;

            return segment.StartDistance - mainRiderDistance <= SegmentReadySetDistance;
        }

        private void SetSegmentReady(TrainingLiveSegment segment, IRouteRider realRider)
        {
            var segmentId = segment.Data.SegmentId;

            // Marks this segment for the one-time ready notification in HandleSegmentReady.
            introductionNotificiationSegment = segmentId;

            // Scaling happens at most once per segment id, and it happens before the riders are
            // created so they get the scaled times.
            if (scalableSegments && scaledSegments.Add(segmentId))
            {
                ScaleCustomSegments(segment, realRider.Gender);
            }

            var riders = CreateRiders(segment);
            readySegmentsRiders.Add(segmentId, riders);

            Log.Info($"[SLS] Segment (ID: {segmentId}) has been set as ready.");
        }

        private void UnsetSegmentReady(TrainingLiveSegment segment)
        {
            var segmentId = segment.Data.SegmentId;
            // Segments that are not ready are left alone, so this is safe to call from every
            // termination path.
            if (!readySegmentsRiders.ContainsKey(segmentId)) return;

            TryTerminateRiders(segmentId);

            readySegmentsRiders.Remove(segmentId);

            Log.Info($"[SLS] Segment (ID: {segmentId}) has been unset as ready, cause: rider's unexpected behaviour.");
        }

        private void HandleSegmentReady(TrainingLiveSegment segment, IRouteRider realRider)
        {
            if (!readySegmentsRiders.TryGetValue(segment.Data.SegmentId, out var riders))
            {
                return;
            }

            // Clamped at 0, so a rider past the start counts as 0 m away. More than 150 m means
            // the rider moved back out of range, and the segment is terminated.
            var distanceToStart = Math.Max(0, segment.StartDistance - realRider.LapDistance);
            if (distanceToStart > SegmentReadySetDistance)
            {
                TryTerminateSegment(segment);
                return;
            }

            // Published only once per readiness, while the rider is strictly between the start and
            // 150 m from it and live segments are enabled. Clearing the field blocks repeats.
            if (LiveSegmentsEnabled && introductionNotificiationSegment != 0 && segment.Data.SegmentId == introductionNotificiationSegment && distanceToStart < SegmentReadySetDistance && distanceToStart > 0)
            {
                messenger.PublishOnUIThread(new LiveSegmentReadyMessage(segment.Data));
                introductionNotificiationSegment = 0L;
            }

            foreach (var rider in riders)
            {
                if (rider == null)
                {
                    continue;
                }

                // The ghost's gap shrinks linearly to zero at the segment start. At 75 m out the
                // factor is 0.5, so a ghost with a 30 m gap is placed 15 m behind the main rider.
                var interpolation = distanceToStart / SegmentReadySetDistance;
                var riderDistance = realRider.LapDistance - rider.RealRiderInitialGap * interpolation;
                rider.SetDistance(riderDistance);
            }
        }

        private void HandleSegmentStart(TrainingLiveSegment segment, IRouteRider realRider)
        {
            // A pass is recorded even when it is invalid; an invalid start terminates the segment
            // instead of activating it.
            if (!HandleSegmentPassOnSegmentStart(segment))
            {
                TryTerminateSegment(segment);
                return;
            }

            var segmentId = segment.Data.SegmentId;
            // A segment that is already active, or that was never readied, is not started again.
            if (activeSegments.ContainsKey(segmentId))
            {
                return;
            }

            if (!readySegmentsRiders.TryGetValue(segmentId, out var riders))
            {
                return;
            }

            activeSegments[segmentId] = new ActiveLiveSegment(segment, realRider);
            activeSegmentsOrder.Add(segmentId);

            introductionNotificiationSegment = 0;

            foreach (var rider in riders)
            {
                if (rider == null || rider.SegmentId != segmentId)
                {
                    continue;
                }

                rider.TrainingTimeAtSegmentStart = training.Time;
                // From here the riders are driven by the segment rather than by
                // HandleSegmentReady, which no longer runs because the ready entry is removed
                // below.
                rider.ControlledBySegment = true;
                rider.HiddenInRiderListViews = false;
            }

            SegmentStarted?.Invoke(segment);

            readySegmentsRiders.Remove(segmentId);

            Log.Info($"[SLS] Segment (ID: {segmentId}) has been started.");
        }

        private void HandleSegmentFinish(TrainingLiveSegment segment)
        {
            // The pass finish time is recorded before the activity check, so a pass is closed even
            // when no active run exists for it.
            HandleSegmentPassOnSegmentFinish(segment);

            if (activeSegments.Count == 0) return;

            var segmentId = segment.Data.SegmentId;
            if (!activeSegments.TryGetValue(segmentId, out var activeSegment))
            {
                return;
            }

            foreach (var rider in training.StravaRiders.Values)
            {
                // Riders of the finished segment are hidden but not terminated; the distance rules
                // in HandleSegmentTerminating and UpdateExistingStravaRiders remove them later.
                if (rider.SegmentId == segmentId) rider.HiddenInRiderListViews = true;
            }

            // The active segment's own SegmentTime becomes the result time.
            var result = CompleteSegment(segment, activeSegment.SegmentTime, training.MainRider.Gender);

            Log.Info($"[SLS] Segment (ID: {segmentId}) has been finished successfully.");

            SegmentFinished?.Invoke(segment, result);
            messenger.PublishOnUIThread(new LiveSegmentFinishedMessage(result));

            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);
        }

        private void HandleSegmentCanceled(TrainingLiveSegment segment)
        {
            if (activeSegments.Count == 0) return;

            var segmentId = segment.Data.SegmentId;
            if (!activeSegments.ContainsKey(segmentId)) return;

            // A canceled run is still stored as a result, with a NaN time.
            CompleteSegment(segment, double.NaN, training.MainRider.Gender);
            TryTerminateRiders(segmentId);

            activeSegments.Remove(segmentId);
            activeSegmentsOrder.Remove(segmentId);

            Log.Info($"[SLS] Segment (ID: {segmentId}) has been canceled, cause: rider's unexpected behaviour.");
        }

        private void HandleSegmentTerminating(TrainingLiveSegment segment)
        {
            // Runs while the main rider stays past the finish, removing each of this segment's
            // riders once it trails by 15 m or more.
            TryTerminateRiders(segment.Data.SegmentId, rider => training.MainRider.LapDistance - TerminationDistanceBehindMainRider >= rider.LapDistance);
        }

        private LiveSegmentResult CompleteSegment(TrainingLiveSegment segment, double time, UserGender gender)
        {
            var result = new LiveSegmentResult
            {
                SegmentId = segment.Data.SegmentId,
                Name = segment.Data.Name,
                LengthMeters = segment.Length,
                AscentMeters = segment.Data.Ascent,
                AverageGrade = segment.Data.AverageGrade,
                Time = time,
                TimeBest = double.NaN,
                TimePr = double.NaN,
                RiderGender = gender
            };

            // The best time compared against is the KOM effort for male riders and the QOM effort
            // for everyone else. An effort with a zero duration counts as missing and leaves the
            // time as NaN.
            var effortType = gender == UserGender.Male ? EffortType.Kom : EffortType.Qom;
            var bestEffort = segment.Data.Efforts.Find(e => e.Type == effortType);
            if (bestEffort is { Time: { Ticks: not 0 } })
            {
                result.TimeBest = bestEffort.Time.TotalSeconds;
            }

            var prEffort = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);
            if (prEffort is { Time: { Ticks: not 0 } })
            {
                result.TimePr = prEffort.Time.TotalSeconds;
            }

            AddCompletedSegment(result);

            return result;
        }

        private void AddCompletedSegment(LiveSegmentResult result)
        {
            // Contains uses the result type's own equality, and Single then picks the stored entry
            // by segment id; Single throws if no entry or several entries share that id.
            if (completedSegments.Contains(result))
            {
                var existingResult = completedSegments.Single(r => r.SegmentId == result.SegmentId);
                // The stored result is kept when it compares below the new one; otherwise the new
                // result replaces it.
                if (existingResult.CompareTo(result) < 0)
                {
                    return;
                }

                completedSegments.Remove(result);
            }

            completedSegments.Add(result);
        }

        private bool HandleSegmentPassOnSegmentStart(TrainingLiveSegment segment)
        {
            var data = new LiveSegmentPass
            {
                SegmentId = segment.Data.SegmentId,
                StartTrainingTime = training.MainRider.TrainingTime,
                IsInvalid = !IsRealityLevelValid(training.MainRider.RealityLevel)
            };

            passedSegments.Add(data);

            Log.Info($"[SLS] Pass started - segment ID: {data.SegmentId}, pass index: {passedSegments.Count - 1}, " +
                     $"start time: {data.StartTrainingTime}, valid: {!data.IsInvalid}");

            return !data.IsInvalid;
        }

        private void HandleSegmentPassOnSegmentFinish(TrainingLiveSegment segment)
        {
            // Closes the most recent open pass for this segment; repeated passes of the same
            // segment each keep their own entry.
            var data = passedSegments.FindLast(s => s.SegmentId == segment.Data.SegmentId && !s.IsCompleted);
            if (data is null) return;

            data.FinishTrainingTime = training.MainRider.TrainingTime;

            Log.Info($"[SLS] Pass finished - segment ID: {data.SegmentId}, pass index: {passedSegments.IndexOf(data)}," +
                     $" finish time: {data.FinishTrainingTime}, valid: {!data.IsInvalid}");
        }

        /// <summary>
        /// Either factory call may return null. Only non-null riders are added to the training, and
        /// callers skip null entries in the returned list, which holds the leader ghost first and
        /// the PR ghost second.
        /// </summary>
        private List<StravaRider> CreateRiders(TrainingLiveSegment segment)
        {
            var pRider = StravaRidersFactory.CreatePr(training.MainRider, segment, SpawnDistanceBehindRiderPr, assetInstanceManager);
            var kRider = training.MainRider.Gender == UserGender.Male
                ? StravaRidersFactory.CreateKom(training.MainRider, segment, SpawnDistanceBehindRiderKom, assetInstanceManager)
                : StravaRidersFactory.CreateQom(training.MainRider, segment, SpawnDistanceBehindRiderKom, assetInstanceManager);

            if (pRider != null) training.AddStravaRider(pRider);
            if (kRider != null) training.AddStravaRider(kRider);

            return new List<StravaRider>
            {
                kRider,
                pRider
            };
        }

        private void OnRealityLevelChange()
        {
            if (!IsRealityLevelValid(training.MainRider.RealityLevel))
            {
                TerminateReadyOrActiveSegments();
            }
        }

        private void OnPinTeleport(RouteDistanceModifiedData data)
        {
            // Only forward jumps terminate segments here; backward moves are caught in Update by
            // the position and distance checks.
            if (data.NewDistance <= data.OldDistance)
            {
                return;
            }

            TerminateReadyOrActiveSegments();
        }

        private void TerminateReadyOrActiveSegments()
        {
            segments.ForEach(s => TryTerminateSegment(s));
            introductionNotificiationSegment = 0L;
        }

        private void ScaleCustomSegments(TrainingLiveSegment trainingSegment, UserGender gender)
        {
            var segment = trainingSegment.Data;
            var prEffort = segment.Efforts.FirstOrDefault(e => e.Type == EffortType.Pr);
            if (prEffort == null)
            {
                Log.Error($"The PR effort of segment {segment.SegmentId} is missing! The segment scaling is not possible");
                return;
            }

            // The KOM/QOM point times become 70% of the original PR time for male riders and 80%
            // otherwise.
            var leaderMultiplier = gender == UserGender.Male ? 0.7 : 0.8;

            var userScale = 1.0;
            // Without power data the scale stays 1.0, so PR times are kept and only the leader
            // times are derived.
            var averagePower = training.MainRider.PowerBuffer?.Average ?? double.NaN;
            if (!double.IsNaN(averagePower))
            {
                userScale = GetCustomSegmentsScale(averagePower / training.MainRider.Weight);
            }

            foreach (var point in segment.Points)
            {
                var prSeconds = point.PrTime.TotalSeconds;
                point.PrTime = TimeSpan.FromSeconds(prSeconds * userScale);
                // Leader times are based on the unscaled PR seconds read above. A 100 s point at a
                // scale of 0.9 for a male rider becomes PR 90 s and KOM/QOM 70 s.
                var kqTime = TimeSpan.FromSeconds(prSeconds * leaderMultiplier);
                point.KomTime = kqTime;
                point.QomTime = kqTime;
            }

            // All efforts other than PR are replaced by one generated leader effort, and each
            // effort's time is set to the largest point time of its kind.
            segment.Efforts.RemoveAll(e => e.Type != EffortType.Pr);

            prEffort.Time = segment.Points.Max(p => p.PrTime);
            segment.Efforts.Add(new LiveSegmentEffort
            {
                Name = "Best",
                Date = DateTimeUtils.Now,
                Type = gender == UserGender.Male ? EffortType.Kom : EffortType.Qom,
                Time = segment.Points.Max(p => p.KomTime)
            });
        }

        private static double GetCustomSegmentsScale(double userWKg)
        {
            // Both branches pass the pair 2.7 and 0.9 to VTMath.Lerp, so the two pieces meet at
            // 2.7 W/kg.
            if (userWKg < 2.7)
            {
                return VTMath.Lerp(0.5, 1.75, 2.7, 0.9, userWKg);
            }
            return VTMath.Lerp(2.7, 0.9, 5.5, 0.6, userWKg);
        }

        private void TryTerminateSegment(TrainingLiveSegment segment)
        {
            // Cancellation runs before UnsetSegmentReady, and together they cover both the active
            // and the ready stage. Any pass of the segment that is not already completed or
            // invalid is then invalidated.
            HandleSegmentCanceled(segment);
            UnsetSegmentReady(segment);
            passedSegments.Where(p => p.SegmentId == segment.Data.SegmentId).ForEach(p => TryInvalidateSegmentPass(p));
        }

        private void TryInvalidateSegmentPass(LiveSegmentPass pass)
        {
            if (pass.IsCompleted || pass.IsInvalid)
            {
                return;
            }

            pass.IsInvalid = true;
            Log.Info($"[SLS] Segment pass (ID: {pass.SegmentId}, index: {passedSegments.IndexOf(pass)}) has been " +
                     $"invalidated, cause: rider's unexpected behaviour.");
        }

        /// <summary>
        /// A segmentId of -1 selects riders of every segment, and a null condition terminates every
        /// selected rider. Terminate only marks riders; RemoveTerminatedStravaRiders removes them
        /// from the training at the end of Update.
        /// </summary>
        private void TryTerminateRiders(long segmentId = -1, Func<StravaRider, bool> removalCondition = null)
        {
            foreach (var rider in training.StravaRiders.Values)
            {
                if (segmentId != -1 && rider.SegmentId != segmentId)
                {
                    continue;
                }

                if (removalCondition == null)
                {
                    rider.Terminate();
                    continue;
                }

                if (!removalCondition(rider))
                {
                    continue;
                }

                rider.Terminate();
            }
        }

        private void RemoveTerminatedStravaRiders()
        {
            var stravaRiders = training.StravaRiders;
            if (stravaRiders.Count == 0) return;

            // Ids are copied into a list first so the rider collection is not changed while it is
            // being enumerated.
            var riderIdsToRemove = stravaRiders.Values.Where(r => r.ShouldBeTerminated).Select(r => r.Id).ToList();
            foreach (var id in riderIdsToRemove)
            {
                training.RemoveStravaRider(id);
            }
        }

        private bool TryGetLiveSegmentEndPoints(LiveSegmentItem liveSegment, Trajectory trajectory, out double startDistance, out double endDistance)
        {
            startDistance = double.NaN;
            endDistance = double.NaN;

            var routeLength = trajectory.Length;
            var liveSegmentLength = liveSegment.Length;

            if (liveSegmentLength > routeLength)
            {
                Log.Warn($"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId}.");
                return false;
            }

            // Both segment end coordinates are projected onto the route, which gives route
            // distances plus the offset of each coordinate from the route.
            var start = trajectory.FindClosestPoint(liveSegment.Start.Latitude, liveSegment.Start.Longitude, out var startPointOffset);
            var end = trajectory.FindClosestPoint(liveSegment.End.Latitude, liveSegment.End.Longitude, out var endPointOffset);

            if (double.IsNaN(start) || double.IsNaN(end))
            {
                Log.Warn($"Unable to transform end points of live segment {liveSegment.SegmentId} into the route {training.RouteId} space.");
                return false;
            }

            var segTrackLength = end - start;
            // The gap between the segment's stated length and its projected span is shared between
            // the two ends in proportion to their offsets, so the result spans exactly the stated
            // length. For a 1000 m segment projected to 200–1150 with offsets 6 and 4, the missing
            // 50 m splits 30/20, giving 170–1170. With both offsets zero, all of it goes to the
            // end.
            var underflowLength = liveSegmentLength - segTrackLength;
            var maxGlobalOffset = startPointOffset + endPointOffset;

            var startOffsetWeight = maxGlobalOffset > 0.0 ? VTMath.Clamp01(startPointOffset / maxGlobalOffset) : 0.0;
            var endOffsetWeight = 1.0 - startOffsetWeight;

            var underflowStartOffset = underflowLength * startOffsetWeight;
            var underflowEndOffset = underflowLength * endOffsetWeight;

            start -= underflowStartOffset;
            end += underflowEndOffset;

            // A span that spills past either route end is shifted back inside without changing its
            // length, and it is rejected if it still does not fit. A start of -20 moves the span
            // 20 m forward to begin at 0.
            if (start < 0.0)
            {
                end += -start;
                start = 0.0;
                if (end > routeLength)
                {
                    Log.Warn($"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId} after length correction.");
                    return false;
                }
            }

            if (end > routeLength)
            {
                start -= end - routeLength;
                end = routeLength;
                if (start < 0.0)
                {
                    Log.Warn($"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId} after length correction.");
                    return false;
                }
            }

            startDistance = start;
            endDistance = end;
            return true;
        }

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            if (message?.Data is null)
            {
                return;
            }

            // Changing the setting does not terminate running segments; it only affects
            // notifications and list visibility.
            LiveSegmentsEnabled = IsLiveSegmentsEnabled(message.Data);
        }
    }

}
