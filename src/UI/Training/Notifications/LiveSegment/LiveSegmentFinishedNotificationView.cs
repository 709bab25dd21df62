/*
 * Builds a pill-shaped notification for a finished live segment. Initialize creates an icon image
 * and four labels, and Set fills them from LiveSegmentFinishedNotificationData and picks one of
 * three variants. SetPreferredSizes trims each label and then lays them out, and
 * GetParentPreferredSize turns the laid-out label edges into the size the parent should take. Set
 * must run before SetPreferredSizes, and that before GetParentPreferredSize. Each step reads what
 * the previous one wrote: first label texts, hidden flags and MinHeight, then label widths and
 * positions.
 */
using Sydenor.UI.Common;
using UnityEngine;

using System;
using System.Linq;
using Sydenor.Backend.User;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Notifications.LiveSegment {
    public class LiveSegmentFinishedNotificationView : NotificationContentViewBase {
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";

        /// <summary>
        /// Replaces the base MinHeight of 83 in the variants that show the name above the time;
        /// with Inset 16 this also grows MaxImageSize from 51 to 65.
        /// </summary>
        private const float HigherVariantMinHeight = 97.0f;

        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";

        public UIImage Image { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel MainLabel { get; private set; }
        public UILabel TimeBestLabel { get; private set; }
        public UILabel TimePrLabel { get; private set; }
        
        /// <summary>
        /// Fixed limit used when SetPreferredSize receives 0, in place of the base value derived
        /// from MaxWidth.
        /// </summary>
        protected override float MaxTextWidth => 195.0f;

        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            // Half the height gives fully rounded ends; LayoutChildren recomputes this from the
            // actual Height.
            SetCornerRadius(MinHeight / 2.0f);
            MaskChildren = true;

            Image = UIRect.Create<UIImage>(transform, "Image");
            Image.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            NameLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            NameLabel.name = "NameLabel";
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            NameLabel.Hidden = true;

            MainLabel = LabelFactory.Create(transform, 40, Fonts.Workouts.Roboto700);
            MainLabel.name = "MainLabel";
            MainLabel.Alignment = TextAnchor.MiddleLeft;
            MainLabel.Color = Colors.Strava;

            TimeBestLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            TimeBestLabel.name = "TimeBestLabel";
            TimeBestLabel.Alignment = TextAnchor.MiddleRight;
            TimeBestLabel.Hidden = true;

            TimePrLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            TimePrLabel.name = "TimePrLabel";
            TimePrLabel.Alignment = TextAnchor.MiddleRight;
            TimePrLabel.Hidden = true;
        }

        public override Vector2 GetParentPreferredSize() {
            var width = 2f * Inset;
            // The Right edges are the ones placed by LayoutChildren, which SetPreferredSizes calls
            // last; with a time label shown, the time labels are the rightmost items, otherwise
            // the wider of the name and main label is.
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden) {
                width += Math.Max(MainLabel.Right, NameLabel.Right);
            } else {
                width += Math.Max(TimeBestLabel.Right, TimePrLabel.Right);
            }

            // Example: a main label 47 tall and a name 20 tall give 47 + 20 + 32 = 99, which beats
            // the 97 minimum.
            var height = Math.Max(MinHeight, MainLabel.Height + NameLabel.Height + 2f * Inset);
            return new Vector2(width, height);
        }

        public override void Set(INotificationData data) {
            // Data of any other type leaves the view unchanged.
            if (!(data is LiveSegmentFinishedNotificationData notificationData)) return;
            
            NameLabel.Text = notificationData.Name;
            // Limited shows only the raw time below the name, with no KOM, QOM or PR text, and
            // returns before either flag is read.
            if (notificationData.Limited)
            {
                MainLabel.Text = notificationData.Time;
                
                NameLabel.Hidden = false;
                MinHeight = HigherVariantMinHeight;
                return;
            }
            
            // Only Male gets KOM; every other gender value gets QOM.
            var qom = notificationData.Gender == UserGender.Male ? TextKom : TextQom;

            // OvercomeBest wins when both flags are set; these two variants show a translated
            // message at font size 20, keep the name hidden and keep the base MinHeight.
            if (notificationData.OvercomeBest) {
                MainLabel.Text = string.Format(I18n.Other.Get("liveSegmentsOvercomeBestTimeNotification"), qom);
                MainLabel.FontSize = 20;
            } else if (notificationData.OvercomePr) {
                MainLabel.Text = I18n.Other.Get("liveSegmentsOvercomePrTimeNotification");
                MainLabel.FontSize = 20;
            } else {
                MainLabel.Text = notificationData.Time;
                NameLabel.Hidden = false;
                MinHeight = HigherVariantMinHeight;
                
                // Each time label appears only for non-null input, e.g. a TimePr of "1:23" becomes
                // "1:23 PR".
                if (notificationData.TimeBest != null) {
                    TimeBestLabel.Text = notificationData.TimeBest + " " + qom;
                    TimeBestLabel.Hidden = false;
                }
                
                if (notificationData.TimePr != null) {
                    TimePrLabel.Text = notificationData.TimePr + " " + TextPr;
                    TimePrLabel.Hidden = false;
                }
            }
        }

        public override void SetPreferredSizes() {
            // Passing 0 selects the 195 MaxTextWidth limit.
            SetPreferredSize(MainLabel, 0x0);
            SetPreferredSize(TimeBestLabel, 0x0);
            SetPreferredSize(TimePrLabel, 0x0);
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden) {
                SetPreferredSize(NameLabel, 0x0);
            }
            else {
                // With a time label shown, the name may span the main label, the gap and the wider
                // time label.
                SetPreferredSize(NameLabel, MainLabel.Width + 
                                               Math.Max(TimeBestLabel.Width, TimePrLabel.Width) + Inset);
            }
            // Caps the name at 20 units; because of the Truncate overflow, wrapped text past that
            // height is cut.
            NameLabel.Height = Math.Min(NameLabel.Height, 20.0f);
            LayoutChildren();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            SetCornerRadius(Height / 2.0f);

            var imageLeftSpace = MaxImageSize / 2.0f + Inset;
            // Shrinks the image while the view is shorter than MinHeight. For example, a Height of
            // 41.5 against 83 gives a scale of 0.5 and a 25.5 icon, and the center's x shrinks by
            // the same factor.
            var imageScale = Mathf.Min(Height / MinHeight, 1.0f);
            Image.Size = MaxImageSize * imageScale * Vector2.one;
            Image.Center = new Vector2(imageLeftSpace * imageScale, Height / 2.0f);
            
            NameLabel.Left = MaxImageSize + 2.0f * Inset;
            NameLabel.Top = Inset;

            MainLabel.Left = NameLabel.Left;
            // The choice depends on the name text, not on NameLabel.Hidden.
            if (string.IsNullOrEmpty(NameLabel.Text)) {
                MainLabel.CenterY = Image.CenterY;
            }
            else {
                MainLabel.Top = NameLabel.Bottom;
            }
            
            TimePrLabel.Left = TimeBestLabel.Left = MainLabel.Right + Inset;
            // With both times shown, TimeBest sits near MainLabel's Bottom and TimePr near its
            // Top, each offset by Height/3.5, e.g. 10 for a label 35 tall.
            if (!TimeBestLabel.Hidden && !TimePrLabel.Hidden) {
                TimeBestLabel.CenterY = MainLabel.Bottom - MainLabel.Height / 3.5f;
                TimePrLabel.CenterY = MainLabel.Top + MainLabel.Height / 3.5f;
            }
            else {
                // A single visible time label is centered on the main label; a hidden one is
                // parked at 0.
                TimeBestLabel.CenterY = TimeBestLabel.Hidden ? 0 : MainLabel.CenterY;
                TimePrLabel.CenterY = TimePrLabel.Hidden ? 0 : MainLabel.CenterY;
            }
        }
    }
}
