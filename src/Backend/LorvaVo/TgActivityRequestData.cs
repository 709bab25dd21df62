/*
 * Plain data holder describing one finished activity for a request: route, start and end times,
 * duration, activity type, distance, ascent, user, device and a B2B flag; the DataMember names
 * give the wire key for each property.
 */
using System;
using System.Runtime.Serialization;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.LorvaVo
{
    public class TgActivityRequestData
    {
        [DataMember(Name = "routeId")] public int RouteId { get; set; }
        
        [DataMember(Name = "startTime")] public DateTimeOffset Start { get; set; }
        
        [DataMember(Name = "endTime")] public DateTimeOffset End { get; set; }
        
        /// <summary>
        /// Whole seconds, going by the "activityDurationSec" key.
        /// </summary>
        [DataMember(Name = "activityDurationSec")] public int ActivityDuration { get; set; }
        
        [DataMember(Name = "activityType")] public ActivityTrainingType ActivityType { get; set; }
        
        /// <summary>
        /// Meters, as the "distanceMeters" key states; Ascent below is also in meters.
        /// </summary>
        [DataMember(Name = "distanceMeters")] public double Distance { get; set; }
        
        [DataMember(Name = "ascentMeters")] public double Ascent { get; set; }
        
        [DataMember(Name = "userId")] public int UserId { get; set; }
        
        [DataMember(Name = "deviceId")] public string DeviceId { get; set; }
        
        [DataMember(Name = "isB2B")] public bool IsB2B { get; set; }
    }
}
