/*
 * Collects facts about one training through Set methods and reports them through Send, which also
 * takes whether an activity was created. SetTrainingData takes the training and a frame count;
 * durations are passed as doubles, with the loading ones in seconds.
 */
using MPCommon.Messages;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.InstantRide;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
    public interface ITrainingAnalytics
    {
        void SetExecutedByTutorial(bool byTutorial);
        void SetTrainingPartSkipped(bool skipped);
        void SetDashboardLoadingDuration(double dashboardLoadingDurationInSecs);
        void SetRideScreenLoadingDuration(double rideScreenLoadingDurationInSecs);
        void SetPreparingRouteTimeouted();
        void SetMapShowedByUser();
        void SetDraftingEnabled(bool isDraftingEnabled);
        void SetCancelledByUser(bool wasCanceled);
        void SetWarmupDuration(double duration);
        void SetCooldownDuration(double duration);
        void SetPowerAvailable(double value);
        void SetAutoPauseEnabled(bool value);
        void SetMpConnectionLimitation(MPCommon.Messages.ConnectionLimitationStatus connectionLimitation);
        void SetTrainingData(IAnalyticTraining training, int endFrameCount);
        void SetEventReenter();
        /// <summary>
        /// isActivityCreated is given at send time rather than through a setter beforehand.
        /// </summary>
        void Send(bool isActivityCreated);
    }
}
