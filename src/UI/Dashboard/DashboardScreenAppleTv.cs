/*
 * Adapts the desktop dashboard for Apple TV by finding and creating the Apple TV online-races view
 * in place of the desktop one. It also passes the screen's Navigation to each marketing dialog
 * right after the base class shows it. When the limited-access or extended-trial dialog closes, it
 * calls UpdateNavigation after the base close handling.
 */
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dialog.Marketing;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI;
using Sydenor.Backend.User.Subscription.TrialExtension;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenAppleTv : DashboardScreenDesktop
    {
        public override EventsDashboardViewBase GetOnlineRacesDashboardView()
        {
            // Searches the Content hierarchy for an existing Apple TV view; Unity's
            // GetComponentInChildren yields null when none is found.
            return Content.GetComponentInChildren<EventsDashboardViewAppleTv>();
        }
        
        protected override EventsDashboardViewDesktop CreateOnlineRacesDashboardView()
        {
            return UIRect.Create<EventsDashboardViewAppleTv>(Content.transform);
        }

        public override void ShowEventDashboard()
        {
            base.ShowEventDashboard();
            // Runs after the base show, so fetching or creating the view happens once the base
            // work is done.
            GetOrCreateEventDashboardView();
        }

        public override void ShowLimitedAccessDialog()
        {
            base.ShowLimitedAccessDialog();
            
            // Stays null-guarded, because the base call may leave the dialog field unassigned;
            // then no navigation is set.
            if (limitedAccessDialog != null)
            {
                limitedAccessDialog.SetNavigation(Navigation);
            }
        }

        public override void ShowExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result)
        {
            base.ShowExtendedTrialDialog(result);

            if (extendedTrialDialog != null)
            {
                extendedTrialDialog.SetNavigation(Navigation);
            }
        }
        
        public override void ShowReturningUserBonusDialog(string userName)
        {
            base.ShowReturningUserBonusDialog(userName);
            
            if (returningUserBonusDialog != null)
            {
                returningUserBonusDialog.SetNavigation(Navigation);
            }
        }

        protected override void LimitedAccessDialogOnClosed(MarketingDialogBase newsDialog)
        {
            base.LimitedAccessDialogOnClosed(newsDialog);
            // Navigation is refreshed only after the base close logic has run, so it reflects the
            // state once the dialog is closed.
            UpdateNavigation();
        }
        
        protected override void ExtendedTrialDialogOnClosed(IconMarketingDialog newsDialog)
        {
            base.ExtendedTrialDialogOnClosed(newsDialog);
            UpdateNavigation();
        }

        /// <summary>
        /// Pass-through overrides: the behaviour is the desktop base class's.
        /// </summary>
        public override void ShowWaitingIndicator(UnityAction cancelAction)
        {
            base.ShowWaitingIndicator(cancelAction);
        }

        public override void HideWaitingIndicator()
        {
            base.HideWaitingIndicator();
        }

        protected override void NumberOfDialogsChanged()
        {
            base.NumberOfDialogsChanged();
        }
    }
}
