/*
 * Serializable record of one partner workout. The activity factory fills only Id, UserId and
 * Timeseries, so the other fields keep their defaults unless set elsewhere.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route.VirtualPartner
{
    [Serializable]
    public class VirtualPartnerActivityData : BaseData
    {
        public int LocalId;
        public int UserId;
        public string Name;
        public string DeviceName;
        public bool CurrentFormula;
        public int RouteId;
        public int WorkoutId;
        public int EventId;
        public bool Race;
        public DateTime StartTimeUtc;
        public double TotalTime;
        public double Distance;
        public double Climb;
        public bool RealityLevelModified;
        public bool RouteDistanceModified;
        public ActivityCareerInfoData CareerInfo;
        /// <summary>
        /// Samples for each attribute in the order received; the factory has already converted
        /// speed samples from km/h to m/s.
        /// </summary>
        public Dictionary<SydenorAttribute, List<double>> Timeseries;
    }
}
