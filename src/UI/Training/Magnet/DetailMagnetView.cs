/*
 * Draws a horizontal gap strip for a group ride. The leader icon stays fixed at x 128 on a black
 * foreground bar, and the main rider's icon slides left when behind and right when ahead. Other
 * riders are sorted into up to ten distance slices, and each slice is shown by a pooled gray pin
 * whose opacity grows with its rider count. UpdateMainRider and UpdateOtherRiders share one x
 * scale, driven by MaxGapSeconds: 20 to 128 for behind and 128 to 180 for ahead.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Formatters;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public class DetailMagnetView : MagnetViewBase
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 60;
        private const int ForegroundHeight = 40;
        private const int LeaderIconSize = 24;
        private const int RiderIconSize = 20;
        private const int MaxDisplayedGroups = 10;
        private const float DefaultMaxGapSeconds = 20;
        private const string LeaderIcon = "Images/Icons/icon-leader";
        private const string RiderIcon = "Images/Icons/icon-cyclist";

        /// <summary>
        /// Group i describes distance slice i from CreateOrUpdateGroups. groupPins is a pool that
        /// outlives the groups: freed pins are hidden and reused, not destroyed.
        /// </summary>
        private readonly List<Group> groups = new List<Group>();
        private readonly List<GroupPin> groupPins = new List<GroupPin>();
        private UIImage leaderImage;
        private UIImage mainRiderImage;
        private UILabel riderGapLabel;
        private UILabel riderSavingLabel;
        /// <summary>
        /// Holds the last nonzero leader distance passed to UpdateOtherRiders, so calls that pass
        /// leaderDistance 0 reuse it.
        /// </summary>
        private double leaderRouteDistance;

        /// <summary>
        /// This gap in seconds maps to the ends of the strip, and larger gaps are clamped there.
        /// The same value also sizes the distance window used for other riders.
        /// </summary>
        public float MaxGapSeconds { get; set; } = DefaultMaxGapSeconds;
        protected UIView foregroundView;

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16f);

            foregroundView = UIRect.Create<UIView>(transform);
            foregroundView.name = "foregroundView";
            foregroundView.BackgroundColor = Colors.Black;
            foregroundView.SetCornerRadius(16f);

            leaderImage = UIRect.Create<UIImage>(foregroundView.transform, "leaderImage");
            leaderImage.Sprite = Resources.Load<Sprite>(LeaderIcon);
            leaderImage.Size = new Vector2(LeaderIconSize, LeaderIconSize);

            mainRiderImage = UIRect.Create<UIImage>(foregroundView.transform, "mainRiderImage");
            mainRiderImage.Sprite = Resources.Load<Sprite>(RiderIcon);
            mainRiderImage.Size = new Vector2(DefaultMaxGapSeconds, DefaultMaxGapSeconds);
            mainRiderImage.Color = Colors.White;

            riderGapLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderGapLabel.Size = new Vector2(ViewWidth / 2f, 14);
            riderGapLabel.Alignment = TextAnchor.LowerLeft;

            riderSavingLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderSavingLabel.Color = Colors.Yellow;
            riderSavingLabel.Size = new Vector2(60f, 14);
            riderSavingLabel.Alignment = TextAnchor.LowerRight;

            // The overlay is created in base.Initialize, so this must run after it. Making it the
            // last sibling draws it above the foreground and both labels.
            leaderDisconnectedOverlay.SetAsLastSibling();

            // Within the foreground the leader is drawn last, so it sits above the main rider and
            // above every pin, which GetOrCreatePin places first.
            leaderImage.SetAsLastSibling();
        }

        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            PositionMainRider(gapSeconds);
            // Shows the absolute gap with the behind word for positive gaps and the ahead word for
            // zero or negative ones.
            riderGapLabel.Text =
                $"{TimeFormatter.Format(System.Math.Abs(gapSeconds), TimeFormat.Style15)} {(gapSeconds > 0 ? I18n.Training.Get("magnetViewBehind") : I18n.Training.Get("magnetViewAhead"))}";
            // Savings are rounded to whole numbers, so 12.6 shows as 13 %.
            riderSavingLabel.Text = $"{savings:0} %";
        }

        public override void ShowLeaderDisconnectedOverlay(bool show)
        {
            base.ShowLeaderDisconnectedOverlay(show);
            // The foreground bar with all its icons is hidden while the overlay shows and shown
            // again when the overlay hides.
            foregroundView.Active = !show;
        }

        private void PositionMainRider(double lossInSeconds)
        {
            mainRiderImage.Layout(0, .5f, .5f, .5f, GetMainRiderPosition(lossInSeconds));
        }

        /// <summary>
        /// Maps gap seconds to an x offset. Positive (behind) gaps run from 128 at 0 down to 20 at
        /// MaxGapSeconds, and ahead gaps run from 128 up to 180. With MaxGapSeconds 20, a gap of 10
        /// gives 128 - 5.4 * 10 = 74, a gap of -10 gives 128 + 2.6 * 10 = 154, and a gap of 35 is
        /// clamped to 20 and gives 20.
        /// </summary>
        private float GetMainRiderPosition(double gapSeconds)
        {
            if (gapSeconds > 0)
            {
                if (gapSeconds > MaxGapSeconds) gapSeconds = MaxGapSeconds;

                return 128f - 108f / MaxGapSeconds * (float)gapSeconds;
            }

            if (gapSeconds < -MaxGapSeconds) gapSeconds = -MaxGapSeconds;

            return 128f + 52f / MaxGapSeconds * (float)-gapSeconds;
        }

        /// <summary>
        /// Places the other riders on the main rider's scale by turning the main rider's time gap
        /// into a distance window around the leader.
        /// </summary>
        public void UpdateOtherRiders(List<IRouteRider> groupRideRiders, double mainRiderGapSeconds, double mainRiderDistance, double leaderDistance = 0)
        {
            if (groupRideRiders.Count == 0)
            {
                // With no riders, every group pin is destroyed, not just hidden.
                ClearGroups();
                return;
            }

            // A leaderDistance of 0 keeps the previously stored leader distance.
            if (leaderDistance != 0)
            {
                leaderRouteDistance = leaderDistance;
            }

            // Converts the main rider's gap to metres per second and scales it to MaxGapSeconds.
            // Leader at 1000 m, main rider at 900 m, gap 10 s and MaxGapSeconds 20 give 100 / 10 *
            // 20 = 200 m, so the window runs from 800 to 1200 m.
            var headWindowMeters = (leaderRouteDistance - mainRiderDistance) / mainRiderGapSeconds *
                      MaxGapSeconds;

            // A zero gap divides by zero and yields NaN or infinity. In that case nothing is
            // updated for this call.
            if (double.IsNaN(headWindowMeters) || double.IsInfinity(headWindowMeters))
            {
                return;
            }

            var minDistance = leaderRouteDistance - headWindowMeters;
            var maxDistance = leaderRouteDistance + headWindowMeters;

            // Riders lying exactly on either window edge are dropped by the strict comparisons.
            groupRideRiders = groupRideRiders
                .OrderBy(r => r.RouteDistance)
                .Where(r => r.RouteDistance > minDistance && r.RouteDistance < maxDistance)
                .ToList();

            CreateOrUpdateGroups(groupRideRiders, minDistance, maxDistance);

            if (groups.Count == 0)
            {
                return;
            }

            // Opacity runs linearly from 0.7 for the smallest group to 1 for the biggest. With
            // sizes 1, 3 and 5, the group of 3 gets 0.7 + 2 / 4 * 0.3 = 0.85. When all sizes are
            // equal, the formula would divide by zero, so the alpha 1 branch handles it.
            var smallestGroupSize = groups.Where(g => g.Size > 0).Min(g => g.Size);
            var biggestGroupSize = groups.Max(g => g.Size);

            foreach (var g in groups)
            {
                if (biggestGroupSize == smallestGroupSize)
                {
                    g.Pin.Alpha = 1;
                }
                else
                {
                    g.Pin.Alpha = 0.7f + (g.Size - smallestGroupSize) / (float)(biggestGroupSize - smallestGroupSize) * 0.3f;
                }

                // Groups behind the leader map minDistance to 20 and the leader to 128, matching
                // GetMainRiderPosition. With the 200 m window above, a group at 900 m lands at 100
                // / 200 * 108 + 20 = 74, the same x as the main rider 10 s behind.
                if (g.RouteDistance < leaderRouteDistance)
                {
                    g.Pin.Layout(0f, 0.5f, 0.5f, .5f, (float)((g.RouteDistance - minDistance) / headWindowMeters * 108d + 20));
                }
                else
                {
                    // Groups at or ahead of the leader map the leader to 128 and maxDistance to
                    // 180.
                    g.Pin.Layout(0f, 0.5f, .5f, .5f, (float)((g.RouteDistance - leaderRouteDistance) / headWindowMeters * 52 + 128));
                }
            }
        }

        /// <summary>
        /// Splits the window into ten slices, walking down from maxDistance. The first three slices
        /// are each two tenths of the range wide and the other seven 0.57 tenths each. With an 800
        /// to 1200 m window, one tenth is 40 m, so slices 0 to 2 cover 1120 to 1200, 1040 to 1120
        /// and 960 to 1040, and each later slice is 22.8 m wide.
        /// </summary>
        private void CreateOrUpdateGroups(List<IRouteRider> groupRideRiders, double minDistance, double maxDistance)
        {
            List<Group> toRemove = new List<Group>();
            var oneGroupDistance = (maxDistance - minDistance) / MaxDisplayedGroups;
            for (var i = 0; i < MaxDisplayedGroups; i++)
            {
                var groupMaxDistance = maxDistance;
                // maxDistance is a local copy that moves down after each slice, so it marks the
                // top of the next one. A rider exactly on a slice boundary falls into neither
                // slice.
                var groupMinDistance = maxDistance - (i < 3 ? 2 : 0.57) * oneGroupDistance;
                maxDistance -= (i < 3 ? 2 : 0.57) * oneGroupDistance;

                var inGroup = groupRideRiders.Where(r => r.RouteDistance > groupMinDistance && r.RouteDistance < groupMaxDistance).ToList();

                // For an empty slice, the pin is freed back to the pool and the group is removed
                // only after the loop, so the list is not changed while it is indexed by i.
                if (inGroup.Count == 0)
                {
                    if (i + 1 <= groups.Count && groups[i].Pin != null)
                    {
                        FreePin(groups[i].Pin);
                        toRemove.Add(groups[i]);
                    }

                    continue;
                }

                // Slice i reuses groups[i] when the list is long enough; otherwise a new group is
                // appended. The pin is looked up by the slice number i.
                var group = groups.Count >= i + 1 ? groups[i] : CreateGroup();
                group.Pin = GetOrCreatePin(i);
                group.Size = inGroup.Count;
                // The group is placed at the mean distance of its riders.
                group.RouteDistance = inGroup.Average(r => r.RouteDistance);
            }

            toRemove.ForEach(r => groups.Remove(r));
            toRemove.Clear();
        }

        /// <summary>
        /// Returns the pin already tagged with this slice number, or else reassigns the first free
        /// pin, or else creates a new gray rider pin. SingleOrDefault throws if two pins share an
        /// id, so each id must stay on at most one pin.
        /// </summary>
        private GroupPin GetOrCreatePin(int groupId)
        {
            var foundPin = groupPins.SingleOrDefault(p => p.GroupId == groupId);

            if (foundPin != null) return foundPin;

            foundPin = groupPins.FirstOrDefault(p => p.FreeToUse);

            if (foundPin != null)
            {
                foundPin.GroupId = groupId;
                return foundPin;
            }

            foundPin = UIRect.Create<GroupPin>(foregroundView.transform);
            foundPin.Size = new Vector2(DefaultMaxGapSeconds, DefaultMaxGapSeconds);
            foundPin.Sprite = Resources.Load<Sprite>(RiderIcon);
            foundPin.Color = Colors.Gray;
            foundPin.GroupId = groupId;
            // Making new pins the first sibling draws them beneath the leader and main rider
            // icons.
            foundPin.SetAsFirstSibling();
            groupPins.Add(foundPin);
            return foundPin;
        }

        /// <summary>
        /// Sets the id to -1, which through GroupPin.GroupId hides the pin and marks it free for
        /// GetOrCreatePin. The pin stays in the pool.
        /// </summary>
        private void FreePin(GroupPin pin)
        {
            var index = groupPins.IndexOf(pin);
            if (index >= 0)
            {
                groupPins[index].GroupId = -1;
            }
        }

        private Group CreateGroup()
        {
            var g = new Group();
            groups.Add(g);
            return g;
        }

        /// <summary>
        /// Unlike FreePin, this removes the groups' pins from the pool and destroys their game
        /// objects. Pins that were already freed stay pooled.
        /// </summary>
        private void ClearGroups()
        {
            foreach (var g in groups)
            {
                groupPins.Remove(g.Pin);
                Destroy(g.Pin.gameObject);
            }

            groups.Clear();
        }

        /// <summary>
        /// The foreground bar is 200 by 40 and anchored at the bottom center, leaving a 20-unit
        /// band above it for the two labels. The main rider starts at x 20 until UpdateMainRider
        /// moves it.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            foregroundView.Size =  new Vector2(ViewWidth, ForegroundHeight);
            foregroundView.Layout(.5f, 0f, 0.5f, 0f);
            leaderImage.Layout(0, .5f, .5f, .5f, 128f);
            mainRiderImage.Layout(0, .5f, .5f, .5f, 20);
            riderGapLabel.Layout(0f, 1, 0f, 1, 15f, bottom: 5);
            riderSavingLabel.Layout(1f, 1f, 1f, 1f, 0f, 0f, 15f, 5f);
        }
    }

    /// <summary>
    /// Result for one distance slice: Size counts its riders and RouteDistance is their mean
    /// distance.
    /// </summary>
    public class Group
    {
        public int Size { get; set; }

        public double RouteDistance { get; set; }
        public GroupPin Pin { get; set; }
    }

    /// <summary>
    /// A pooled rider pin whose group id also sets its visibility: a negative id hides it and makes
    /// it free to reuse.
    /// </summary>
    public class GroupPin : UIImage
    {
        private int groupId = -1;
        public bool FreeToUse => GroupId < 0;

        public int GroupId
        {
            get => groupId;
            set
            {
                groupId = value;
                Active = groupId >= 0;
            }
        }
    }
}
