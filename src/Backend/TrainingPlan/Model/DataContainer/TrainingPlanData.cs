/*
 * Data contract for one training plan, mapped field by field through DataMember names.
 * TrainingPlanItem turns it into the app model and converts the second and day counts into
 * TimeSpans.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model.DataContainer
{
    public class TrainingPlanData
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
        
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "backgroundImageUrl")]
        public string BackgroundImageUrl { get; set; }
        
        /// <summary>
        /// This value is in seconds and is converted with TimeSpan.FromSeconds.
        /// </summary>
        [DataMember(Name = "totalDurationSeconds")]
        public int TotalDurationSeconds { get; set; }
        
        [DataMember(Name = "blocksCount")]
        public int BlocksCount { get; set; }
        
        /// <summary>
        /// This value is in days and is converted with TimeSpan.FromDays.
        /// </summary>
        [DataMember(Name = "expectedDurationDays")]
        public int ExpectedDurationDays { get; set; }
        
        [DataMember(Name = "trainingUnitsCount")]
        public int TrainingUnitsCount { get; set; }

        [DataMember(Name = "tags")]
        public TrainingPlanTagData[] Tags { get; set; }

        /// <summary>
        /// When null, TrainingPlanItem treats the plan as NotRegistered.
        /// </summary>
        [DataMember(Name = "lastUserSession")]
        public TrainingPlanSessionData LastUserSession { get; set; } 
    }
}
