/*
 * Serializable description of one personal record kind together with its current best, as kept in
 * the personal records cache; the manager overwrites Record when an activity beats it.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.PersonalRecords.Model.DataContainer
{
    public class PersonalRecordData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "rootId")]
        public string RootId { get; set; }
        [DataMember(Name = "rootName")]
        public string RootName { get; set; }
        [DataMember(Name = "iconUrl")]
        public string IconUrl { get; set; }
        [DataMember(Name = "quantity")]
        public string Quantity { get; set; }
        [DataMember(Name = "unit")]
        public string Unit { get; set; }
        /// <summary>
        /// Only -1 and 30 are accepted by PersonalRecordPeriodExtension.Parse; any other value
        /// makes the PersonalRecordItem constructor throw.
        /// </summary>
        [DataMember(Name = "timeRangeDays")] 
        public int TimeRangeDays { get; set; }
        [DataMember(Name = "trainingType")] 
        public string TrainingType { get; set; }
        [DataMember(Name = "minThreshold")] 
        public double MinThreshold { get; set; }
        /// <summary>
        /// Higher values sort first when several records are achieved by one activity.
        /// </summary>
        [DataMember(Name = "priority")]
        public int Priority { get; set; }
        /// <summary>
        /// Null means nothing achieved yet; such entries are left out of the items the manager
        /// returns.
        /// </summary>
        [DataMember(Name = "record")]
        public AchievedPersonalRecordData Record { get; set; }
    }
}
