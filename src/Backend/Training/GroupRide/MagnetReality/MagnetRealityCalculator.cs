using JetBrains.Annotations;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Riders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.GroupRide.MagnetReality
{
    /// <summary>
    /// Tracks distance and time samples for the rider and the leader, and turns the time gap
    /// between them into a force reduction coefficient through a spline.
    /// </summary>
    public class MagnetRealityCalculator
    {
        /// <summary>
        /// Both lists always keep at least one sample because they are seeded in the constructor
        /// and only replaced or trimmed afterwards.
        /// </summary>
        private readonly List<GapPair> leaderGapData = new List<GapPair>();
        private readonly List<GapPair> riderGapData = new List<GapPair>();

        private readonly LinearSpline forceReductionSpline;
        public double MaxMagnetTimeGap { get; private set; }
        /// <summary>
        /// Holds the time the leader was first seen as stale, so that the warning is logged once
        /// per stale period.
        /// </summary>
        private object logRiderNotConnectedHash;

        private int NetGroupLeaderUserId { get; }
        private IRouteRider Leader { get; set; }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private MagnetLeaderType LeaderType { get; }

        private int RiderUserId { get; }

        private IRouteRiderProvider RiderProvider { get; }

        /// <summary>
        /// Creates Magnet reality calculator for repulse method with specified linear spline.
        /// </summary>
        public MagnetRealityCalculator(int riderId, int netGroupLeaderUserId,
            IRouteRiderProvider riderProvider, double offset, LinearSpline forceReductionSpline) : this(riderId,
            netGroupLeaderUserId, null, riderProvider, offset, forceReductionSpline)
        {
        }

        /// <summary>
        /// Creates Magnet reality calculator for attract method with specified linear spline.
        /// </summary>
        public MagnetRealityCalculator(int riderId, IRouteRider virtualGroupLeader,
            IRouteRiderProvider riderProvider, double offset, LinearSpline forceReductionSpline) : this(riderId, 0,
            virtualGroupLeader,
            riderProvider, offset, forceReductionSpline)
        {
        }

        private MagnetRealityCalculator(int riderId, int netGroupLeaderUserId, IRouteRider virtualGroupLeader,
            IRouteRiderProvider riderProvider, double offset, LinearSpline forceReductionSpline)
        {
            // A positive network leader id selects the network mode; zero or a negative id falls
            // back to the virtual leader argument.
            if (netGroupLeaderUserId > 0)
            {
                if (riderId == netGroupLeaderUserId)
                {
                    throw new ArgumentException("riderId must be different from netGroupLeaderUserId");
                }

                NetGroupLeaderUserId = netGroupLeaderUserId;
                LeaderType = MagnetLeaderType.NetRiderMagnet;
                // Leader will be resolved later, this class will automatically reconnect underlying riders
            }
            else
            {
                Leader = virtualGroupLeader ?? throw new ArgumentException("virtualGroupLeader must not be null.");
                LeaderType = MagnetLeaderType.VirtualRiderMagnet;
            }

            RiderProvider = riderProvider ?? throw new ArgumentNullException(nameof(riderProvider));
            this.forceReductionSpline = forceReductionSpline ?? throw new ArgumentNullException(nameof(forceReductionSpline));

            RiderUserId = riderId;

            // Seeding both lists at time minus offset shifts every computed gap by the offset. For
            // example, an offset of 3 starts both lists at distance 0 and time -3.
            leaderGapData.Add(new GapPair(0, -offset));
            riderGapData.Add(new GapPair(0, -offset));

            //finds the maximum time gap (x position) of the spline
            for (var i = 0; i < forceReductionSpline.Count; i++)
            {
                // MaxMagnetTimeGap starts at zero, so a spline whose points all lie at negative x
                // leaves it at zero.
                CheckAndSetMaxMagnetTimeGap(forceReductionSpline.XAt(i));
            }
        }

        /// <summary>
        /// Returns time gap between violet (our rider) and yellow (computed from route distance and current speed).
        /// 
        /// Y
        /// ^ (leader time - rider time) and correspond to computed group ride gap
        /// | time of rider changes
        /// t      violet (our rider)
        /// i    t/
        /// m   y/
        /// e  t/
        /// |y/ <- yellow (group ride leader)
        /// |/
        /// +―――――> X (Distance)
        /// 
        /// Positive values means that our rider is ahead of group ride leader.
        /// </summary>
        public GroupRideReality ComputeRideReality()
        {
            var rider = RiderProvider.GetRider(RiderUserId);
            if (LeaderType == MagnetLeaderType.NetRiderMagnet)
            {
                // Re-resolved on every call so that a network leader who reconnects is picked up
                // again; it may be null.
                Leader = RiderProvider.GetRider(NetGroupLeaderUserId);
            }

            // A leader counts as stale after five seconds without network updates. Once updates
            // resume, the stored key is cleared so a later stale period logs again.
            if (Leader is NetRider leader && leader.TimeSinceLastNetworkUpdate > TimeSpan.FromSeconds(5d))
            {
                if (logRiderNotConnectedHash == null)
                {
                    logRiderNotConnectedHash = Clock.Now.TotalMilliseconds;
                }

                Log.Once(logRiderNotConnectedHash)?.Warn("GroupRide Leader not receiving data");
            }
            else
            {
                logRiderNotConnectedHash = null;
            }

            UpdateGapData(riderGapData, rider);
            UpdateGapData(leaderGapData, Leader);

            // Leader didn't started riding, we can't compute gap properly, return default reality
            if (leaderGapData.LastOrDefault().TimeOrZero() <= 0.0)
            {
                return new GroupRideReality(0, 1.0, true);
            }

            // Leader is ahead of player
            bool rearPlayer = IsBehindLeader();

            // Get front / rear players' gap data
            var (front, rear) = GetGapData(rearPlayer);

            // Remove unnecessary data
            CleanGapData(front, rear);

            var gap = GetGapToFrontRider(front, rear, out bool estimate);
            // The raw gap is taken relative to whichever rider is in front. The sign is flipped
            // when our rider is in front.
            gap = rearPlayer ? gap : (-1.0 * gap);
            var forceReductionCoefficient = forceReductionSpline.Y(gap);

            return new GroupRideReality(gap, forceReductionCoefficient, estimate);
        }

        /// <summary>
        /// Returns distance of the leader at specified gap.
        /// </summary>
        /// <param name="gap">Gap (time) to leader</param>
        public double GetDistanceAtGap(double gap)
        {
            bool riderRear = IsBehindLeader();

            // Get front / rear players' gap data
            (List<GapPair> front, List<GapPair> rear) = GetGapData(riderRear);

            var frontGap = GetGapToFrontRider(front, rear, out bool _);
            if (!VTMath.InBounds(riderRear ? gap : -1.0 * gap, 0, frontGap))
            {
                return double.NaN;
            }

            // Compute delta time between front / rear players
            double time;
            if (riderRear)
            {
                // front is the leader's list here, so the target time is the leader's latest time
                // minus the gap.
                time = front.LastOrDefault().TimeOrZero() - gap;
            }
            else
            {
                // Requires at least two samples in the rider's list; InBounds has already rejected
                // the case where the front gap is zero because of a short list.
                var f0 = front[0];
                var f1 = front[1];
                var riderDistance = rear.LastOrDefault().DistOrZero();

                time = VTMath.Lerp(f0.Dist, f0.Time, f1.Dist, f1.Time, riderDistance) - gap;
            }

            // Clamp index in range [1, front.Count-1] - next action requires to have minimum 2 values
            var frontIndex = VTMath.Clamp(front.FindIndex(pair => pair.Time >= time), 1, front.Count - 1);
            var p0 = front[frontIndex - 1];
            var p1 = front[frontIndex];
            return VTMath.Lerp(p0.Time, p0.Dist, p1.Time, p1.Dist, time);
        }


        /// <summary>
        /// x is the time gap in seconds and y is the force factor. Roughly 2 to 30 seconds behind
        /// raises resistance up to 1.3; getting more than 2 seconds ahead lowers it to 0.1 at 20
        /// seconds.
        /// </summary>
        public static LinearSpline GetDefaultFrcSpline()
        {
            LinearSpline defaultSpline = new LinearSpline();
            defaultSpline.AddPoint(-2 * 60, 1);
            defaultSpline.AddPoint(-0.5 * 60, 1.3);
            defaultSpline.AddPoint(-5, 1.05);
            defaultSpline.AddPoint(-2, 1);
            defaultSpline.AddPoint(2, 1);
            defaultSpline.AddPoint(5, 0.8);
            defaultSpline.AddPoint(10, 0.6);
            defaultSpline.AddPoint(20, 0.1);
            return defaultSpline;
        }

        /// <summary>
        /// Compares the distance traveled by both players and returns true if the player is behind the leader
        /// </summary>
        private bool IsBehindLeader()
        {
            return riderGapData.LastOrDefault().DistOrZero() < leaderGapData.LastOrDefault().DistOrZero();
        }

        private void CheckAndSetMaxMagnetTimeGap(double timeGap)
        {
            if (timeGap > MaxMagnetTimeGap)
            {
                MaxMagnetTimeGap = timeGap;
            }
        }

        /// <summary>
        /// Only adds samples once at least 0.1 seconds of training time has passed since the last
        /// one.
        /// </summary>
        private static void UpdateGapData(IList<GapPair> data, IRouteRider rider)
        {
            if (rider == null)
            {
                return;
            }

            // Network riders are skipped until runtime data has arrived.
            if (rider is NetRider rider0 && !rider0.ReceivedRuntimeData)
            {
                // To Avoid incorrect Netrider data at the start
                return;
            }

            var last = data.LastOrDefault();

            var deltaDistance = rider.RouteDistance - last.DistOrZero();
            var deltaTime = rider.TrainingTime - last.TimeOrZero();
            if (deltaTime < 0.1)
            {
                return;
            }

            // Above 0.2 distance units per second the rider counts as moving and a new sample is
            // appended.
            if (deltaDistance / deltaTime > 0.2)
            {
                data.Add(new GapPair(rider));
                return;
            }

            // Rider is nearly standing: replace the last sample and shift older samples in time
            data[data.Count - 1] = new GapPair(rider);
            // Shifts every entry except the last one, which was just replaced.
            for (var i = 0; i < data.Count - 1; i++)
            {
                data[i].Time += deltaTime;
            }
        }

        private (List<GapPair>, List<GapPair>) GetGapData(bool behindLeader)
        {
            return behindLeader
                ? (leaderGapData, riderGapData)
                : (riderGapData, leaderGapData);
        }

        /// <summary>
        /// Removes unnecessary gap data.
        /// </summary>
        private static void CleanGapData(List<GapPair> front, List<GapPair> rear)
        {
            // The rear list is cut down to its latest sample.
            if (rear.Count > 1)
            {
                rear.RemoveRange(0, rear.Count - 1);
            }

            var rearDist = rear.LastOrDefault().DistOrZero();
            // Keeps the front sample just before the rear rider's distance, plus at least two
            // samples in total. When no sample lies past that distance, FindIndex gives -1,
            // startIndex becomes below 1, and nothing is removed.
            var startIndex = Math.Min(front.FindIndex(pair => pair.Dist > rearDist) - 1, front.Count - 2);
            if (startIndex < 1)
            {
                return;
            }

            front.RemoveRange(0, startIndex);
        }

        /// <summary>
        /// Calculates gap between the front and rear players
        /// </summary>
        private static double GetGapToFrontRider(IReadOnlyList<GapPair> front, IReadOnlyList<GapPair> rear,
            out bool estimate)
        {
            estimate = true;

            // Returns zero and marks the result as an estimate when there are too few samples to
            // interpolate.
            if (rear.Count < 1)
            {
                return 0.0;
            }

            if (front.Count < 2)
            {
                return 0.0;
            }

            return ComputeGap(front[0], front[1], rear[0], out estimate);
        }

        /// <summary>
        /// Calculates the gap between the leader rider at the position of the follower rider.
        /// </summary>
        private static double ComputeGap(GapPair leaderData0, GapPair leaderData1,
            GapPair followerData, out bool estimate)
        {
            var timeLeader = VTMath.Lerp(leaderData0.Dist, leaderData0.Time,
                leaderData1.Dist, leaderData1.Time, followerData.Dist);

            // Leader samples more than 10 distance units apart mark the gap as an estimate.
            estimate = (leaderData1.Dist - leaderData0.Dist) > 10;

            // Positive when the follower reaches this distance later than the leader did.
            return followerData.Time - timeLeader;
        }
    }
}
