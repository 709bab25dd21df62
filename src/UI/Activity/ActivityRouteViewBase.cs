/*
 * Builds a rounded route summary card with a placeholder background, top and bottom shadow
 * overlays, an elevation profile, a rating, four stat labels, a video-quality icon, a favourite
 * badge with its label, and a waiting indicator. Subclasses supply ViewWidth and ViewHeight, which
 * Initialize reads to size the card. Set fills every child from raw route values and rebuilds the
 * favourite button. A click on that button shows the waiting indicator and passes the toggled
 * state to the caller's callback. Nothing in this class hides the indicator again, so it stays
 * visible until SetWaitingIndicator(false) is called.
 */
#nullable enable

using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Route;
using Sydenor.Utils;
using UnityEngine;
using TMPro;
using PeldaRia.Utils.Units;
using System;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityRouteViewBase : UIView
    {
        /// <summary>
        /// Read in Initialize for the card and background size, so these values must be fixed
        /// before the view initializes.
        /// </summary>
        protected abstract int ViewHeight { get; }

        protected abstract int ViewWidth { get; }

        /// <summary>
        /// Diameter of the white favourite circle; the corner radius is half of it, which makes the
        /// shape round.
        /// </summary>
        private const int FavouriteImageSize = 44;

        private const string routePlaceholder = "Images/RoutePlaceholder";
        private const string overlayShadowTop = "Images/Icons/shadow-change-route-box";
        private const string iconLength = "Images/Icons/icon-dist";
        private const string iconAverageSlope = "Images/Icons/icon-slope-avg";
        private const string iconMaxSlope = "Images/Icons/icon-slope-max";
        private const string iconRouteRecord = "Images/Icons/icon-finish";
        private const string overlayShadowBottom = "Images/Icons/shadow-bottom-change-route-box";
        private const string iconFavourite = "Images/Icons/icon-fav";

        /// <summary>
        /// Declared with null! and assigned in Initialize, so they are null if used before it runs.
        /// </summary>
        protected UIImage overlayTop = null!;
        protected UIImage overlayBottom = null!;
        protected RatingView ratingView = null!;
        protected UIImageLabel lengthLabel = null!;
        protected UIImageLabel averageSlopeLabel = null!;
        protected UIImageLabel maxSlopeLabel = null!;
        protected UIImageLabel routeRecordLabel = null!;
        protected UIImage videoQualityImage = null!;

        protected UIView favouriteImageBackground = null!;
        protected UIImage favouriteImage = null!;

        protected UILabel favouriteRouteLabel = null!;

        protected UICachedRawImageView backgroundView = null!;
        protected RouteProfileImageView profileView = null!;

        private UIWaitingIndicatorView waitingIndicator = null!;

        /// <summary>
        /// Created by Set only for non-tutorial routes, and replaced on every such call; it is null
        /// until then.
        /// </summary>
        public UIButton FavouriteButton { get; private set; } = null!;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ViewWidth, ViewHeight);
            // Masking clips the background, overlays and profile to the 16-pixel rounded corners.
            MaskChildren = true;
            SetCornerRadius(16);

            backgroundView = UIRect.Create<UICachedRawImageView>(transform);
            backgroundView.Texture = Resources.Load<Texture2D>(routePlaceholder);
            // Sized once to the card, so the image covers the whole masked area.
            backgroundView.Size = Size;

            overlayTop = UIRect.Create<UIImage>(transform);
            overlayTop.Sprite = Resources.Load<Sprite>(overlayShadowTop);

            overlayBottom = UIRect.Create<UIImage>(transform);
            overlayBottom.Sprite = Resources.Load<Sprite>(overlayShadowBottom);

            profileView = UIRect.Create<RouteProfileImageView>(transform);
            profileView.BackgroundColor = Colors.Clear;
            profileView.PreserveAspect = false;

            ratingView = UIRect.Create<RatingView>(transform);

            lengthLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            lengthLabel.Sprite = Resources.Load<Sprite>(iconLength);
            // Icons are shown at half their native pixel size, for example a 40x40 sprite becomes
            // 20x20.
            lengthLabel.Image.Size = lengthLabel.Image.NativeSize / 2;
            lengthLabel.Label.Color = Colors.White;
            lengthLabel.Label.Alignment = TextAnchor.MiddleLeft;
            lengthLabel.Label.Size = new Vector2(100, 22);
            // A 100-wide label plus 5 spacing inside a 120-wide row leaves 15 for the icon.
            lengthLabel.Size = new Vector2(120, 22);
            lengthLabel.Space = 5;

            averageSlopeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            averageSlopeLabel.Sprite = Resources.Load<Sprite>(iconAverageSlope);
            averageSlopeLabel.Image.Size = averageSlopeLabel.Image.NativeSize / 2;
            averageSlopeLabel.Label.Color = Colors.White;
            averageSlopeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            // Slope values are shorter, so these rows use a 70-wide label inside 90.
            averageSlopeLabel.Label.Size = new Vector2(70, 22);
            averageSlopeLabel.Size = new Vector2(90, 22);
            averageSlopeLabel.Space = 5;

            maxSlopeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            maxSlopeLabel.Sprite = Resources.Load<Sprite>(iconMaxSlope);
            maxSlopeLabel.Image.Size = maxSlopeLabel.Image.NativeSize / 2;
            maxSlopeLabel.Label.Color = Colors.White;
            maxSlopeLabel.Label.Alignment = TextAnchor.MiddleLeft;
            maxSlopeLabel.Label.Size = new Vector2(70, 22);
            maxSlopeLabel.Size = new Vector2(90, 22);
            maxSlopeLabel.Space = 5;

            routeRecordLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            routeRecordLabel.Sprite = Resources.Load<Sprite>(iconRouteRecord);
            routeRecordLabel.Image.Size = routeRecordLabel.Image.NativeSize / 2;
            routeRecordLabel.Label.Color = Colors.White;
            routeRecordLabel.Label.Alignment = TextAnchor.MiddleLeft;
            routeRecordLabel.Label.Size = new Vector2(100, 22);
            routeRecordLabel.Size = new Vector2(120, 22);
            routeRecordLabel.Space = 5;

            videoQualityImage = UIRect.Create<UIImage>(transform);
            // Starts hidden; SetVideoQuality hands it to RouteVideoQualityHelper along with the
            // quality value.
            videoQualityImage.Hidden = true;

            favouriteImageBackground = UIRect.Create<UIView>(transform);
            favouriteImageBackground.BackgroundColor = Colors.White;
            favouriteImageBackground.Size = new Vector2(FavouriteImageSize, FavouriteImageSize);
            favouriteImageBackground.SetCornerRadius(FavouriteImageSize / 2.0f);

            favouriteImage = UIRect.Create<UIImage>(favouriteImageBackground.transform);
            favouriteImage.Sprite = Resources.Load<Sprite>(iconFavourite);
            favouriteImage.Color = Colors.Pink;

            favouriteRouteLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            favouriteRouteLabel.Color = Colors.White;
            // Label height matches the 44-high badge, so middle alignment lines its text up with
            // the circle.
            favouriteRouteLabel.Size = new Vector2(195, favouriteImageBackground.Height);
            favouriteRouteLabel.Alignment = TextAnchor.MiddleLeft;

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);
        }

        /// <summary>
        /// Takes raw route values and formats them per label, so the caller passes numbers rather
        /// than text. The favourite section is relaid out at once, but the video icon only
        /// schedules a layout pass.
        /// </summary>
        public void Set(int rating, double length, double avgSlope, double maxSlope, double routeRecord, bool isFavourite, int videoQuality, UnitSystem unitSystem, string backgroundUrl, string profileUrl, float routeProgress, Action<bool> favouriteAction, bool tutorialRoute)
        {
            backgroundView.Url = backgroundUrl;
            profileView.Url = profileUrl;
            profileView.Progress = routeProgress;
            ratingView.SetRating(rating);
            lengthLabel.Text = Sydenor.Utils.Units.FormatDistance(length, unitSystem);
            averageSlopeLabel.Text = Sydenor.Utils.Units.FormatSlope(avgSlope);
            maxSlopeLabel.Text = Sydenor.Utils.Units.FormatSlope(maxSlope);
            // The record row shows only for a positive time, for example 0 hides it; its text is
            // still formatted either way.
            routeRecordLabel.Active = routeRecord > 0;
            routeRecordLabel.Text = TimeFormatter.Format(routeRecord);

            UpdateFavouriteSection(tutorialRoute, isFavourite, favouriteAction);
             
            SetVideoQuality(videoQuality);
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
                waitingIndicator.Show();
            else
                waitingIndicator.Hide();
        }

        /// <summary>
        /// Destroys the previous button on each call, so repeated Set calls do not stack buttons.
        /// Tutorial routes get no button, and their badge and label are turned off.
        /// </summary>
        private void UpdateFavouriteSection(bool tutorialRoute, bool isFavourite, Action<bool> favouriteAction)
        {
            if (FavouriteButton != null)
            {
                Destroy(FavouriteButton.gameObject);
            }

            if (!tutorialRoute)
            {
                if (isFavourite)
                {
                    // An orange remove button is used when the route is already a favourite, and a
                    // green add button otherwise.
                    FavouriteButton = ButtonFactory.CreateOrange(transform, I18n.Other.Get("activityDetailRemoveLabel"), size: Factories.ButtonSize.Plain, style: Factories.ButtonStyle.Plain);
                }
                else
                {
                    FavouriteButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("activityDetailAddLabel"), size: Factories.ButtonSize.Plain, style: Factories.ButtonStyle.Plain);
                }
                // The lambda captures this call's isFavourite, so a click asks for the opposite
                // state: isFavourite true leads to favouriteAction(false). The button keeps its
                // label until Set runs again with the new state.
                FavouriteButton.OnClick.AddListener(() => 
                {
                    SetWaitingIndicator(true);
                    favouriteAction?.Invoke(!isFavourite);
                });

                favouriteRouteLabel.Text = isFavourite ? I18n.Other.Get("activityDetailFavouriteRouteLabel") : I18n.Other.Get("activityDetailAddToFavouritesLabel");

                // Lays out straight away so the newly created button is placed in this frame.
                LayoutChildren();
            }
            else
            {
                favouriteImageBackground.Active = false;
                favouriteImage.Active = false;
                favouriteRouteLabel.Active = false;
            }
        }

        public void SetVideoQuality(int quality)
        {
            RouteVideoQualityHelper.SetVideoQualityIcon(quality, videoQualityImage);
            // Only flags a layout pass, unlike the favourite path, which lays out immediately.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Stat rows use fixed pixel offsets from the top-left (x 22, 130, 210, 300, 412), which
        /// fit the 448-wide desktop card; the mobile card turns those children off.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            overlayTop.Width = Width;
            overlayTop.Height = 103;
            overlayTop.Layout(0.5f, 0.0f, 0.5f, 0.0f);

            overlayBottom.Width = Width;
            overlayBottom.Height = 102;
            overlayBottom.Layout(0.5f, 1.0f, 0.5f, 1.0f);

            profileView.Width = Width;
            // The profile covers the bottom half of the card, under the bottom shadow.
            profileView.Height = Height / 2;
            profileView.Layout(0.5f, 1.0f, 0.5f, 1.0f);

            ratingView.Layout(0, 0, 0, 0, 16, 16);

            lengthLabel.Layout(0, 0, 0, 0, 22f, 47);
            averageSlopeLabel.Layout(0, 0, 0, 0, 130f, 47);
            maxSlopeLabel.Layout(0, 0, 0, 0, 210f, 47);

            routeRecordLabel.Layout(0, 0, 0, 0, 300, 47);

            videoQualityImage.Layout(0, 0, 0, 0, 412, 21);

            // The favourite controls are placed only once a button exists; before the first
            // non-tutorial Set they keep their default positions.
            if(FavouriteButton != null)
            {
                FavouriteButton.Layout(1, 1, 1, 1, 0, 0, 25, 19);

                favouriteImageBackground.Layout(0, 1, 0, 1, 21, 0, 0, 19);

                favouriteRouteLabel.Layout(0, 1, 0, 1, 80, 0, 0, 0);
                // Centring vertically on the badge keeps the label aligned even if the badge
                // height changes.
                favouriteRouteLabel.CenterY = favouriteImageBackground.CenterY;

                // Half native size, centred inside the white circle.
                favouriteImage.Size = favouriteImage.NativeSize / 2;
                favouriteImage.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            }
        }
    }
}
