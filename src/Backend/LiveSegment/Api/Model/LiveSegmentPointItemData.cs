/*
 * Point data of a segment, held as a jagged double array under "values" and a string array under
 * "fields".
 */
using System;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentPointItemData
    {
        [System.Runtime.Serialization.DataMember(Name = "values")]
        public double[][] Values { get; set; }
        
        [System.Runtime.Serialization.DataMember(Name = "fields")]
        public string[] Fields { get; set; }
    }
}
