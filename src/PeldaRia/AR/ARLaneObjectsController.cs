/*
 * Keeps lane-based AR riders from overlapping each other and the camera, and derives their lean
 * and heading from their lane changes. Each update runs after the base object update. It picks the
 * active riders near the camera distance, also one lap ahead or behind on multilap routes, and
 * sorts them by lane and distance. It then pushes each rider to a lane clear of the riders sorted
 * before it, rate-limits that change, derives curvature and direction, sets the base offsets, and
 * finally moves riders aside from the camera. Near the start, riders sit on a randomized start
 * grid whose spacing fades out over StartRegionDistance.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
    public abstract class ARLaneObjectsController : ARObjectsController
    {
        protected const float LaneWidth = 0.7f; // in aplhabets 'B'
        public const float AlphaLaneWidth = 1.0f;
        protected const float DestroyLaneWidth = 0.35f;

        protected const float StartRegionDistance = 200;
        private const float StartRowsGap = 2.2f; // in alphabets B
        private const float StartRowsRandomDistance = 0.4f; // in alphabets B
        private const float StartRowsRandomWidth = 0.15f; // in alphabets B
        private const float MinCollisionDistance = 1.33f; // in alphabets B

        protected float StartRegionRouteWidth { get; private set; }

        protected int RiderCountInStartRow { get; private set; }
        
        public bool AllowStartOrder { get; set; } = true;
        /// <summary>
        /// CalculateOvertakingParameters goes over every entry here, not only the riders in
        /// collisionList.
        /// </summary>
        protected readonly Dictionary<int, ARLaneObject> riderObjects = new();
        public IReadOnlyDictionary<int, ARLaneObject> ArRiders => riderObjects;

        /// <summary>
        /// Reused every frame. GetLane reads it and depends on the lane-then-distance order set in
        /// DetectRidersCollisions.
        /// </summary>
        private readonly List<ARLaneObject> collisionList = new();

        /// <summary>
        /// Threshold for overtaking.
        /// If the lane difference is smaller than this value overtaking by lane change doesn't happens.
        /// </summary>
        public float OvertakingThreshold { get; set; } = 5;

        public float RiderMaxSpeed { get; set; } = 20;

        public bool NearViewMode { get; set; } = false;

        public int FollowedRiderId { get; set; }

        /// <summary>
        /// The width is sampled at frame 100 only. For example, a route 3.0 wide gives 3.0 / 0.7 ≈
        /// 4.29, so 5 riders fit in each start row; the row count never drops below 1.
        /// </summary>
        protected virtual void Start()
        {
            float frame = 100;
            StartRegionRouteWidth = GetRouteLeftOffset(frame) + GetRouteRightOffset(frame);
            RiderCountInStartRow = Mathf.Max(1, Mathf.CeilToInt(StartRegionRouteWidth / LaneWidth));
        }

        protected override void UpdateObjects(float videoFrame, float visibilityRear, float visibilityFront)
        {
            base.UpdateObjects(videoFrame, visibilityRear, visibilityFront);
            if (Route == null || videoSync == null)
            {
                return;
            }

            DetectRidersCollisions(CameraDistance);
        }

        private void DetectRidersCollisions(float cameraDistance)
        {
            // Only riders within MaxDistanceVisibilityModels of the camera take part; riders
            // farther away keep their previous lane values.
            var minSortDistance = cameraDistance - ARObject.MaxDistanceVisibilityModels;
            var maxSortDistance = cameraDistance + ARObject.MaxDistanceVisibilityModels;

            collisionList.Clear();
            foreach (var rider in riderObjects.Values)
            {
                if (rider.gameObject.activeSelf && !rider.IsAtFinish)
                {
                    if (rider.Distance >= minSortDistance && rider.Distance <= maxSortDistance)
                    {
                        collisionList.Add(rider);
                        rider.DistanceSort = rider.Distance;
                    }
                    else if (IsMultilap)
                    {
                        // On multilap routes, a rider one lap ahead or behind is compared by a
                        // DistanceSort shifted by lapLength, so riders on different laps can still
                        // avoid each other.
                        if (rider.Distance + lapLength >= minSortDistance && rider.Distance + lapLength <= maxSortDistance)
                        {
                            collisionList.Add(rider);
                            rider.DistanceSort = rider.Distance + (float)lapLength;
                        }
                        else if (rider.Distance - lapLength >= minSortDistance && rider.Distance - lapLength <= maxSortDistance)
                        {
                            collisionList.Add(rider);
                            rider.DistanceSort = rider.Distance - (float)lapLength;
                        }
                    }
                }
            }

            foreach (var rider in collisionList)
            {
                // In the start region, the distance is replaced by the rider's place on the start
                // grid, so riders start in rows instead of all at the same distance.
                if (rider.RouteDistance < StartRegionDistance)
                {
                    rider.Distance = GetModelRouteDistance(rider.StartPosition, rider.RouteDistance);
                    rider.DistanceSort = rider.Distance;
                }
            }

            // Sorts by lane ascending, and by distance descending within a lane. GetLane walks
            // this list backward and relies on that order.
            collisionList.Sort((r1, r2) =>
            {
                var res = r1.Lane.CompareTo(r2.Lane);
                if (res == 0)
                {
                    res = r2.DistanceSort.CompareTo(r1.DistanceSort);
                }
                return res;
            });

            float deltaTime = Time.deltaTime;

            for (int i1 = 0; i1 < collisionList.Count; i1++)
            {
                var laneObject = collisionList[i1];
                float lane = laneObject.Lane;
                // Passing i1 limits the check to riders sorted before this one, whose Lane values
                // have already been updated in this loop.
                float correctedLane = GetLane(laneObject.RouteDistance, laneObject.DistanceSort, i1);
                
                if (laneObject.LaneWidth != 0f)
                {
                    // The allowed change grows with speed on a base-1.1 log. At Speed 0 it is 0.02
                    // × log₁.₁(5) ≈ 0.34 lanes per second. Moving to a higher lane may go 1.5
                    // times faster than moving back.
                    float maxLaneDelta = 0.02f * deltaTime * Mathf.Log(laneObject.Speed + 5, 1.1f);
                    correctedLane = Mathf.Clamp(correctedLane, lane - maxLaneDelta, lane + maxLaneDelta * 1.5f);
                    laneObject.DeltaLane = (correctedLane - lane) / deltaTime;
                }

                laneObject.Lane = correctedLane;
            }

            CalculateOvertakingParameters();
            
            foreach (var laneObject in collisionList)
            {
                // LaneWidth is set only after the lane pass. So a rider whose LaneWidth was reset
                // to 0 skips the rate limit in the frame it comes back, and only in that frame.
                laneObject.LaneWidth = LaneWidth;
                float routeOffset = Route.LeftHanded ? GetRouteLeftOffset(laneObject.Frame) : GetRouteRightOffset(laneObject.Frame);
                // The random start-row width shift fades linearly to 0 as Distance approaches
                // StartRegionDistance; Mathf.Lerp clamps the factor to 0..1.
                float startRegionOffset =
                    Mathf.Lerp(
                        GetStartOffset(laneObject.StartPosition).x, 0f, laneObject.Distance / StartRegionDistance);
                laneObject.BaseOffset = routeOffset + startRegionOffset;
            }
            
            CalculateCameraAvoidance(cameraDistance);
        }

        private void CalculateCameraAvoidance(float cameraDistance)
        {
            // Camera avoidance is turned off while a panorama is selected and in the 360 version.
            if (SelectedPanorama != null || AR360Version)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            for (int i1 = 0; i1 < collisionList.Count; i1++)
            {
                var cur = collisionList[i1];
                var isFollowedRider = cur.StartPosition == FollowedRiderId;
                float distAbs = System.Math.Abs(cur.Distance - cameraDistance);
                float threshold = 4f;
                if (NearViewMode && !isFollowedRider)
                {
                    threshold = 5.5f;
                }
                // Outside the threshold, LaneCamera decays toward 0 by one lane per second, from
                // either side.
                if (distAbs > threshold) // too far
                {
                    if (cur.LaneCamera > 0)
                    {
                        cur.LaneCamera = Mathf.Max(0f, cur.LaneCamera - deltaTime);
                    }
                    else
                    {
                        if (cur.LaneCamera < 0)
                        {
                            cur.LaneCamera = Mathf.Min(0f, cur.LaneCamera + deltaTime);
                        }
                    }
                }
                else // close enough to camera
                {
                    // distCoef is the VTMath.Lerp of distAbs between the points (0, 1) and
                    // (threshold, 0), so it rises as the rider nears the camera.
                    float distCoef = VTMath.Lerp(0, 1, threshold, 0, distAbs);
                    float laneOffset = cur.Lane * cur.LaneWidth - cur.BaseOffset;
                    bool shiftLeft;
                    var railWidth = 0.75f;
                    if (NearViewMode && !isFollowedRider)
                    {
                        laneOffset += railWidth / 2;
                        railWidth *= 1.5f;
                    }
                    // A nonzero LaneCamera keeps the side chosen earlier, so a rider does not flip
                    // sides while passing the camera. Only a rider with LaneCamera at 0 picks its
                    // side from the sign of its lateral offset.
                    if (cur.LaneCamera < 0)
                    {
                        shiftLeft = true;
                    }
                    else
                    {
                        if (cur.LaneCamera > 0)
                        {
                            shiftLeft = false;
                        }
                        else
                        {
                            shiftLeft = laneOffset < 0;
                        }
                    }
                    // left and right are the lane shifts, in lanes, that move the rider a
                    // clearance of distCoef × railWidth to either side of the camera line.
                    float left = (-laneOffset - distCoef * railWidth) / cur.LaneWidth;
                    float right = (distCoef * railWidth - laneOffset) / cur.LaneWidth;
                    if (NearViewMode && isFollowedRider)
                    {
                        // The followed rider in near view always moves left, by at most one lane
                        // per second, instead of jumping.
                        float delta = Mathf.Max(left - cur.LaneCamera, -deltaTime);
                        cur.LaneCamera = Mathf.Min(cur.LaneCamera + delta, -1e-45f);
                    }
                    else
                    {
                        if (shiftLeft)
                        {
                            // The tiny constants keep LaneCamera strictly nonzero, so its sign
                            // still records the chosen side on the next frame and
                            // CalculateOvertakingParameters sees avoidance as active.
                            cur.LaneCamera = Mathf.Min(left, -1e-45f);
                        }
                        else
                        {
                            cur.LaneCamera = Mathf.Max(right, 1.4e-45f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Based on Overtaking by Steering Wheel Deviation
        /// https://www.hindawi.com/journals/mpe/2014/417539/
        /// </summary>
        private void CalculateOvertakingParameters()
        {
            // For each rider, treats the lateral movement in this frame as a small steering angle
            // atan(Y / X) and turns it into a curvature and a heading, both smoothed over time.
            float deltaTime = Time.deltaTime;
            foreach (var riderObject in riderObjects.Values)
            {
                // X - distance traveled within delta time on pseudo-straight.
                var x = riderObject.Speed * deltaTime;
                if (x == 0f)
                {
                    riderObject.Curvature = 0;
                    riderObject.LaneChangingDirection = 0;
                    continue;
                }

                // Y - offsetAhead - lateral offset occurred while moving with Speed
                var offsetAhead = (Route.LeftHanded ? -1 : 1) * riderObject.DeltaLane * riderObject.LaneWidth * deltaTime;
                // While a rider is being moved aside from the camera, its lateral movement is
                // ignored, so the avoidance shift causes no lean or heading change.
                if (riderObject.LaneCamera != 0f)
                {
                    offsetAhead = 0f;
                }
                
                float curvature = 0f;
                // With a negative Speed, x is negative, so curvature stays 0 while the heading is
                // still computed below.
                if (x > 0)
                {
                    const float K = 0.04f;
                    var a = Mathf.Atan(offsetAhead / x);
                    // The coefficient comes from VTMath.Lerp between the points (0, 3) and
                    // (RiderMaxSpeed, 1), evaluated at the rider's speed.
                    var coefficient = VTMath.Lerp(0f, 3f, RiderMaxSpeed, 1f, riderObject.Speed);
                    curvature = K * coefficient * a;
                }
                UpdateRiderCurvature(riderObject, curvature, deltaTime);
                
                // bike direction is calculated with arctan
                // positive result means shifting to the right, negative means shifting to the left
                // the value is converted from radians to degrees

                // Orientation Angle = ArcTan (Y / X)
                var bikeDirection = -57.29578f * Mathf.Atan(offsetAhead / x);
                UpdateLaneChangingDirection(riderObject, bikeDirection, deltaTime);
            }
        }
        
        protected void UpdateRiderCurvature(ARLaneObject laneObject, float curvature, float deltaTime)
        {
            const float animationSpeed = 6;
            // The factor is 6 × deltaTime, so the curvature closes about that share of the gap
            // each frame. Mathf.Lerp clamps the factor at 1 when deltaTime exceeds 1/6 s.
            laneObject.Curvature = Mathf.Lerp(laneObject.Curvature, curvature, animationSpeed * deltaTime);
        }

        protected void UpdateLaneChangingDirection(ARLaneObject laneObject, float angle, float deltaTime)
        {
            var angularSpeed = 10 * deltaTime;
            // The heading changes by at most 10 degrees per second.
            laneObject.LaneChangingDirection = Mathf.Clamp(angle, laneObject.LaneChangingDirection - angularSpeed,  laneObject.LaneChangingDirection + angularSpeed);
        }

        /// <summary>
        /// Returns the lowest lane at or above 0 that clears the riders in the first count entries
        /// of collisionList. Each rider pushes the result to its own Lane plus its collision
        /// parameter, and the highest push wins. The default count of −1 uses the whole list.
        /// </summary>
        protected float GetLane(float routeDistance, float modelDistance, int count = -1)
        {
            if (count == -1)
            {
                count = collisionList.Count;
            }

            var threshold = GetOvertakingThreshold(routeDistance);
            float resultLane = 0;
            for (var i = count - 1; i >= 0; i--)
            {
                var cur = collisionList[i];
                // A collision parameter is never above 1, so once a rider's Lane + 1 falls below
                // the lane already required, that rider cannot push it higher.
                if (cur.Lane + 1 < resultLane)
                {
                    break;
                }
                var res = GetCollisionParameter(modelDistance, cur.DistanceSort, threshold);
                if (res > 0)
                {
                    resultLane = Mathf.Max(cur.Lane + res, resultLane);
                }
            }

            return resultLane;
        }

        protected float GetOvertakingThreshold(float routeDistance)
        {
            var threshold = OvertakingThreshold;
            // Near the start, the threshold grows from MinCollisionDistance to
            // OvertakingThreshold. For example, at routeDistance 100 it is 1.33 + (5 − 1.33) × 0.5
            // ≈ 3.17.
            if (AllowStartOrder && routeDistance < StartRegionDistance)
            {
                threshold = Mathf.Lerp(MinCollisionDistance, threshold, routeDistance / StartRegionDistance);
            }

            return threshold;
        }

        private readonly System.Collections.Generic.Dictionary<int, Vector2> randomizedStartOffsets = new();

        /// <summary>
        /// Each start position gets its random offset once and keeps it, so its place on the grid
        /// does not jitter from frame to frame.
        /// </summary>
        private Vector2 GetStartOffset(int atIndex)
        {
            if (randomizedStartOffsets.TryGetValue(atIndex, out var startOffset))
            {
                return startOffset;
            }

            var width = UnityEngine.Random.Range(-StartRowsRandomWidth, StartRowsRandomWidth);
            var distance = UnityEngine.Random.Range(-StartRowsRandomDistance, StartRowsRandomDistance);
            startOffset = new Vector2(width, distance);
            randomizedStartOffsets.Add(atIndex, startOffset);
            return startOffset;
        }
        
        public float GetModelRouteDistance(int startPosition, float routeDistance)
        {
            if (AllowStartOrder && routeDistance < StartRegionDistance)
            {
                // Integer division gives the row number. For example, with startPosition 5 and 3
                // riders per row, (5 − 1) / 3 = 1, so the offset is 2.2 + 6 + y. This offset fades
                // to 0 by StartRegionDistance.
                float startOrderOffset =
                    (startPosition - 1) / RiderCountInStartRow * StartRowsGap + 6 + GetStartOffset(startPosition).y;
                startOrderOffset = Mathf.Lerp(startOrderOffset, 0, routeDistance / StartRegionDistance);
                return routeDistance + startOrderOffset;
            }
            return routeDistance;
        }

        protected static float GetCollisionParameter(float distSource, float distOther, float maxDistance)
        {
            // For distances under 1 the result is 1, and above maxDistance it is 0. In between,
            // the distance goes to VTMath.SmoothStep, which is given the points (1, 1) and
            // (maxDistance, 0).
            var distance = distSource - distOther;
            if (distance < 0f)
            {
                distance = -distance;
            }
            
            if (distance < 1f)
            {
                return 1f;
            }
            if (distance > maxDistance)
            {
                return 0f;
            }
            return VTMath.SmoothStep(1, 1, maxDistance, 0, distance);
        }

        private float GetRouteLeftOffset(float frame)
        {
            // Without a route the offset is 0, so Start then computes a width of 0 and one rider
            // per row.
            if (Route == null)
            {
                return 0f;
            }
            return Route.GetLeftSideOffset(frame);
        }

        private float GetRouteRightOffset(float frame)
        {
            if (Route == null)
            {
                return 0f;
            }
            return Route.GetRightSideOffset(frame);
        }

        protected ARLaneObjectsController()
        {
        }
    }
}
