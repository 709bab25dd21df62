/*
 * Training failure reasons covering subscription, route, online race, download, multiplayer,
 * workout, FTP and registration checks; online race failures have several specific variants.
 */
namespace Sydenor.Backend.Utils.Training
{
    public enum FailReason
    {
        SubscriptionCheckFailed,
        RouteCheckFailed,
        OnlineRaceCheckFailed,
        OnlineRaceCheckFailedEventFinished,
        OnlineRaceCheckFailedNotRegistered,
        OnlineRaceCheckFailedRiderFinished,
        OnlineRaceCheckFailedLateStart,
        OnlineRaceCheckFailedSmartTrainer,
        ArDataDownloadFailed,
        AvatarDataDownloadFailed,
        MultiplayerServerCheckFailed,
        TvOsNoWeb,
        WorkoutTypeNotSupported,
        InvalidFtp,
        LoadWorkoutFailed,
        WorkoutCheckFailed,
	    RegistrationFailed
    }
}
