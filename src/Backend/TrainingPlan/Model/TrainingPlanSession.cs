/*
 * Immutable model of a user's session on a plan, copied from TrainingPlanSessionData with the
 * elapsed seconds turned into a TimeSpan. A null container throws ArgumentNullException, and
 * TrainingPlanItem builds one only when a session is present.
 */
using System;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanSession
    {
        public TrainingPlanSession(TrainingPlanSessionData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            Id = container.Id;
            State = container.State;
            StartTime = container.StartTime;
            FinishedUnitsCount = container.FinishedUnitsCount;
            // For example, 5400 seconds becomes 1 h 30 min.
            ElapsedTime = TimeSpan.FromSeconds(container.ElapsedTimeSeconds);
        }

        public int Id { get; }
        public TrainingPlanSessionState State { get; }
        public DateTime StartTime { get; }
        public int FinishedUnitsCount { get; }
        public TimeSpan ElapsedTime { get; }
    }
}
