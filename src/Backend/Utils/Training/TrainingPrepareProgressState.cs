/*
 * Steps reported while preparing a training, from subscription check to event registration.
 */
namespace Sydenor.Backend.Utils.Training
{
	public enum TrainingPrepareProgressState
	{
		SubscriptionCheck,
		DownloadRouteData,
		DownloadArData,
		LoadingARFile,
		LoadingPanoramas,
		LoadingModels,
		LoadingAvatarData,
		SettingMultiplayer,
		LoadingVirtualPartners,
		LoadingSplitResults,
		LoadingEventData,
		RegisteringToEvent
	}
}
