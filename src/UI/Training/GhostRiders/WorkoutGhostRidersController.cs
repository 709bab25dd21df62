/*
 * Manages ghost riders for a workout training by forwarding additions and removals to the
 * WorkoutTraining and taking its main rider. The as cast gives null for any other training type,
 * so these members then throw.
 */
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.UI.Training.GhostRiders
{
    public class WorkoutGhostRidersController : BaseGhostRidersController
    {
        public WorkoutGhostRidersController(ITraining training, bool allowsGhostRiders) : base(training, allowsGhostRiders)
        {
        }

        private WorkoutTraining Training => training as WorkoutTraining;
        protected override BaseRouteRider MainRider => Training.MainRider;

        protected override void AddGhostRider(GhostRider rider)
        {
            Training.AddGhostRider(rider);
        }

        protected override void RemoveGhostRider(int riderId)
        {
            Training.RemoveGhostRider(riderId);
        }
    }
}
