/*
 * Route card for the ride-next dialog. It keeps RouteViewBase but hides most of its labels,
 * showing instead distance, elevation and estimated time as three icons in a row, each with a
 * large label beneath. Initialize builds the icons and labels and gives the profile image its own
 * yellow material. LayoutChildren positions everything around the centered elevation icon, and the
 * three setters fill a label and request a new layout.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.Utils.Units;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RouteView : Sydenor.UI.ChangeRoute.Routes.RouteViewBase
    {
        protected const string EtaIconPath = "Images/Icons/icon-nav-eta";
        protected const string RouteIconPath = "Images/Icons/icon-nav-route";
        protected const string ElevationIconPath = "Images/Icons/icon-nav-elevation";

        // Layout
        protected UILabel distanceLabel;
        protected UILabel elevationLabel;
        protected UILabel durationLabel;
        protected UIImage distanceImage;
        protected UIImage elevationImage;
        protected UIImage durationImage;

        protected override void Initialize()
        {
            base.Initialize();

            ratingView.Size = new Vector2(90, 16);

            distanceImage = UIRect.Create<UIImage>(transform, "distanceImage");
            distanceImage.Sprite = Resources.Load<Sprite>(RouteIconPath);
            elevationImage = UIRect.Create<UIImage>(transform, "elevationImage");
            elevationImage.Sprite = Resources.Load<Sprite>(ElevationIconPath);
            durationImage = UIRect.Create<UIImage>(transform, "durationImage");
            durationImage.Sprite = Resources.Load<Sprite>(EtaIconPath);

            distanceLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            distanceLabel.name = "distanceLabel";
            distanceLabel.Color = Colors.White;

            elevationLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            elevationLabel.name = "elevationLabel";
            elevationLabel.Color = Colors.White;

            durationLabel = LabelFactory.Create(transform, 26, FontTypeFace.Proportional);
            durationLabel.name = "durationLabel";
            durationLabel.Color = Colors.White;

            distanceImage.Size = new Vector2(29.54f, 26.67f);
            elevationImage.Size = new Vector2(33, 33);
            durationImage.Size = new Vector2(40, 40);

            // The material is copied before its colors change, so the yellow applies only to this
            // view's profile image and not to other users of the source material.
            var mat = new Material(profileImageView.RawImage.RawImageComponent.material);
            mat.SetColor("_Color1", Color.yellow);
            mat.SetColor("_Color2", Color.yellow);
            profileImageView.RawImage.RawImageComponent.material = mat;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The base view's own stat labels and bottom overlay are hidden on every layout pass,
            // after the base layout has run.
            onlineRidersLabel.Hidden = true;
            slopeLabel.Hidden = true;
            liveSegmentsLabel.Hidden = true;
            lengthLabel.Hidden = true;
            climbLabel.Hidden = true;
            estimatedTimeLabel.Hidden = true;
            overlayBottom.Hidden = true;

            // Labels are trimmed to their text before centering, so CenterX lines the text up
            // under each icon.
            elevationLabel.TrimWidth();
            durationLabel.TrimWidth();
            distanceLabel.TrimWidth();

            flagImage.Size = new Vector2(40, 24.73f);
            flagImage.Left = 24;
            flagImage.Top = 35.64f;

            // The name takes half the card's width and overflows instead of truncating.
            nameLabel.Width = Width / 2;
            nameLabel.FontSize = 20;
            nameLabel.Left = 88;
            nameLabel.Top = 24;
            nameLabel.OverflowMode = TMPro.TextOverflowModes.Overflow;
            videoQualityImage.Top = 48;
            videoQualityImage.Right = Width - 24;
            arImage.Top = 48;
            arImage.Right = Width - 56;
            

            coinsView.CenterY = arImage.CenterY;
            coinsView.Right = arImage.Left - 11;
            ratingView.Top = 24;
            ratingView.Right = Width - 24;

            // The elevation icon is the anchor, centered horizontally 248 from the top. The
            // distance icon sits 102.14 to its left and the duration icon 91 to its right, and all
            // three share its vertical center.
            elevationImage.Top = 248;
            elevationImage.CenterX = Width / 2;

            distanceImage.CenterY = elevationImage.CenterY;
            durationImage.CenterY = elevationImage.CenterY;

            distanceImage.Right = elevationImage.Left - 102.14f;
            durationImage.Left = elevationImage.Right + 91;

            elevationLabel.CenterX = elevationImage.CenterX;
            durationLabel.CenterX = durationImage.CenterX;
            distanceLabel.CenterX = distanceImage.CenterX;

            // The three labels share one row 28 below the elevation icon, each centered under its
            // own icon.
            elevationLabel.Top = elevationImage.Bottom + 28;
            durationLabel.CenterY = elevationLabel.CenterY;
            distanceLabel.CenterY = elevationLabel.CenterY;

            // The profile image fills a 50-high strip along the bottom edge.
            profileImageView.Top = Height - 50;
            profileImageView.Height = 50;
        }

        /// <summary>
        /// Each setter marks the layout dirty so the new text is trimmed and re-centered under its
        /// icon.
        /// </summary>
        public override void SetLength(double routeLength, UnitSystem unitSystem)
        {
            distanceLabel.Text = Sydenor.Utils.Units.FormatDistance(routeLength, unitSystem);
            NeedsLayoutChildren = true;
        }

        public override void SetEstimatedTime(int time)
        {
            durationLabel.Text = PeldaRia.Utils.Formatters.TimeFormatter.Format(time, PeldaRia.Utils.Formatters.TimeFormat.Style2);
            NeedsLayoutChildren = true;
        }

        public override void SetClimb(double climb, UnitSystem unitSystem)
        {
            elevationLabel.Text = Sydenor.Utils.Units.FormatClimb(climb, unitSystem);
            NeedsLayoutChildren = true;
        }
    }
}
