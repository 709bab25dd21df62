/*
 * Immutable model of one training unit within a block, copied from TrainingPlanUnitData with its
 * duration in seconds converted to a TimeSpan. UnitId and UnitType are kept as given.
 */
using System;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanUnit
    {
        public TrainingPlanUnit(TrainingPlanUnitData container)
        {
            Id = container.Id;
            UnitId = container.UnitId;
            UnitType = container.UnitType;
            // DurationSecond is in seconds, so 90 becomes 1 min 30 s.
            Duration = TimeSpan.FromSeconds(container.DurationSecond);
            Order = container.Order;
            Finished = container.Finished;
        }

        public int Id { get; }
        public int UnitId { get; }
        public TrainingPlanUnitType UnitType { get; }
        public TimeSpan Duration { get; }
        public int Order { get; }
        public bool Finished { get; }
    }
}
