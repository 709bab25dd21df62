/*
 * Sends activity analytics: one start request with prepare settings and device readiness, and
 * completion overloads for warmup, cooldown, workout and route trainings. Warmup and cooldown also
 * take a connection limitation, while route completion takes all its inputs from
 * IRouteActivityAnalyticsData.
 */
using System.Threading.Tasks;
using MPCommon.Messages;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
	public interface ITrainingAnalyticsManager
	{
		Task SendActivityStartRequestedAsync(TrainingPrepareSettingsData settings, bool deviceReady);
		Task SendActivityCompletedAsync(WarmupTraining warmup, bool videoAvailable, ConnectionLimitationStatus status, double powerRation);
		Task SendActivityCompletedAsync(CooldownTraining cooldown, bool videoAvailable, ConnectionLimitationStatus status, double powerRation);
		Task SendActivityCompletedAsync(WorkoutTraining workout, bool videoAvailable, double powerRation);
		Task SendActivityCompletedAsync(IRouteActivityAnalyticsData analyticsData);
	}
}
