/*
 * Pin for the group ride leader. A black 39×45 pin body holds a smaller 30×35 colored pin with the
 * rider icon, plus a round black badge carrying a star icon. SetColor tints only the inner pin, so
 * the black body shows around it as an outline.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class GroupRideLeaderPinView : RiderPinView
    {
        private const int GroupRideLeaderIconSize = 14;
        private const int GroupRideLeaderIconBackgroundSize = 20;
        private const int BackgroundPinWidth = 39;
        private const int BackgroundPinHeight = 45;
        private const int ForegroundPinWidth = 30;
        private const int ForegroundPinHeight = 35;
        
        private const string GroupRideLeaderIcon = @"Images/Icons/icon-leader-star";
        private const string RiderPinIcon = @"Images/AltitudeChart/pin-rider";
        
        private UIView leaderIconBackground;
        private UIImage leaderIcon;
        private UIImage foreground;
        
        protected override void Initialize()
        {
            base.Initialize();

            // Sets this view's own color, the outer pin body, to black; the rider's color goes on
            // the foreground instead.
            Color = Colors.Black;

            foreground = UIRect.Create<UIImage>(transform);
            foreground.Sprite = Resources.Load<Sprite>(RiderPinIcon);
            foreground.Size = new Vector2(ForegroundPinWidth, ForegroundPinHeight);

            // Moves the base's rider icon inside the colored inner pin, so it is laid out and
            // drawn with that pin instead of the outer body.
            icon.Parent = foreground.transform;
            
            leaderIconBackground = UIRect.Create<UIView>(transform);
            leaderIconBackground.BackgroundColor = Colors.Black;
            leaderIconBackground.Size = new Vector2(GroupRideLeaderIconBackgroundSize, GroupRideLeaderIconBackgroundSize);
            // A corner radius of half the 20 px size makes the badge a circle.
            leaderIconBackground.SetCornerRadius(GroupRideLeaderIconBackgroundSize / 2);

            leaderIcon = UIRect.Create<UIImage>(leaderIconBackground.transform);
            leaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIcon);
            leaderIcon.Size = new Vector2(GroupRideLeaderIconSize, GroupRideLeaderIconSize);
        }

        /// <summary>
        /// Overrides the base, which would tint the whole pin; here the outer body stays black.
        /// </summary>
        public override void SetColor(Color color)
        {
            foreground.Color = color;
        }

        protected override Vector2 GetSize()
        {
            return new Vector2(BackgroundPinWidth, BackgroundPinHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The inner pin is centered in the larger body.
            foreground.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            
            leaderIconBackground.Layout(1f, 0, 1f, 0f);
            leaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}
