/*
 * An Apple TV variant of the desktop events dashboard. It removes the create-event button and
 * shows an info label below the list pages instead. It also pages with the horizontal input axis
 * while the title button has focus.
 */
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventsDashboardViewAppleTv : EventsDashboardViewDesktop
    {
        public UILabel CreateEventInfoLabel { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();

            // Unity's Destroy runs at the end of the frame, so the button object is removed but
            // the inherited reference stays.
            Destroy(CreateEventButton.gameObject);

            CreateEventInfoLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            CreateEventInfoLabel.Text = I18n.Dashboard.Get("tvOsEventCreateEventLabelText");
        }

        protected override void CheckPagerNavigation()
        {
            // Pages only while the title button is focused and at least 0.5 s have passed since
            // the last page change, so holding the stick turns at most two pages a second.
            if ((Controller.DashboardController.View as DashboardScreenAppleTv).Navigation.Selected?.Rect == TitleInvisibleButton &&
                Time.time - lastInputTime > 0.5)
            {
                // The axis cannot be both below and above zero at once, so at most one page change
                // happens per frame.
                if (Input.GetAxis("Horizontal") < 0)
                {
                    lastInputTime = Time.time;
                    
                    ShowPreviousPage();
                }
                
                if (Input.GetAxis("Horizontal") > 0)
                {
                    lastInputTime = Time.time;
                    
                    ShowNextPage();
                }
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Spans the list pager's width and sits 10 units below it, centred.
            CreateEventInfoLabel.Width = ListsPageView.Width;
            CreateEventInfoLabel.Height = 30;
            
            CreateEventInfoLabel.Center = ListsPageView.Center;
            CreateEventInfoLabel.Top = ListsPageView.Bottom + 10;
        }
    }
}
