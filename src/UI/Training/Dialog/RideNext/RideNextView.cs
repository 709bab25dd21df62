/*
 * Full-screen view offered after a ride, with a route preview, a "keep going" heading, a title
 * taken from the attached RideNextViewController, and two buttons. The left button ends the ride.
 * The right button continues and counts down for 10 seconds, and the owner wires up its timed
 * action through RideNextAction. Clicks are ignored unless the enclosing screen is on top. A click
 * destroys the view first and then invokes the action the owner assigned. Set refreshes the route,
 * the title and the layout.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RideNextView : UIView
    {
        private static readonly TimeSpan ContinueTimeout = TimeSpan.FromSeconds(10);

        private const int Spacing = 16;
        private const int RouteViewWidth = 640;
        private const int RouteViewHeight = 360;
        private const int DefaultTitleHeight = 26;
        
        protected RouteView routeView;
        public RideNextViewController Controller { get; set; }
        public UIButton MainButton;
        public UIButton RightButton;
        
        private UILabel keepGoingLabel;
        private UILabel dialogTitleLabel;

        public Action RightButtonClickAction { get; set; }
        public Action MainButtonClickAction { get; set; }

        public void Hide()
        {
            Destroy(gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            // The controller is added in Awake so that Initialize can already ask it for the
            // title.
            Controller = this.AddComponent<RideNextViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;

            keepGoingLabel = LabelFactory.Create(transform, I18n.Training.Get("keepGoingTitle"), 46);
            keepGoingLabel.Font = Fonts.WorkSansBold;
            keepGoingLabel.name = "keepGoingLabel";
            
            dialogTitleLabel = LabelFactory.Create(transform, Controller.GetDialogTitle(), DefaultTitleHeight);
            dialogTitleLabel.name = "dialogTitleLabel";
            
            routeView = UIRect.Create<RouteView>(transform);
            routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
            routeView.SetCornerRadius(24);

            MainButton = ButtonFactory.CreateBlue(transform, I18n.Training.Get("endTheRideButton"));
            MainButton.name = "MainButton";
            MainButton.OnClick.AddListener(() =>
            {
                // Clicks reaching a screen that is covered by another screen are dropped.
                if (!IsOnTop())
                    return;

                // Hide destroys the GameObject; the action runs after that, in the same call.
                Hide();

                MainButtonClickAction?.Invoke();
            });
            MainButton.Size = new Vector2(180, 40);

            // The timeout button's countdown is given in whole seconds, here 10.
            RightButton = ButtonFactory.CreateTimeoutButton(transform, I18n.General.Get("continueButton"), (int)ContinueTimeout.TotalSeconds, Colors.Green);
            RightButton.name = "RightButton";
            RightButton.OnClick.AddListener(() =>
            {
                if (!IsOnTop())
                    return;

                Hide();
                
                RightButtonClickAction?.Invoke();
            });
            RightButton.Size = new Vector2(180, 40);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title may be as wide as the route view plus two spacings plus 104, which is 776
            // units.
            dialogTitleLabel.TrimSize(RouteViewWidth + (Spacing * 2) + 104);
            
            // Vertically centres the block made of the route view, the title, the gaps and the
            // buttons, then shifts it 30 down. For example, Height 1080 and title height 26 give a
            // 498-high block, so the route view's Top is 291 + 30 = 321.
            routeView.Top = (Height -
                             (routeView.Height + 48 + dialogTitleLabel.Height + Spacing + 8 + MainButton.Height)) / 2 + 30;
            routeView.CenterX = Width / 2;

            // The heading is centred in the space above the route view, so with Top 321 its centre
            // is at 160.5.
            keepGoingLabel.CenterY = routeView.Top / 2;
            keepGoingLabel.CenterX = Width / 2;
            
            dialogTitleLabel.CenterX = Width / 2;
            dialogTitleLabel.Top = routeView.Bottom + 30;
            
            RightButton.Top = dialogTitleLabel.Bottom + Spacing + 8;
            // The buttons sit 9 units either side of the route view's centre line, leaving an
            // 18-unit gap.
            RightButton.Left = routeView.CenterX + 9;
            RightButton.Label.TrimSize();
            RightButton.Label.CenterX = RightButton.Width / 2;
            
            MainButton.Top = dialogTitleLabel.Bottom + Spacing + 8;
            MainButton.Right = routeView.CenterX - 9;
        }

        public void Set(RouteInfoData routeInfoData, float progress, UnitSystem unitSystem)
        {
            this.routeView.Set(routeInfoData, progress, unitSystem);
            NeedsLayoutChildren = true;
            // The title is read from the controller again because the new route may change it.
            this.dialogTitleLabel.Text = Controller.GetDialogTitle();
        }

        /// <summary>
        /// Exposes the right button's timed action, which fires when the countdown expires. Reading
        /// it gives null if the right button is not a TimeoutButton.
        /// </summary>
        public Action RideNextAction
        {
            get
            {
                return (RightButton as TimeoutButton)?.TimedAction; 
            }
            set
            {
                if (RightButton == null)
                    return;

                ((TimeoutButton)RightButton).TimedAction = value;
            }
        }
        
        /// <summary>
        /// Pauses the countdown while the user is inactive and resumes it when activity returns. It
        /// does nothing if the right button is missing or has no countdown.
        /// </summary>
        public void UserActivityChanged(bool active)
        {
            if (RightButton == null)
                return;

            var timeoutButton = RightButton as TimeoutButton;

            if (timeoutButton == null)
                return;
            
            if (active)
                timeoutButton.Unpause();
            else
                timeoutButton.Pause();
        }

        /// <summary>
        /// A view with no enclosing UIScreen counts as on top.
        /// </summary>
        public bool IsOnTop()
        {
            var view = GetComponentInParent<UIScreen>();

            if (view != null && !view.IsOnTop)
                return false;

            return true;
        }
    }
}
