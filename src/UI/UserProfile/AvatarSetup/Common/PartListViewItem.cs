/*
 * Generic part list row that adds a rounded badge on the right of the content, marking the
 * selected item when the user owns it. The badge text comes from SetSelectedLabel. The badge is
 * sized and placed before the base layout runs, and the title and description limits are kept 4
 * Gap to the left of it.
 */
using PeldaRia.UI;
using TMPro;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common
{
    public class PartListViewItem : BasePartListViewItem
    {
        public new const string ItemRecycleId = "PartListItem";

        /// <summary>
        /// Protected so that FrameListViewItem can apply its own visibility rule to the badge.
        /// </summary>
        protected UIView selectedView;
        
        private UILabel selectedLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            this.selectedView = this.contentView.CreateSubview<UIView>();
            this.selectedView.name = nameof(this.selectedView);
            this.selectedView.BackgroundColor = Colors.Workouts.Jonquil;
            this.selectedView.SetCornerRadius(4);

            this.selectedLabel = Factories.LabelFactory.Create(this.selectedView.transform, 14, Fonts.Workouts.Roboto900);
            this.selectedLabel.name = nameof(this.selectedLabel);
            this.selectedLabel.Color = Colors.Workouts.Background;
            this.selectedLabel.EnableWordWrapping = true;
            this.selectedLabel.OverflowMode = TextOverflowModes.Truncate;
            this.selectedLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;
            this.selectedLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;

            // Applies the selection state now that the badge exists.
            this.UpdateSelected();
        }

        public void SetSelectedLabel(string text)
        {
            this.selectedLabel.Text = text;
            this.NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            // The badge is laid out first, so any read of GetMaxTitleLabelRight or
            // GetMaxDescriptionLabelRight during the base layout sees its current Left.
            this.LayoutSelectedView();
            
            base.LayoutChildren();
        }

        protected override float GetMaxTitleLabelRight()
        {
            // selectedView is null until Initialize creates it, and until then the base limit
            // applies.
            if (this.selectedView != null)
                return this.selectedView.Left - Gap * 4;
            
            return base.GetMaxTitleLabelRight();
        }

        protected override float GetMaxDescriptionLabelRight()
        {
            if (this.selectedView != null)
                return this.selectedView.Left - Gap * 4;
            
            return base.GetMaxDescriptionLabelRight();
        }

        protected override void UpdateSelected()
        {
            base.UpdateSelected();

            // The badge is active only for a row that is owned and selected.
            if (this.selectedView != null)
                this.selectedView.Active = owned && this.IsSelected;
        }
        
        private void LayoutSelectedView()
        {
            if (this.selectedView == null || this.selectedLabel == null)
                return;

            this.selectedLabel.TrimSize();

            // The badge is the label plus 2 Gap wide and plus 1 Gap tall. Its right edge sits 7
            // Gap in from the row's right, and it is centred on the content view's height.
            this.selectedView.Width = this.selectedLabel.Width + Gap * 2;
            this.selectedView.Height = this.selectedLabel.Height + Gap;

            this.selectedLabel.Center = this.selectedView.Size / 2f;

            this.selectedView.Right = Width - Gap * 7;
            this.selectedView.CenterY = this.GetContentViewHeight() / 2f;
        }
    }
}
