/*
 * One live segment with its geometry and efforts; the DataMember names give the wire keys, and
 * some differ from the property names, e.g. "elevationDifference" feeds Ascent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentItemData
    {
        [DataMember(Name = "segmentId")]
        public long SegmentId { get; set; }
        
        [DataMember(Name = "name")]
        public string Name { get; set; }
        
        [DataMember(Name = "distance")]
        public double Distance { get; set; }
        
        [DataMember(Name = "elevationDifference")]
        public int Ascent { get; set; }
        
        [DataMember(Name = "averageGrade")]
        public double AverageGrade { get; set; }
        
        /// <summary>
        /// Start and end positions are plain double arrays read from "startLatLng" and "endLatLng".
        /// </summary>
        [DataMember(Name = "startLatLng")]
        public double[] StartGpsLocation { get; set; }
        
        [DataMember(Name = "endLatLng")]
        public double[] EndGpsLocation { get; set; }
        
        [DataMember(Name = "points")]
        public LiveSegmentPointItemData Points { get; set; }
        
        /// <summary>
        /// Starts as an empty list, so a freshly built instance has no null efforts.
        /// </summary>
        [DataMember(Name = "efforts")]
        public List<LiveSegmentEffortItemData> Efforts { get; set; } =
            new List<LiveSegmentEffortItemData>();
    }
}
