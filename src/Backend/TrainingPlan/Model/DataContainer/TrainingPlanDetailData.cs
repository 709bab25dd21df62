/*
 * Detail payload holding a plan's summary data plus its blocks.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model.DataContainer
{
    public class TrainingPlanDetailData
    {
        [DataMember(Name = "trainingPlan")]
        public TrainingPlanData TrainingPlan { get; set; }

        [DataMember(Name = "blocks")]
        public TrainingPlanBlockData[] Blocks { get; set; }
    }
}
