/*
 * Serializable pause record holding where the pause began, in moving and elapsed time, and how
 * long it lasted, all in seconds.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ActivityPauseData
    {
        [DataMember(Name = "startOffsetSecMovingTime")]
        public double StartOffsetMovingTimeInSeconds;

        [DataMember(Name = "startOffsetSecElapsedTime")]
        public double StartOffsetElapsedTimeInSeconds;

        [DataMember(Name = "durationSec")]
        public double DurationInSeconds;
    }
}
