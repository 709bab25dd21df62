/*
 * Serializable per-lap record. The start offsets locate the lap in moving and elapsed time.
 * Durations and distance are end minus start values that FillActivityLapData computes. DataMember
 * names give the serialized keys.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ActivityLapData
    {
        [DataMember(Name = "startOffsetSecMovingTime")]
        public double StartOffsetMovingTimeInSeconds;

        [DataMember(Name = "startOffsetSecElapsedTime")]
        public double StartOffsetElapsedTimeInSeconds;

        /// <summary>
        /// Distance already covered when the lap began, copied unrounded.
        /// </summary>
        [DataMember(Name = "startOffsetM")]
        public double StartDistanceInMetres;

        [DataMember(Name = "elapsedTimeSec")]
        public double ElapsedTimeInSeconds;

        [DataMember(Name = "movingTimeSec")]
        public double MovingTimeInSeconds;

        [DataMember(Name = "distanceM")]
        public double TraveledDistanceInMetres;
    }
}
