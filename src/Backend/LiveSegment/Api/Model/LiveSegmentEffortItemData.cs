/*
 * One effort entry on a segment; the DataMember names give the wire keys, so "time" maps to
 * TimeSeconds, "name" to UserName, and Date is nullable.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
    [Serializable]
    public class LiveSegmentEffortItemData
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name = "time")]
        public long TimeSeconds { get; set; }
        
        [DataMember(Name = "name")]
        public string UserName { get; set; }
        
        [DataMember(Name = "date")]
        public DateTime? Date { get; set; }
    }
}
