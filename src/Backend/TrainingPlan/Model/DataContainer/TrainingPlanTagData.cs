/*
 * Tag attached to a plan. ColorString stays as text and is parsed into a Unity Color only when
 * TrainingPlanTag.Color is read.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model.DataContainer
{
    public class TrainingPlanTagData
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        
        [DataMember(Name = "color")]
        public string ColorString { get; set; }
        
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
