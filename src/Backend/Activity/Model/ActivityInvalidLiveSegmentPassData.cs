/*
 * Serializable record of an invalid, completed live segment pass, with its start and finish
 * training times rounded by the builder.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
    [Serializable]
    public class ActivityInvalidLiveSegmentPassData
    {
        [DataMember(Name = "segmentId")]
        public long SegmentId;
        
        [DataMember(Name = "startTimeSec")]
        public double StartTime;
        
        [DataMember(Name = "finishTimeSec")]
        public double FinishTime;
    }
}
