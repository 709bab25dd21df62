/*
 * Base for gap views that owns the leader-disconnected overlay. Initialize builds a black rounded
 * overlay with a centered localized label and starts it hidden. ShowLeaderDisconnectedOverlay
 * toggles the overlay, and LayoutChildren stretches the overlay and its label to the view's size.
 * Subclasses add their content after calling base.Initialize and can reorder the overlay so it
 * draws above that content.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public abstract class MagnetViewBase : UIView
    {
        protected UIView leaderDisconnectedOverlay;
        private UILabel leaderDisconnectedLabel;

        public abstract void UpdateMainRider(double gapSeconds, double savings);

        protected override void Initialize()
        {
            base.Initialize();
            leaderDisconnectedOverlay = UIRect.Create<UIView>(transform);
            leaderDisconnectedOverlay.SetCornerRadius(16f);
            leaderDisconnectedOverlay.BackgroundColor = Colors.Black;
            leaderDisconnectedLabel = LabelFactory.Create(leaderDisconnectedOverlay.transform, 19, Fonts.WorkSansBold);
            leaderDisconnectedLabel.Color = Colors.White;
            leaderDisconnectedLabel.Alignment = TextAnchor.MiddleCenter;
            leaderDisconnectedLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            leaderDisconnectedOverlay.Active = false;
        }

        public virtual void ShowLeaderDisconnectedOverlay(bool show)
        {
            leaderDisconnectedOverlay.Active = show;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Both are resized on every layout pass, so the overlay covers the view whatever size
            // a subclass sets.
            leaderDisconnectedOverlay.Size = Size;
            leaderDisconnectedLabel.Size = Size;
        }
    }
}
