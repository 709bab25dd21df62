/*
 * Data contract for a user's session on a plan, holding its state, start time, finished unit count
 * and elapsed seconds; TrainingPlanSession copies it.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model.DataContainer
{
    public class TrainingPlanSessionData
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        
        [DataMember(Name = "state")]
        public TrainingPlanSessionState State { get; set; }
        
        /// <summary>
        /// The JSON name marks this value as UTC, while the property name drops that suffix.
        /// </summary>
        [DataMember(Name = "startTimeUTC")]
        public DateTime StartTime { get; set; }
        
        [DataMember(Name = "finishedUnitsCount")]
        public int FinishedUnitsCount { get; set; }
        
        [DataMember(Name = "elapsedTimeSeconds")]
        public int ElapsedTimeSeconds { get; set; }
    }
}
