/*
 * A rounded card that summarizes one route: background image with shadow overlays, elevation
 * profile with progress, rating, coins, country flag, name and a grid of stat labels. Set fans a
 * route record out to per-field setters, and most of these flag NeedsLayoutChildren so that
 * LayoutChildren later trims and repositions the labels for their new content. RouteViewMobile
 * keeps the same layout but uses smaller inset, spacing and font. It also shows only the max
 * slope, formats length from separate parts and centers the coins above the name.
 * RouteViewsListViewItem holds several cards and lays them out in a horizontal row within one list
 * entry.
 */
using Mapbox.Json;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using RatingView = Sydenor.UI.Workout.Common.RatingView;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Formatters;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes {
    public class RouteViewBase : UIButton {
		
		const string PlaceholderPath = "Images/RoutePlaceholder";

		const string OverlayTopSpritePath = "Images/Icons/shadow-change-route-box";
		const string OverlayBottomSpritePath = "Images/Icons/shadow-bottom-change-route-box";

		const string LenghtLabelIconPath = "Images/Icons/RouteIcons/Distance";
		const string ClimbLabelIconPath = "Images/Icons/RouteIcons/Elevation";
		const string SlopeIconPath = "Images/Icons/RouteIcons/Slope";

		const string LiveSegmentsLabelIconPath = "Images/Icons/RouteIcons/Strava";
		const string ArImageIconPath = "Images/Icons/icon-ar-mini";

		const string EstimatedTimeLabelIconPath = "Images/Icons/RouteIcons/Duration";

		const string OnlineRidersIconPath = "Images/Icons/RouteIcons/OnlineRiders";
		/// <summary>
		/// Rider counts below this hide the online riders label entirely.
		/// </summary>
		protected const int MinimalOnlineRidersToDisplay = 10;

		/// <summary>
		/// Protected so subclasses can restyle or reposition the child views after the base setup
		/// and layout.
		/// </summary>
		protected UILabel nameLabel;
		protected UIImage overlayTop;
		protected UIImage overlayBottom;
		protected UIImageLabel lengthLabel;
		protected UIImageLabel estimatedTimeLabel;
		protected UIImageLabel climbLabel;
		protected UIImageLabel slopeLabel;
		protected UIImageLabel liveSegmentsLabel;
		protected UIImageLabel onlineRidersLabel;
		protected CoinsView coinsView;
		protected CountryFlagImage flagImage;
		protected UICachedRawImageView backgroundImageView;
		protected RouteProfileRawImageView profileImageView;
		protected UIImage videoQualityImage;
		protected UIImage arImage;
		protected RatingView ratingView;

		#region UIView
        protected override void Initialize() {
			base.Initialize();

			AddComponent<MouseOverPointer>();

			BackgroundColor = Colors.Black;
			MaskChildren = true;
			SetCornerRadius(16);

			backgroundImageView = UIRect.Create<UICachedRawImageView>(transform, "backgroundImageView");
			backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);

			overlayTop = UIRect.Create<UIImage>(transform, "overlayTop");
			overlayTop.Sprite = UnityEngine.Resources.Load<Sprite>(OverlayTopSpritePath);

			overlayBottom = UIRect.Create<UIImage>(transform, "overlayBottom");
			overlayBottom.Sprite = UnityEngine.Resources.Load<Sprite>(OverlayBottomSpritePath);

			profileImageView = UIRect.Create<RouteProfileRawImageView>(transform, "profileImageView");
			profileImageView.BackgroundColor = new Color(0, 0, 0, 0);

			nameLabel = LabelFactory.Create(transform, 16);
			nameLabel.name = "nameLabel";
			nameLabel.Color = Colors.White;
			nameLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
			nameLabel.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
			nameLabel.FontSize = FontSize;
			nameLabel.EnableWordWrapping = true;
			nameLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;

			lengthLabel = ImageLabelFactory.Create(transform, 16);
			lengthLabel.name = "lengthLabel";
			lengthLabel.Sprite = Resources.Load<Sprite>(LenghtLabelIconPath);
			lengthLabel.Image.Size = new Vector2(16, 16);
			lengthLabel.Label.Color = Colors.White;
			lengthLabel.Space = 5;
			lengthLabel.Label.FontSize = FontSize;

			estimatedTimeLabel = ImageLabelFactory.Create(transform, 16);
			estimatedTimeLabel.name = "estimatedTimeLabel";
			estimatedTimeLabel.Sprite = Resources.Load<Sprite>(EstimatedTimeLabelIconPath);
			estimatedTimeLabel.Image.Size = new Vector2(16, 16);
			estimatedTimeLabel.Label.Color = Colors.White;
			estimatedTimeLabel.Space = 5;
			estimatedTimeLabel.Label.FontSize = FontSize;
			

			climbLabel = ImageLabelFactory.Create(transform, 16);
			climbLabel.name = "climbLabel";
			climbLabel.Sprite = Resources.Load<Sprite>(ClimbLabelIconPath);
			climbLabel.Image.Size = new Vector2(16, 16);
			// Copies the length icon's width and turns off aspect preservation so both icons share
			// one column width.
			climbLabel.Image.Width = lengthLabel.Image.Width;
			climbLabel.Image.PreserveAspect = false;
			climbLabel.Label.Color = Colors.White;
			climbLabel.Space = 5;
			climbLabel.Label.FontSize = FontSize;

			slopeLabel = ImageLabelFactory.Create(transform, 16);
			slopeLabel.name = "slopeLabel";
			slopeLabel.Sprite = Resources.Load<Sprite>(SlopeIconPath);
			// Sized to half the sprite's native pixel size rather than a fixed 16 by 16.
			slopeLabel.Image.Size = slopeLabel.Image.NativeSize / 2;
			slopeLabel.Label.Color = Colors.White;
			slopeLabel.Space = 3;
			slopeLabel.Label.FontSize = FontSize;

			onlineRidersLabel = ImageLabelFactory.Create(transform, 16);
			onlineRidersLabel.name = "onlineRidersLabel";
			onlineRidersLabel.Sprite = Resources.Load<Sprite>(OnlineRidersIconPath);
			onlineRidersLabel.Image.Size = slopeLabel.Image.NativeSize / 2;
			onlineRidersLabel.Label.Color = Colors.White;
			onlineRidersLabel.Space = 5;
			onlineRidersLabel.Label.FontSize = FontSize;

			liveSegmentsLabel = ImageLabelFactory.Create(transform, 16);
			liveSegmentsLabel.name = "liveSegmentsLabel";
			liveSegmentsLabel.Sprite = Resources.Load<Sprite>(LiveSegmentsLabelIconPath);
			// Starts from native size, then scales both axes by the same factor so the width
			// matches the length icon, for example a native 32 by 24 sprite becomes 16 by 12.
			liveSegmentsLabel.Image.Size = liveSegmentsLabel.Image.NativeSize;
			liveSegmentsLabel.Image.Size *= lengthLabel.Image.Width / liveSegmentsLabel.Image.Width;
			liveSegmentsLabel.Label.Color = Colors.White;
			liveSegmentsLabel.Space = 5;
			liveSegmentsLabel.Label.FontSize = FontSize;

			flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
			flagImage.Size = new Vector2(24, 16);

			videoQualityImage = UIRect.Create<UIImage>(transform, "videoQualityImage");
			// Stays hidden until SetVideoQuality gives it an icon. LayoutChildren skips hidden
			// icons in the first row.
			videoQualityImage.Hidden = true;

			arImage = UIRect.Create<UIImage>(transform, "arImage");
			arImage.Sprite = Resources.Load<Sprite>(ArImageIconPath);
			arImage.Size = arImage.NativeSize / 2;

			coinsView = UIRect.Create<CoinsView>(transform);
			coinsView.name = "coinsView";
			coinsView.SetStyle(PointsViewBase.StyleType.Small);

			ratingView = UIRect.Create<RatingView>(transform);
		}
		#endregion
		
		public void Set(RouteInfoData route, float routeProgress, PeldaRia.Utils.Units.UnitSystem unitSystem) {
			SetName(route.Name);
			SetLength(route.Length, unitSystem);
			SetSlope(route.AvgSlope, route.MaxSlope);
			SetProfile(route.Profile, routeProgress);
			SetBackground(route.VideoScreen);
			SetFlag(route.CountryCode);
			SetClimb(route.Upclimb, unitSystem);
			SetLiveSegments(route.LiveSegmentsCount);
			// Routes with video pass the highest quality among their videos, others pass 0.
			SetVideoQuality(route.HasVideo ? route.Videos.Max(v => v.Quality) : 0);
			SetRating(route.Rating);
			SetARFlag(route.IsAr);
			SetEstimatedTime(route.EstimatedTime);
			SetOnlineUsers(route.OnlineUsers);
			SetCoins(route.CoinsForCompletion);
		}

		public void SetCoins(int coins) {
			coinsView.Set(coins);
			// Content changes can alter trimmed sizes, so the setters ask for a new layout pass
			// instead of positioning anything themselves.
			NeedsLayoutChildren = true;
		}

		public void SetVideoQuality(int quality) {
			RouteVideoQualityHelper.SetVideoQualityIcon(quality, videoQualityImage);
			NeedsLayoutChildren = true;
		}

		public void SetName(string routeName) {
			nameLabel.Text = routeName;
			NeedsLayoutChildren = true;
		}

		public virtual void SetLength(double routeLength, PeldaRia.Utils.Units.UnitSystem unitSystem) {
			lengthLabel.Text = Utils.Units.FormatDistance(routeLength, unitSystem);
			NeedsLayoutChildren = true;
		}

		public static string FormatSlopeNoDecimals(double slope) {
			// Mathf.RoundToInt rounds halves to the even integer, so 4.6 gives "5%", 2.5 gives
			// "2%" and 3.5 gives "4%".
			var rounded = Mathf.RoundToInt((float) slope);
			return $"{rounded}%";
		}

		public void SetSlope(double averageSlope, double maxSlope) {
			var averageSlopeValueText = FormatSlopeNoDecimals(averageSlope);
			var maxSlopeValueText = FormatSlopeNoDecimals(maxSlope);
			var maxLabel = I18n.Workout.Get("max");

			// The formatting is split out so subclasses can change only the wording, as the mobile
			// card does.
			SetSlopeText(averageSlopeValueText, maxSlopeValueText, maxLabel);
			NeedsLayoutChildren = true;
		}

		protected virtual void SetSlopeText(string avgSlopeValueText, string maxSlopeValueText, string maxLabel) {
			// With the localized word "max", averages 3 and max 12 yield "3% (max 12%)".
			slopeLabel.Text = avgSlopeValueText + " (" + maxLabel + " " + maxSlopeValueText + ")";
		}

		public virtual void SetClimb(double climb, PeldaRia.Utils.Units.UnitSystem unitSystem) {
			climbLabel.Text = Utils.Units.FormatClimb(climb, unitSystem);
			NeedsLayoutChildren = true;
		}

		public void SetOnlineUsers(int online) {
			// A count of 9 hides the label and leaves its old text, while 10 shows "10".
			onlineRidersLabel.Hidden = online < MinimalOnlineRidersToDisplay;
			if (online >= MinimalOnlineRidersToDisplay) {
				onlineRidersLabel.Text = online.ToString();
			}
			NeedsLayoutChildren = true;
		}

		public void SetLiveSegments(int liveSegmentsCount) {
			// Zero or negative counts hide the label and return before requesting layout.
			if (liveSegmentsCount < 1) {
				liveSegmentsLabel.Hidden = true;
				return;
			}

    		// A count of 3 shows "3×".
    		liveSegmentsLabel.Text = $"{liveSegmentsCount}×";
			liveSegmentsLabel.Hidden = false;
			NeedsLayoutChildren = true;
		}

		public virtual void SetEstimatedTime(int time) {
			estimatedTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style2);
			NeedsLayoutChildren = true;
		}

		public void SetFlag(string countryCode) {
			flagImage.CountryCode = countryCode;
		}

		public void SetBackground(string backgroundUrl) {
			// A null URL clears any previous URL and puts the placeholder texture back, so a
			// reused card doesn't keep the last route's image.
			if (backgroundUrl != null) {
				backgroundImageView.Url = backgroundUrl;
			} else {
				backgroundImageView.Url = null;
				backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
			}
		}

		public void SetProfile(string profileUrl, float progress) {
			profileImageView.Url = profileUrl;
			profileImageView.Progress = progress;
		}

		public void SetRating(int rating) {
			ratingView.SetRating(rating);
		}

		public void SetARFlag(bool isAr) {
			arImage.Hidden = !isAr;
		}

		#region UIView
		protected override void LayoutChildren() {
			base.LayoutChildren();

			backgroundImageView.Width = Width;
			backgroundImageView.Height = Height;

			profileImageView.Width = Width;
			// The profile takes the full width but only half the card's height.
			profileImageView.Height = Height /2;
			profileImageView.Layout();

			overlayTop.Width = Width;
			// Each overlay is as tall as half its texture's pixel height, whatever the card
			// height.
			overlayTop.Height = overlayTop.Sprite.texture.height / 2;

			overlayBottom.Width = Width;
			overlayBottom.Height = overlayBottom.Sprite.texture.height / 2;
			overlayBottom.Layout(0.5f, 0.5f, 0.5f, 0.5f);

			ratingView.Position = new Vector2(Inset, Inset);

			// right tracks the left edge of the last item placed in the first row, so each visible
			// icon pushes the coins further left. For example, with width 300, inset 16 and a
			// 40-wide quality icon, that icon spans 244 to 284 and the coins end at 228.
			var right = Width;
			var baslineRow1 = ratingView.CenterY;

			if (!videoQualityImage.Hidden) {
				videoQualityImage.Right = right - Inset;
				videoQualityImage.CenterY = baslineRow1;
				right = videoQualityImage.Left;
			}

			if (!arImage.Hidden) {
				arImage.Right = right - Inset;
				arImage.CenterY = baslineRow1;
				right = arImage.Left;
			}

			coinsView.TrimSize();
			coinsView.Right = right - Inset;
			coinsView.CenterY = baslineRow1;

			// Stat rows start one VerticalSpace below the rating and step by VerticalSpace each.
			// On desktop a rating bottom of 40 gives row centers 69, 98 and 127.
			var baseline2 = ratingView.Bottom + VerticalSpace;

			lengthLabel.TrimSize();
			lengthLabel.Left = Inset;
			lengthLabel.CenterY = baseline2;

			estimatedTimeLabel.TrimSize();
			estimatedTimeLabel.Left = Inset;
			estimatedTimeLabel.CenterY = lengthLabel.CenterY + VerticalSpace;

			liveSegmentsLabel.TrimSize();
			liveSegmentsLabel.Left = Inset;
			liveSegmentsLabel.CenterY = estimatedTimeLabel.CenterY + VerticalSpace;

			// The right column of slope, climb and online riders shares its row centers with the
			// left column of length, time and segments.
			slopeLabel.TrimSize();
			slopeLabel.Right = Width - Inset;
			slopeLabel.CenterY = lengthLabel.CenterY;

			climbLabel.TrimSize();
			climbLabel.Right = Width - Inset;
			climbLabel.CenterY = estimatedTimeLabel.CenterY;

			onlineRidersLabel.TrimSize();
			onlineRidersLabel.Right = Width - Inset;
			onlineRidersLabel.CenterY = liveSegmentsLabel.CenterY;

			flagImage.Layout(0, 0, 1, 1, Inset, Inset, Inset, Inset);

			// The name fills the width right of the flag, less one inset on each side, and its
			// fixed height of 46 leaves room for wrapped lines before truncation.
			nameLabel.Width = Width - flagImage.Right - 2 * Inset;
            nameLabel.Height = 46;
			nameLabel.Left = flagImage.Right + Inset;
			nameLabel.CenterY = flagImage.CenterY;
		}

		/// <summary>
		/// Initialize and LayoutChildren read these through virtual getters, so subclass overrides
		/// apply from the very first setup.
		/// </summary>
		protected virtual float Inset { get; } = 16;
        protected virtual float VerticalSpace { get; } = 29;
        protected virtual int FontSize { get; } = 16;
		#endregion
    }

    public class RouteViewDesktop : RouteViewBase {
	}

	
    public class RouteViewMobile : RouteViewBase {
		/// <summary>
		/// These four formatters are passed together to FormatDistanceParts, which picks among them
		/// by unit system.
		/// </summary>
		static readonly UnitFormatter KilometersLongFormatter = new UnitFormatter(PeldaRia.Utils.Units.Unit.Kilometer);
		static readonly UnitFormatter KilometersShortFormatter = new UnitFormatter(PeldaRia.Utils.Units.Unit.Kilometer, 1);
		static readonly UnitFormatter MilesLongFormatter = new UnitFormatter(PeldaRia.Utils.Units.Unit.Mile);
		static readonly UnitFormatter MilesShortFormatter = new UnitFormatter(PeldaRia.Utils.Units.Unit.Mile, 1);

		protected override void Initialize() {
			base.Initialize();

			coinsView.SetStyle(PointsViewBase.StyleType.Tiny);
		}

		protected override void SetSlopeText(string avgSlopeValueText, string maxSlopeValueText, string maxLabel) {
			slopeLabel.Text = maxLabel + " " + maxSlopeValueText;
		}

        public override void SetLength(double routeLength, PeldaRia.Utils.Units.UnitSystem unitSystem) {
			var parts = Utils.Units.FormatDistanceParts(routeLength, unitSystem, KilometersLongFormatter, KilometersShortFormatter, MilesLongFormatter, MilesShortFormatter);
			// When fewer than two parts come back, the label keeps its previous text and no layout
			// is requested.
			if (parts == null || parts.Length < 2) { return; }
			lengthLabel.Text = parts[0] + " " + parts[1];
			NeedsLayoutChildren = true;
        }

		protected override float Inset { get; } = 8;
        protected override int FontSize { get; } = 14;
        protected override float VerticalSpace { get;} = 24;
		
		protected override void LayoutChildren() {
            base.LayoutChildren();

			// Runs after the base layout, so it replaces the coins' first-row position with one
			// centered 3 units above the name.
			coinsView.CenterX = Width / 2;
			coinsView.Bottom = nameLabel.Top - 3;
        }
	}

	public class RouteViewsListViewItem : UIListViewItem {
		/// <summary>
		/// Space is read on every layout pass, so changing it takes effect on the next layout.
		/// </summary>
		public float Space { get; set; }

		public int Count => items.Count;
        
		readonly List<RouteViewBase> items = new List<RouteViewBase>();

		public void Add(RouteViewBase item) {
			// Reparents the card under this item. Removal only drops it from the list, so it stays
			// a child but is no longer laid out.
			item.Parent = transform;
			items.Add(item);
		}

		public void Remove(RouteViewBase item) {
			items.Remove(item);
		}

		public void RemoveAt(int index) {
			items.RemoveAt(index);
		}

		public void RemoveLast() {
            if (items.Count > 0) {
                // Does nothing when the list is empty, unlike RemoveAt, which throws on an invalid
                // index.
                RemoveAt(items.Count - 1);
			}
		}

		public RouteViewBase Get(int index) {
			return items[index];
		}

		public RouteViewBase GetLast() {
			// Returns null for an empty item instead of throwing.
			if (items.Count > 0) {
                return items[items.Count - 1];
			} else {
				return null;
			}
		}

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Cards are laid out in the order they were added, across the item's full bounds, with
            // Space between them.
            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
        }
    }
}
