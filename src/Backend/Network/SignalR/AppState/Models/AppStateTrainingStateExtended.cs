/*
 * Maps the backend training state to the value reported to the app; Finished, Paused, Prepared and
 * Running map by name, and any other value becomes None.
 */
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public static class AppStateTrainingStateExtended
    {
        public static AppStateTrainingState ToAppTrainingState(this TrainingState trainingState)
        {
            return trainingState switch
            {
                TrainingState.Finished => AppStateTrainingState.Finished,
                TrainingState.Paused => AppStateTrainingState.Paused,
                TrainingState.Prepared => AppStateTrainingState.Prepared,
                TrainingState.Running => AppStateTrainingState.Running,
                _ => AppStateTrainingState.None
            };
        }
    }
}
