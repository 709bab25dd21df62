/*
 * Builds the mobile events dashboard at the full size of its parent. It uses the mobile event and
 * route detail panels and a list page view clipped to partly rounded corners. The create-event
 * button is a round plus icon and, unlike the desktop view, is never destroyed here. Each layout
 * pass anchors every panel around the view's vertical middle. It then centres the create button on
 * the list page view's bottom-right corner.
 */
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesDashboardViewMobile : EventsDashboardViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            ListsPageView.Height = 240f;
            // Two of the four corners get a 16-unit radius, and MaskChildren clips the list rows
            // to that rounded shape.
            ListsPageView.CornerRadius = new Vector4(0f, 0f, 16f, 16f);
            ListsPageView.MaskChildren = true;

            EventDetailView = UIRect.Create<OnlineRaceDetailViewMobile>(transform);
            EventDetailView.DashboardController = Controller;
            EventDetailView.Size = new Vector2(447, 150);

            RouteDetailView = UIRect.Create<OnlineRaceRouteDetailViewMobile>(transform);
            RouteDetailView.Size = new Vector2(447, 150);

            CreateEventButton = ButtonFactory.CreateBlue(transform, icon: Resources.Load<Sprite>("Images/Icons/icon-plus"), size: ButtonSize.Plain, style: ButtonStyle.Round);
            CreateEventButton.OnClick.AddListener(Controller.CreateEvent);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            Size = ParentSize;

            CreateEventButton.Size = new Vector2(66f, 66f);
            // A radius of half the 66-unit width, 33, makes the button a circle, and its icon is
            // set to 33 by 33 and centred.
            CreateEventButton.SetCornerRadius(CreateEventButton.Width / 2f);
            CreateEventButton.Image.Size = new Vector2(CreateEventButton.Width / 2f, CreateEventButton.Height / 2f);
            CreateEventButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            EventDetailView.Layout(0.5f, 0.5f, 1, 0.5f, 0, 0, 20, 158);
            RouteDetailView.Layout(0.5f, 0.5f, 1, 0.5f, 0, 182, 20, 0);
            TitlesPageView.Layout(0.5f, 0.5f, 0, 0.5f, 20, 0, 0, 266);
            ListsPageView.Layout(0.5f, 0.5f, 0, 0.5f, 20, 92, 0, 0);
            FilterView.Layout(0.5f, 0.5f, 0, 0.5f, 20, 0, 0, 186);

            // Centring on the lists' corner makes the button overlap the edge of the list panel.
            CreateEventButton.CenterX = ListsPageView.Right;
            CreateEventButton.CenterY = ListsPageView.Bottom;
        }
    }
}
