/*
 * Shows the notice for an upcoming live segment: a logo on the left, a short heading above the
 * wrapped segment name, and a right-hand column with length and ascent icons and values. Set fills
 * the labels from LiveSegmentIntroductionNotificationData, plus a localized heading.
 * SetPreferredSizes sizes the labels and lays them out at once, because GetParentPreferredSize
 * reads the value labels' right edges, which only LayoutChildren positions.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentIntroductionNotificationView : NotificationContentViewBase
    {
        private const string LengthIconPath = "Images/Strava/icon-strava-length";
        private const string AscentIconPath = "Images/Strava/icon-strava-ascent";
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";

        public UIImage StravaIcon { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel ApproachingLabel { get; private set; }
        public UIImage LengthIcon { get; private set; }
        public UILabel LengthLabel { get; private set; }
        public UIImage AscentIcon { get; private set; }
        public UILabel AscentLabel { get; private set; }

        public override float MaxWidth => 500f;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(MinHeight / 2f);
            MaskChildren = true;

            StravaIcon = UIRect.Create<UIImage>(transform, nameof(StravaIcon));
            StravaIcon.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            NameLabel = LabelFactory.Create(transform, 28, Fonts.Workouts.Roboto700);
            NameLabel.name = nameof(NameLabel);
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.Color = Colors.Strava;
            // Long names wrap onto new lines and are cut at the label's height rather than growing
            // it.
            NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            ApproachingLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            ApproachingLabel.name = nameof(ApproachingLabel);
            ApproachingLabel.Alignment = TextAnchor.LowerLeft;
            ApproachingLabel.Color = Colors.White;

            LengthIcon = UIRect.Create<UIImage>(transform, nameof(LengthIcon));
            LengthIcon.Sprite = Resources.Load<Sprite>(LengthIconPath);
            LengthIcon.Size = new Vector2(18f, 18f);

            LengthLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            LengthLabel.name = nameof(LengthLabel);
            LengthLabel.Alignment = TextAnchor.MiddleCenter;
            LengthLabel.Color = Colors.White;

            AscentIcon = UIRect.Create<UIImage>(transform, nameof(AscentIcon));
            AscentIcon.Sprite = Resources.Load<Sprite>(AscentIconPath);
            AscentIcon.Size = new Vector2(20f, 20f);

            AscentLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            AscentLabel.name = nameof(AscentLabel);
            AscentLabel.Alignment = TextAnchor.MiddleCenter;
            AscentLabel.Color = Colors.White;
        }

        public override Vector2 GetParentPreferredSize()
        {
            // Width is the right edge of the wider value label plus 2 x Inset. Height is the two
            // text rows plus 2 x Inset, never under MinHeight.
            float preferredWidth = 2f * Inset + Mathf.Max(LengthLabel.Right, AscentLabel.Right);
            float calculatedHeight = NameLabel.Height + ApproachingLabel.Height + 2f * Inset;
            float preferredHeight = Mathf.Max(MinHeight, calculatedHeight);
            return new Vector2(preferredWidth, preferredHeight);
        }

        public override void SetPreferredSizes()
        {
            SetPreferredSize(NameLabel);
            SetPreferredSize(ApproachingLabel);
            SetPreferredSize(LengthLabel);
            SetPreferredSize(AscentLabel);

            // Caps the name at 33 units of height, so together with truncation a long name cannot
            // push the bar taller than that.
            NameLabel.Height = System.Math.Min(NameLabel.Height, 33f);
            // Layout runs here so LengthLabel.Right and AscentLabel.Right are current before
            // GetParentPreferredSize reads them.
            LayoutChildren();
        }

        public override void Set(INotificationData data)
        {
            // Data of any other type is ignored.
            if (!(data is LiveSegmentIntroductionNotificationData introductionNotificationData))
            {
                return;
            }

            NameLabel.Text = introductionNotificationData.Name;
            ApproachingLabel.Text = I18n.Other.Get("approachingLiveSegmentLabel");
            LengthLabel.Text = introductionNotificationData.Length;
            AscentLabel.Text = introductionNotificationData.Ascent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float stravaIconCenterX = MaxImageSize / 2f + Inset;
            // Below MinHeight the logo scales by Height / MinHeight; otherwise it stays at
            // MaxImageSize.
            float scaleMult = Mathf.Min(Height / MinHeight, 1f);
            StravaIcon.Size = MaxImageSize * scaleMult * Vector2.one;
            StravaIcon.Center = new Vector2(stravaIconCenterX * scaleMult, Height / 2f);

            // The text column starts after the logo slot, with an Inset on each side of it.
            ApproachingLabel.Left = MaxImageSize + 2f * Inset;
            ApproachingLabel.Top = Inset;

            NameLabel.Left = ApproachingLabel.Left;
            NameLabel.Top = ApproachingLabel.Bottom;

            // The icon column starts one Inset past the wider of the two text labels, so it shifts
            // with the name's width.
            float iconsLeft = Mathf.Max(NameLabel.Right, ApproachingLabel.Right) + Inset;

            LengthIcon.Left = iconsLeft;
            // Length sits on the heading row and ascent on the name row. Each value label is 6
            // units right of its icon, and both values share the length label's left edge.
            LengthIcon.CenterY = ApproachingLabel.CenterY;

            AscentIcon.Left = iconsLeft;
            AscentIcon.CenterY = NameLabel.CenterY;

            LengthLabel.Left = LengthIcon.Right + 6f;
            LengthLabel.CenterY = LengthIcon.CenterY;

            AscentLabel.Left = LengthLabel.Left;
            AscentLabel.CenterY = AscentIcon.CenterY;
        }
    }
}
