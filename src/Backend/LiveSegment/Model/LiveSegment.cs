/*
 * Plain data classes for a route's live segments: each segment carries its endpoints, a list of
 * efforts and a profile of points with reference times, and the route result adds the connection
 * type.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Common.Model;

namespace Sydenor.Backend.LiveSegment.Model
{
    public class LiveSegmentEffort
    {
        public EffortType Type { get; set; }
        public TimeSpan Time { get; set; }
        public DateTimeOffset? Date { get; set; }
        public string Name { get; set; }
    }

    public class LiveSegmentItem
    {
        /// <summary>
        /// Both lists start empty, but a setter can replace them with null; LiveSegmentConvertor
        /// does so for Efforts when none were received.
        /// </summary>
        public LiveSegmentItem()
        {
            Efforts = new List<LiveSegmentEffort>();
            Points = new List<LiveSegmentPoint>();
        }

        public long SegmentId { get; set; }
        public string Name { get; set; }
        public double Length { get; set; }
        public int Ascent { get; set; }
        public double AverageGrade { get; set; }
        public List<LiveSegmentEffort> Efforts { get; set; }
        public GpsLocation Start { get; set; }
        public GpsLocation End { get; set; }
        public List<LiveSegmentPoint> Points { get; set; }
    }

    public class LiveSegmentPoint
    {
        /// <summary>
        /// In meters; LiveSegmentConvertor sorts a segment's points by this value.
        /// </summary>
        public double DistanceMeter { get; set; }
        public TimeSpan KomTime { get; set; }
        public TimeSpan QomTime { get; set; }
        public TimeSpan PrTime { get; set; }
    }

    public class RouteLiveSegments
    {
        public int RouteId { get; set; }

        public bool ScalableSegments { get; set; }
        public LiveSegmentConnectionType ConnectionType { get; set; }
        public List<LiveSegmentItem> Segments { get; set; } = new List<LiveSegmentItem>();
    }
}
