/*
 * Serialization shape of one plan block: its id, name, position number and the training units it
 * contains, each mapped by its DataMember name.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model.DataContainer
{
    public class TrainingPlanBlockData
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "trainingUnits")]
        public TrainingPlanUnitData[] TrainingUnits { get; set; }
    }
}
