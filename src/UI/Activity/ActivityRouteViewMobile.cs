/*
 * Narrow 214 by 140 route card. It turns off the rating, the stats, the record and the video icon,
 * keeping the background, the profile and the favourite controls, and re-anchors those along the
 * vertical centre line.
 */
#nullable enable

using PeldaRia.UI;
using Sydenor.UI.Common.Route;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityRouteViewMobile : ActivityRouteViewBase
    {
        protected override int ViewWidth => 214;

        protected override int ViewHeight => 140;

        protected override void Initialize()
        {
            base.Initialize();
            ratingView.Active = false;
            lengthLabel.Active = false;
            averageSlopeLabel.Active = false;
            maxSlopeLabel.Active = false;
            routeRecordLabel.Active = false;
            videoQualityImage.Active = false;

            // Centred text, because the label now sits in the middle below the badge instead of
            // beside it.
            favouriteRouteLabel.Alignment = TextAnchor.MiddleCenter;
        }

        protected override void LayoutChildren()
        {
            // The base applies the desktop positions first; these calls override the favourite
            // placements for the narrow card.
            base.LayoutChildren();

            if (FavouriteButton != null)
            {
                FavouriteButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);

                favouriteImageBackground.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);

                favouriteRouteLabel.Layout(0.5f, 0, 0.5f, 0, anchorY: 47);
            }
        }
    }
}
