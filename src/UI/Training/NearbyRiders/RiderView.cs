/*
 * Renders one row of a nearby-riders list: an avatar or rank, a short name, a distance or time gap
 * and a speed or power reading, plus an optional career badge and group-leader marker.
 * SetRiderItems chooses the avatar style from the rider's kind and remembers the rider;
 * LayoutChildren later checks that rider to switch to a simpler layout for a StravaRider.
 * UpdateValues toggles visibility on every call but rewrites text only when more than half a
 * second has passed since the last rewrite, then flags a relayout. UpdateOrder moves the
 * fractional Order toward a target slot a little each frame, and UpdateValues shades the row from
 * Order's parity.
 */
using System;
using UnityEngine;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career;
using AvatarView = Sydenor.UI.Common.Avatar.AvatarView;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.NearbyRiders
{
	public class RiderView : UIView
	{
		private const int DefaultWidth = 200;
		public const int DefaultHeight = 44;
		private const float AvatarBorderWidth = 2f;
		private const string IconGroupRideLeaderPath = "Images/Icons/icon-leader-star";

		private const float RiderNameLabelWidth = 122f;

		private static readonly Color LightBackground = Colors.Black25;
		private static readonly Color DarkBackground = Colors.Black50;

		public AvatarView AvatarView { get; private set; }
		public UILabel RiderRankLabel { get; private set; }
		public int RiderId { get; private set; }

		private UIView groupRideLeaderBackground;
		private UIView groupRideLeaderIconBackground;
		private UIImage groupRideLeaderIcon;
		private UILabel riderNameLabel;
		private UILabel riderValueLabel;
		private UILabel riderValueUnitsLabel;
		private UILabel riderDistanceDifferenceLabel;
		private UILabel riderDistanceDifferenceUnitsLabel;
		private CurrentCareerLevelImage currentCareerLevelImage;
		/// <summary>
		/// Clock time of the last text rewrite in UpdateValues; it holds the default TimeSpan until
		/// the first rewrite.
		/// </summary>
		private TimeSpan updateValuesTimestamp;
		private float scaleFactor;
		/// <summary>
		/// The rider from the last SetRiderItems call; LayoutChildren checks its type.
		/// </summary>
		private IRouteRider shownRider;

		/// <summary>
		/// Fractional list position. float.MinValue marks a view that has not been placed yet, so
		/// UpdateOrder snaps it into place instead of animating.
		/// </summary>
		public float Order { get; set; } = float.MinValue;

		protected override void Start()
		{
			base.Start();

			// GetComponentsInParent lists canvases from the nearest upward, so the last entry is
			// the outermost canvas. An empty array here would throw on the index.
			var canvases = GetComponentsInParent<Canvas>();
			scaleFactor = canvases[canvases.Length - 1].scaleFactor;
		}

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(DefaultWidth, DefaultHeight);

			riderNameLabel = LabelFactory.Create(transform, 16);
			riderNameLabel.name = "riderNameLabel";
			riderNameLabel.Color = Colors.White;
			riderNameLabel.Alignment = TextAnchor.MiddleLeft;
			riderNameLabel.EnableWordWrapping = false;
			riderNameLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
			// The name has a fixed 122-wide box with truncation. Its right edge also anchors the
			// distance-difference labels in LayoutChildren.
			riderNameLabel.Size = new Vector2(RiderNameLabelWidth, 22);

			groupRideLeaderBackground = Create<UIView>(transform, "groupRideLeaderBackground");
			// A 38x38 black disc (radius 19) that sits behind the 34x34 avatar as the leader
			// frame.
			groupRideLeaderBackground.Size = new Vector2(38, 38);
			groupRideLeaderBackground.BackgroundColor = Colors.Black;
			groupRideLeaderBackground.SetCornerRadius(19);

			AvatarView = Create<AvatarView>(transform, "AvatarView");
			AvatarView.BorderWidth =  AvatarBorderWidth;
			AvatarView.Size = new Vector2(34, 34);

			// Parented to the avatar, so the leader badge moves and hides together with
			// AvatarView.
			groupRideLeaderIconBackground = Create<UIView>(AvatarView.transform, "groupRideLeaderIconBackground");
			groupRideLeaderIconBackground.Size = new Vector2(16, 16);
			groupRideLeaderIconBackground.SetCornerRadius(8);
			groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

			groupRideLeaderIcon = Create<UIImage>(groupRideLeaderIconBackground.transform, "groupRideLeaderIcon");
			groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(IconGroupRideLeaderPath);
			groupRideLeaderIcon.Size = new Vector2(12, 12);

			RiderRankLabel = LabelFactory.Create(transform, 14);
			RiderRankLabel.name = "RiderRankLabel";
			RiderRankLabel.Size = new Vector2(34, 44);
			RiderRankLabel.FontSizeMax = 14;
			RiderRankLabel.EnableWordWrapping = false;
			RiderRankLabel.EnableAutoSizing = true;
			RiderRankLabel.Color = Colors.White;
			// Stays hidden until UpdateRank swaps it in for the avatar.
			RiderRankLabel.Active = false;

			riderDistanceDifferenceLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
			riderDistanceDifferenceLabel.name = "riderDistanceDifferenceLabel";
			riderDistanceDifferenceLabel.Color = Colors.White;
			riderDistanceDifferenceLabel.EnableWordWrapping = false;
			riderDistanceDifferenceLabel.Alignment = TextAnchor.MiddleRight;
			riderDistanceDifferenceUnitsLabel = LabelFactory.Create(transform, 12);
			riderDistanceDifferenceUnitsLabel.name = "riderDistanceDifferenceUnitsLabel";
			riderDistanceDifferenceUnitsLabel.Color = Colors.White70;
			riderDistanceDifferenceUnitsLabel.EnableWordWrapping = false;
			riderDistanceDifferenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;

			riderValueLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Monospaced);
			riderValueLabel.name = "riderValueLabel";
			riderValueLabel.Color = Colors.White;
			riderValueLabel.EnableWordWrapping = false;
			riderValueLabel.Alignment = TextAnchor.MiddleLeft;
			riderValueUnitsLabel = LabelFactory.Create(transform, 12);
			riderValueUnitsLabel.name = "riderValueUnitsLabel";
			// Percent of FTP is only the starting unit; SetRiderValueUnitsLabel rewrites it from
			// the settings passed in.
			riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
			riderValueUnitsLabel.EnableWordWrapping = false;
			riderValueUnitsLabel.Alignment = TextAnchor.MiddleLeft;
			riderValueUnitsLabel.Color = Colors.White70;
			riderValueUnitsLabel.FontSize = 12;

			currentCareerLevelImage = Create<CurrentCareerLevelImage>(transform, "currentCareerLevelImage");
			currentCareerLevelImage.Size = new Vector2(36f, 36f);
		}

		public void SetRiderItems(IRouteRider rider, bool groupRideLeader)
		{
			shownRider = rider;

			// Ghost riders get a fixed icon but keep a border in their user color.
			if (rider is GhostRider)
			{
				AvatarView.SetResourceIcon(AvatarView.IconType.Ghost);
				AvatarView.BorderColor = rider.UserColor;
				AvatarView.BorderWidth = AvatarBorderWidth;
			}
			else if (rider is StravaRider stravaRider)
			{
				// Effort types other than Kom, Qom and Pr leave the avatar image as it was.
				switch (stravaRider.EffortType)
				{
					case EffortType.Kom:
						AvatarView.SetResourceIcon(AvatarView.IconType.StravaKom);
						break;
					case EffortType.Qom:
						AvatarView.SetResourceIcon(AvatarView.IconType.StravaQom);
						break;
					case EffortType.Pr:
						AvatarView.SetResourceIcon(AvatarView.IconType.StravaPr);
						break;
				}

				// Strava effort icons are drawn without a border.
				AvatarView.BorderColor = Color.clear;
				AvatarView.BorderWidth = 0;
			}
			else
			{
				AvatarView.Url = rider.AvatarUrl;
				AvatarView.BorderColor = rider.UserColor;
				AvatarView.BorderWidth = AvatarBorderWidth;
			}

			riderNameLabel.Text = rider.NameShort;
			// All three leader views toggle together here; UpdateValues later also hides the
			// leader background on the followed rider's row.
			groupRideLeaderBackground.Active = groupRideLeader;
			groupRideLeaderIconBackground.Active = groupRideLeader;
			groupRideLeaderIcon.Active = groupRideLeader;
		}

		public void UpdateOrder(int order)
		{
			// animation optimization - if rider appears for the first time, just place him at the position without animation
			if (Order == float.MinValue)
			{
				Order = order;
				return;
			}

			// distance has a floor of 1, so the per-frame step never shrinks below deltaTime times
			// 5, even close to the target.
			var distance = Mathf.Max(1, Mathf.Abs(order - Order));

			const float animationSpeed = 5f;

			// animation optimization - if the distance is large, place the rider at the position without animation
			if (distance >= 3)
			{
				Order = order;
				return;
			}

			// Clamp moves Order toward the target by at most deltaTime*5*distance. For example,
			// with Order 2, target 4 and deltaTime 0.02, the step is 0.2, so Order becomes 2.2.
			// Later frames move by smaller steps, down to the floor of 0.1.
			Order = Mathf.Clamp(order, (Order - Time.deltaTime * animationSpeed * distance), (Order + Time.deltaTime * animationSpeed * distance));
		}

		public void UpdateRank(int rank)
		{
			// The rank takes the avatar's place; nothing in this class turns the avatar back on.
			AvatarView.Active = false;
			RiderRankLabel.Active = true;
			RiderRankLabel.Text = $"{rank}.";
		}

		public void UpdateValues(IRouteRider rider, double distanceDifference, double value, SydenorAttribute valueAttribute, UnitSystem unitSystem, PowerUnit powerUnit, bool followedRider, bool groupRideLeader)
		{
			RiderId = rider.Id;
			var isStravaRider = rider is StravaRider;
			// The followed rider's own row shows no gap. Strava rows show a time gap without a
			// separate units label.
			riderDistanceDifferenceLabel.Active = !followedRider;
			riderDistanceDifferenceUnitsLabel.Active = !followedRider && !isStravaRider;

			groupRideLeaderBackground.Active = groupRideLeader && !followedRider;
			groupRideLeaderIconBackground.Active = groupRideLeader;
			groupRideLeaderIcon.Active = groupRideLeader;

			// Strava rows show no speed or power reading.
			riderValueLabel.Active = !isStravaRider;
			riderValueUnitsLabel.Active = !isStravaRider;

			// throttled updates of distanceDifference and value
			if (Clock.SecondsSince(updateValuesTimestamp) > 0.5)
			{
				if (rider is StravaRider stravaRider)
				{
					// Both signs are written out explicitly: a gap of -3.2 becomes "-" plus the
					// formatted 3.2, and a gap of zero gets "+".
					var timeGap = stravaRider.GetTimeGap(distanceDifference);
					var timeString = TimeFormatter.Format(Math.Abs(timeGap), TimeFormat.Style3);
					riderDistanceDifferenceLabel.Text = timeGap < 0.0 ? "-" + timeString : "+" + timeString;
					riderDistanceDifferenceLabel.TrimSize();
				}
				else
				{
					if (!followedRider)
					{
						// The number and its unit come back as two strings, at index 0 and 1, and
						// go to separately styled labels.
						var distanceParts = distanceDifference.FormatDistanceParts(unitSystem);
						riderDistanceDifferenceLabel.Text = distanceParts[0];
						riderDistanceDifferenceLabel.TrimSize();
						riderDistanceDifferenceUnitsLabel.Text = distanceParts[1];
						riderDistanceDifferenceUnitsLabel.TrimSize();
					}

					SetRiderValueUnitsLabel(valueAttribute, powerUnit, unitSystem);

					switch (valueAttribute)
					{
						case SydenorAttribute.Speed:
							// A NaN value shows a dash.
							riderValueLabel.Text = double.IsNaN(value) ? "-" : value.FormatSpeedValue(unitSystem);
							riderValueLabel.TrimSize();
							break;
						case SydenorAttribute.Power:
							// Percent-FTP power shows whole numbers and other power units show one
							// decimal, so 87.46 becomes "87" or "87.5".
							var formattedPower = double.IsNaN(value)
								? "-"
								: value.ToString(powerUnit == PowerUnit.Ftp
									? "0"
									: "0.0");
							// An unchanged power text skips the reassignment and TrimSize; the
							// Speed branch always reassigns.
							if (riderValueLabel.Text.Equals(formattedPower)) break;
							riderValueLabel.Text = formattedPower;
							riderValueLabel.TrimSize();
							break;
						default:
							// Only Speed and Power are handled. Any other attribute throws, but
							// only inside the throttled branch and for non-Strava riders.
							throw new ArgumentOutOfRangeException(nameof(valueAttribute));
					}
				}

				// The timestamp resets after both branches, the Strava one included.
				updateValuesTimestamp = Clock.Now;
				NeedsLayoutChildren = true;
			}

			// Only an even whole Order gets the light shade. An odd Order, or a fractional one in
			// mid-animation, gets the dark shade.
			BackgroundColor = Order % 2 == 0 ? LightBackground : DarkBackground;
		}

		public void SetLevelBadge(CareerBadgeData badgeData)
		{
			// A null badge hides the image.
			if (badgeData == null)
			{
				currentCareerLevelImage.Hidden = true;
				return;
			}

			currentCareerLevelImage.Hidden = false;

			// SetLevel runs only when the badge URL differs from the one already shown.
			if (currentCareerLevelImage.Url != null && currentCareerLevelImage.Url.Equals(badgeData.Url))
				return;

			currentCareerLevelImage.SetLevel(badgeData.Url);
		}

		private void SetRiderValueUnitsLabel(SydenorAttribute attribute, PowerUnit powerUnit, UnitSystem unitSystem)
		{
			switch (attribute)
			{
				case SydenorAttribute.Speed:
					// Each branch writes only when the text differs. A unit system or power unit
					// that matches no branch keeps the previous text.
					if (unitSystem == UnitSystem.Metric && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.KilometersPerHour))
						riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.KilometersPerHour);
					else if (unitSystem == UnitSystem.English && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.MilesPerHour))
						riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.MilesPerHour);
					break;
				case SydenorAttribute.Power:
					if (powerUnit == PowerUnit.Ftp && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.PercentFtp))
						riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.PercentFtp);
					else if (powerUnit == PowerUnit.WattPerKg && riderValueUnitsLabel.Text != UnitFormatter.FormatUnit(Unit.WattPerKg))
						riderValueUnitsLabel.Text = UnitFormatter.FormatUnit(Unit.WattPerKg);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(attribute));
			}

			// The label is trimmed on every call, even when its text did not change.
			riderValueUnitsLabel.TrimSize();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Strava rows use a single-line layout and skip placing the leader marker, values and
			// badge.
			if (shownRider != null && shownRider is StravaRider)
			{
				LayoutChildrenStravaRider();
				return;
			}

			riderNameLabel.Layout(0, 0, 0, 0, 46, 5, 0, 0);
			groupRideLeaderBackground.Layout(0, 0, 0, 0, 4, 2, 0, 0);
			AvatarView.Layout(0, 0, 0, 0, 6, 4, 0, 0);
			groupRideLeaderIconBackground.Layout(1, 0, 0.5f, 0.5f, 0, 5, 5, 0);
			groupRideLeaderIcon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			// The second row lines up by bottom edges: numbers at Height-5 and the smaller units
			// at Height-5.6. At the default height of 44, they end at 39 and 38.4.
			var secondRowHeight = Height - 5;
			var secondRowUnitsHeight = Height - 5.6f;
			riderDistanceDifferenceUnitsLabel.Bottom = secondRowUnitsHeight;
			// The distance is laid out right to left: the units end at the name label's right
			// edge, and the number ends 3 to the left of the units.
			riderDistanceDifferenceUnitsLabel.Right = riderNameLabel.Right;
			riderDistanceDifferenceLabel.Right = riderDistanceDifferenceUnitsLabel.Left - 3;
			riderDistanceDifferenceLabel.Bottom = secondRowHeight;

			riderValueLabel.Bottom = secondRowHeight;
			riderValueLabel.Left = 46;
			riderValueUnitsLabel.Bottom = secondRowUnitsHeight;
			riderValueUnitsLabel.Left = riderValueLabel.Right + 3;

			currentCareerLevelImage.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);
			// These assignments after Layout set the badge's right edge to this view's Right value
			// and center it at half the row height.
			currentCareerLevelImage.Right = Right;
			currentCareerLevelImage.CenterY = Height * 0.5f;
		}

		private void LayoutChildrenStravaRider()
		{
			// avatar
			AvatarView.Top = 4f;
			AvatarView.Left = 6f;

			// name
			riderNameLabel.CenterY = AvatarView.CenterY;
			riderNameLabel.Left = AvatarView.Right + 6;

			// time gap
			riderDistanceDifferenceLabel.CenterY = AvatarView.CenterY;
			// Only the avatar, name and time gap are positioned here; UpdateValues keeps the value
			// labels inactive for Strava rows.
			riderDistanceDifferenceLabel.Right = Right - 10;
		}
	}
}
