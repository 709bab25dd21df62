/*
 * Response body for the live segments request: a premium-user flag and the segment list, which
 * starts empty rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    public class LiveSegmentsInfoData
    {
        [DataMember(Name = "premiumUser")]
        public bool IsPremiumUser { get; set; }

        [DataMember(Name = "segments")]
        public List<LiveSegmentItemData> Segments { get; set; } = new List<LiveSegmentItemData>();
    }
}
