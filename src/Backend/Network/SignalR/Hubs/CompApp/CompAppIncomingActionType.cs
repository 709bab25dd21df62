/*
 * Actions arriving from the CompApp hub. They cover starting each session type, session flow
 * controls, power changes, laps and position, camera modes, GUI toggling, dialog answers and
 * snapshots.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum CompAppIncomingActionType {
        StartRace,
        StartGroupRide,
        StartTraining,
        StartTimeTrial,
        StartWorkout,
        Start,
        EndWarmup,
        EndCooldown,
        Resume,
        Pause,
        Stop,
        SkipInterval,
        IncreasePower,
        DecreasePower,
        ResetPower,
        CreateLap,
        ChangePosition,
        CloseSummary,
        SetCameraModeAutoPanorama,
        SetCameraModeRearView,
        SetCameraModeFrontView,
        ToggleGui,
        DialogAction,
        TakeSnapshot,
        SnapshotUpload
    }
}
