/*
 * Records onboarding progress for the user: segmentation answers, skipped segmentation screens,
 * and completion of the dashboard and ride tutorials. Flags are set through userManager.SaveIf
 * with predicates that return false when the flag is already true, and true after setting it.
 * Network and save failures inside the try blocks are logged as warnings and not rethrown. The
 * remote-settings SaveIf calls in two methods sit outside any try, so their exceptions reach the
 * caller.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Onboarding.ApiOperation;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Onboarding
{
    public class OnboardingManger : IOnboardingManger
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager httpRequestManager;
        private readonly IUserManager userManager;
        private readonly IAnalyticEventManager analyticEventManager;

        public OnboardingManger(IUserManager userManager, HttpRequestManager httpRequestManager,
            IAnalyticEventManager analyticEventManager)
        {
            this.userManager = userManager;
            this.httpRequestManager = httpRequestManager;
            this.analyticEventManager = analyticEventManager;
        }

        /// <summary>
        /// Returns a new, empty V1 form on each call.
        /// </summary>
        public BasicSegmentationAnswersFormV1 CreateSegmentationFormV1()
        {
            return new BasicSegmentationAnswersFormV1();
        }

        /// <summary>
        /// SegmentationDone is set in remote settings before the upload, so it stays set even if
        /// the upload then fails.
        /// </summary>
        public async Task SendSegmentationAnswers(ISegmentationAnswersForm answeredForm)
        {
            userManager.SaveIf((UserSettingsDataRemote data) =>
            {
                if (data.SegmentationDone) return false;
                data.SegmentationDone = true;
                return true;
            });

            try
            {
                // A null form throws in the operation's constructor and is caught and logged
                // below. The operation's bool result is not checked, so only exceptions reach the
                // catch.
                var operation = new SaveSegmentationAnswersFormApiGatewayOperation(answeredForm);
                await operation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
                // The user is refreshed only after the send completes without throwing.
                await userManager.RefreshUser();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Segmentation form answers can not be stored, cause: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the flag in two places: remote user settings outside the try, where errors
        /// propagate, and UserData inside it, where errors are logged.
        /// </summary>
        public void SaveDashboardTutorialCompleted()
        {
            userManager.SaveIf((UserSettingsDataRemote data) =>
            {
                if (data.DashboardTutorialCompleted) return false;
                data.DashboardTutorialCompleted = true;
                return true;
            });

            try
            {
                userManager.SaveIf((UserData ud) =>
                {
                    if (ud.DashboardTutorialCompleted)
                    {
                        return false;
                    }

                    ud.DashboardTutorialCompleted = true;
                    return true;
                });
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "DashboardTutorialCompleted attribute of UserData can not be stored, cause: " + ex.Message);
            }
        }

        /// <summary>
        /// Only UserData is updated here, and a failing save is logged, not rethrown.
        /// </summary>
        public void SaveRideTutorialCompleted()
        {
            try
            {
                userManager.SaveIf((UserData ud) =>
                {
                    if (ud.RideTutorialCompleted)
                    {
                        return false;
                    }

                    ud.RideTutorialCompleted = true;
                    return true;
                });
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "RideTutorialCompleted attribute of UserData can not be stored, cause: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a "segmentation_skipped" analytics event with the screen number as
        /// "segmentation_screen_number". Any failure while creating or sending it is logged and
        /// swallowed.
        /// </summary>
        public async Task SendSegmentationSkippedAsync(int pageNumber)
        {
            try
            {
                var eventCollector = analyticEventManager.CreateEventDataCollector("segmentation_skipped");

                eventCollector.WithParameterValue("segmentation_screen_number", pageNumber);

                await eventCollector.SendAsync();
            }
            catch (Exception ex)
            {
                // A structured log template: the event name fills the {EventName} placeholder.
                Log.Warn(ex, "Send event: {EventName} has failed",
                    "segmentation_skipped");
            }
        }
    }
}
