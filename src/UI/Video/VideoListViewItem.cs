/*
 * One row of a video list showing name, size, quality and status labels, two action buttons and a
 * download progress bar. Initialize creates the children once. Each text setter updates its
 * control and sets NeedsLayoutChildren, so LayoutChildren repositions everything from the new
 * sizes. Clicks are forwarded to the LeftButtonClicked and RightButtonClicked actions, which may
 * stay unset.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public class VideoListViewItem : UIListViewItem
    {
        /// <summary>
        /// Serves as the name and size labels' offset, the right button's offset and, counted four
        /// times, the padding subtracted from the name width.
        /// </summary>
        private const int Inset = 20;

        private UILabel nameLabel;
        private UILabel sizeLabel;
        private UILabel qualityLabel;
        private UILabel statusLabel;
        private UIProgressBar downloadProgressBar;

        public UIButton LeftButton { get; private set; }
        public UIButton RightButton { get; private set; }

        public Action LeftButtonClicked { get; set; }
        public Action RightButtonClicked { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // The name wraps and is truncated vertically, because LayoutChildren sets its width to
            // fit beside the buttons instead of trimming it to the text.
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            sizeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            sizeLabel.name = "sizeLabel";
            sizeLabel.Color = Colors.White;
            sizeLabel.Alignment = TextAnchor.MiddleLeft;
            sizeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            qualityLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            qualityLabel.name = "qualityLabel";
            qualityLabel.Color = Colors.White;
            qualityLabel.Alignment = TextAnchor.MiddleLeft;
            qualityLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            statusLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            statusLabel.name = "statusLabel";
            statusLabel.Color = Colors.White;
            statusLabel.Alignment = TextAnchor.MiddleLeft;
            statusLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            LeftButton = ButtonFactory.CreateBlue(transform);
            LeftButton.OnClick.AddListener(OnLeftButtonClicked);
            // Both buttons start without text; SetLeftButtonText and SetRightButtonText supply it
            // and size them.
            RightButton = ButtonFactory.CreateOrange(transform, null);
            RightButton.OnClick.AddListener(OnRightButtonClicked);

            downloadProgressBar = UIRect.Create<UIProgressBar>(transform, "downloadProgressBar");
            downloadProgressBar.Height = 5;
            downloadProgressBar.BackgroundColor = Colors.Clear;
            downloadProgressBar.FillView.BackgroundColor = Colors.Yellow;

            Separator.Hidden = true;
        }

        public void SetName(string name)
        {
            nameLabel.Text = name;
            NeedsLayoutChildren = true;
        }

        public void SetStatus(string status)
        {
            statusLabel.Text = status;
            // TrimSize fits the label to its new text before the relayout, as for the size and
            // quality labels.
            statusLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetSize(string size)
        {
            sizeLabel.Text = size;
            sizeLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetQuality(string quality)
        {
            qualityLabel.Text = quality;
            qualityLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetLeftButtonText(string text)
        {
            LeftButton.Text = text;
            // Resizing the button to its text changes how much width the name label gets on the
            // next layout.
            LeftButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }

        public void SetLeftButtonInteractable(bool interactable)
        {
            // Changing interactability leaves sizes unchanged, so no relayout is requested.
            LeftButton.Interactable = interactable;
        }

        public void SetRightButtonText(string text)
        {
            RightButton.Text = text;
            RightButton.SetPreferredWidth();
            NeedsLayoutChildren = true;
        }

        public void SetRightButtonInteractable(bool interactable)
        {
            RightButton.Interactable = interactable;
        }

        public void SetDownloadProgress(float value)
        {
            downloadProgressBar.Value = value;
        }

        public void SetDownloadProgressActive(bool active)
        {
            downloadProgressBar.Active = active;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: a 900-wide row with 150- and 120-wide buttons gives the name 900 - (80 +
            // 270) = 550.
            nameLabel.Size = new Vector2(Width - (Inset * 4 + LeftButton.Width + RightButton.Width), 40); // 80 = 2 paddings in each of 2 buttons
            nameLabel.Layout(0, 0.35f, 0, 0.5f, Inset);

            sizeLabel.Layout(0, 0.75f, 0, 0.5f, Inset);
            // The size, quality and status labels use the fixed values 20, 180 and 340, not values
            // taken from each other's text widths.
            qualityLabel.Layout(0, 0.75f, 0, 0.5f, 180);
            statusLabel.Layout(0, 0.75f, 0, 0.5f, 340);

            RightButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Inset);
            // This must follow the right button's layout because it reads RightButton.Left. For
            // Width 900 and RightButton.Left 760, the value is 900 - 760 + 20 = 160.
            LeftButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - RightButton.Left + Inset);

            // The bar always spans the full row width.
            downloadProgressBar.Width = Width;
            downloadProgressBar.Layout(0.5f, 1, 0.5f, 1);
        }

        private void OnLeftButtonClicked()
        {
            // When no handler is assigned, a click does nothing.
            LeftButtonClicked?.Invoke();
        }

        private void OnRightButtonClicked()
        {
            RightButtonClicked?.Invoke();
        }
    }
}
