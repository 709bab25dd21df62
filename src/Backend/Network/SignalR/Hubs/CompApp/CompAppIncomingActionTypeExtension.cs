/*
 * Identifies the five training-session start actions and returns false for every other action
 * type. CompAppHub.ProcessMessage uses this to accept a start only when no ride is active and
 * other actions only during a ride.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public static class CompAppIncomingActionTypeExtension
    {
        public static bool IsStartTrainingSessionAction(this CompAppIncomingActionType actionType)
        {
            switch (actionType)
            {
                case CompAppIncomingActionType.StartRace:
                case CompAppIncomingActionType.StartGroupRide:
                case CompAppIncomingActionType.StartTraining:
                case CompAppIncomingActionType.StartTimeTrial:
                case CompAppIncomingActionType.StartWorkout:
                    return true;
            }
            return false;
        }
    }
}
