/*
 * Extends event data with group ride settings, a virtual leader URL and the leader settings built
 * from it. The constructor copies the listed shared fields from an existing event; fields not
 * named there keep their defaults.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Event
{
    public class GroupRideData : EventData
    {
        public GroupRideMode Mode;

        public int DurationSeconds;

        public int DistanceMeters;

        /// <summary>
        /// 0 means no leader; EventManager then skips loading the leader's user settings.
        /// </summary>
        public int LeaderId;

        // Magnet mode properties
        public List<KeyValuePair<double, double>> MagnetModeSpline;
        public double MagnetModeTeleportGap;
        
        // Virtual group ride leader
        public string VirtualGroupRideLeaderUrl;
        /// <summary>
        /// Filled by EventManager after the leader timeseries is downloaded, and left out of
        /// serialization.
        /// </summary>
        [NonSerialized] public VirtualRiderSettings VirtualLeaderSetting;
        
        /// <summary>
        /// Group ride fields are not copied, so LeaderId starts at 0 and the leader URL at null.
        /// </summary>
        public GroupRideData(EventData eventData)
        {
            Id = eventData.Id;
            Name = eventData.Name;
            Status = eventData.Status;
            RouteId = eventData.RouteId;
            RouteProfileUrl = eventData.RouteProfileUrl;
            Distance = eventData.Distance;
            StartTimeUtc = eventData.StartTimeUtc;
            OwnerName = eventData.OwnerName;
            OwnerAvatarUrl = eventData.OwnerAvatarUrl;
            Capacity = eventData.Capacity;
            SmartTrainersOnly = eventData.SmartTrainersOnly;
            PasswordRequired = eventData.PasswordRequired;
            IsExclusive = eventData.IsExclusive;
            Drafting = eventData.Drafting;
            Laps = eventData.Laps;
            RacerIds = eventData.RacerIds;
            AllowedLateStartSeconds = eventData.AllowedLateStartSeconds;
            FreeAccess = eventData.FreeAccess;
            ExternalRegistrationUrl = eventData.ExternalRegistrationUrl;
            SuitableForRunning = eventData.SuitableForRunning;
            SuitableForCycling = eventData.SuitableForCycling;
            Racers = eventData.Racers;
            IsMultiLap = eventData.IsMultiLap;
            Type = eventData.Type;
            ForceJerseyId = eventData.ForceJerseyId;
            ForcePresetMaleId = eventData.ForcePresetMaleId;
            ForcePresetFemaleId = eventData.ForcePresetFemaleId;
        }
    }
}
