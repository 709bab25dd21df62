/*
 * Shows a generic training notification as a rounded bar, with an image on the left and a text
 * label above a title label to its right. Initialize builds the controls and applies the default
 * image and title colour, and Set copies a BasicNotificationData in. SetPreferredSizes sizes the
 * labels, GetParentPreferredSize derives the bar size from them, and LayoutChildren scales the
 * image and centres or stacks the labels.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;

namespace Sydenor.UI.Training.Notifications.Basic
{
    public class BasicNotificationContentView : NotificationContentViewBase
    {
        #region Properties and fields

        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";

        public UILabel TextLabel { get; private set; }
        public UILabel TitleLabel { get; private set; }
        public UICachedRawImageView Image { get; private set; }

        /// <summary>
        /// Also drives the corner radius (62 for 124) and the labels' left edge, both applied once
        /// in Initialize.
        /// </summary>
        public override float MinHeight { get; protected set; } = 124;
        protected override float Inset => 24;

        #endregion

        #region Public Methods

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(MinHeight / 2);
            MaskChildren = true;

            Image = UIRect.Create<UICachedRawImageView>(transform, nameof(Image));

            TextLabel = LabelFactory.Create(transform, null, 28, Fonts.Workouts.Roboto400);
            TextLabel.name = nameof(TextLabel);
            TextLabel.Color = Colors.Workouts.Light;
            TextLabel.Alignment = TextAnchor.MiddleLeft;

            TitleLabel = LabelFactory.Create(transform, null, 32, Fonts.Workouts.Roboto700);
            TitleLabel.name = nameof(TitleLabel);
            TitleLabel.Alignment = TextAnchor.MiddleLeft;

            // Labels start one MinHeight in, leaving a square area for the image at the left.
            TitleLabel.Left = TextLabel.Left = MinHeight;

            SetImage();
            SetColor();
        }

        public override void SetPreferredSizes()
        {
            SetPreferredSize(TextLabel);
            SetPreferredSize(TitleLabel);
            NeedsLayoutChildren = true;
        }

        public override Vector2 GetParentPreferredSize()
        {
            // Example: title 34 + text 30 + 2 x 24 = 112, raised to the 124 minimum. The width is
            // the farther label's right edge plus 48.
            float calculatedHeight = TitleLabel.Height + TextLabel.Height + 2f * Inset;
            float preferredWidth = Mathf.Max(TextLabel.Right, TitleLabel.Right) + 2 * Inset;
            float preferredHeight = Mathf.Max(MinHeight, calculatedHeight);
            return new Vector2(preferredWidth, preferredHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float imageCenterX = MaxImageSize / 2f + Inset;
            // The image shrinks only when the bar is shorter than MinHeight: height 93 gives 0.75,
            // while taller bars keep full size.
            float scaleMult = Mathf.Min(Height / MinHeight, 1f);
            Image.Size = MaxImageSize * scaleMult * Vector2.one;
            Image.Center = new Vector2(imageCenterX * scaleMult, Height / 2);

            // When one label is empty, the other is centred vertically; when both are set, the
            // text starts at the inset and the title follows directly below it.
            TextLabel.Top = string.IsNullOrEmpty(TitleLabel.Text) ? (Height - TextLabel.Height) / 2 : Inset;
            TitleLabel.Top = string.IsNullOrEmpty(TextLabel.Text) ? (Height - TitleLabel.Height) / 2 : TextLabel.Bottom;
        }

        public override void Set(INotificationData data)
        {
            // Data of any other type is ignored, leaving the previous content in place.
            if (!(data is BasicNotificationData basicNotificationData))
            {
                return;
            }

            TitleLabel.Text = basicNotificationData.Title;
            TextLabel.Text = basicNotificationData.Text;
            SetImage(basicNotificationData.Url);
            SetColor(basicNotificationData.TitleColor);
        }

        #endregion

        #region Private Methods

        private void SetImage(string url = null)
        {
            // A null or empty URL clears the URL and shows the bundled placeholder texture.
            if (string.IsNullOrEmpty(url))
            {
                Image.Url = null;
                Image.Texture = Resources.Load<Texture2D>(DefaultImageUrl);
            }
            else
            {
                Image.Url = url;
            }
        }

        private void SetColor(Color? titleColor = null)
        {
            // A null colour restores DefaultTitleColor, so each Set clears a colour left by an
            // earlier notification.
            TitleLabel.Color = titleColor ?? DefaultTitleColor;
        }

        #endregion
    }
}
