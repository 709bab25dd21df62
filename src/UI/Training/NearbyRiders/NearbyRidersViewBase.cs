/*
 * Draws the nearby-riders panel: a fixed header, a column of RiderView rows and a footer, while
 * the NearbyRidersController added in Awake chooses the riders. Rows are kept per rider id in
 * activeItems. RemoveRider returns a row to a recycle stack capped at the controller's
 * DisplayLimit and destroys any beyond it; AddOrUpdateRider reuses rows from that stack before
 * creating new ones. Each add or update marks layout dirty, and LayoutChildren then stacks rows by
 * order below the header and sizes the panel to the shown count. Spectator mode changes the header
 * text, makes rows clickable, and marks the followed rider with a shared frame image instead of a
 * blue background.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.NearbyRiders
{
    public abstract class NearbyRidersViewBase : UIView
    {
        #region Properties and fields

        /// <summary>
        /// HighlightFrameName is also the lookup key in GetHighlightFrameGameObject, which searches
        /// the whole scene by this name.
        /// </summary>
        private const string HighlightFrameSprite = "Images/Backgrounds/frame";
        private const string HighlightFrameName = "highlight";
        private const int DefaultWidth = 200;
        private const int HeaderHeight = 36;
        private const int FooterHeight = 18;

        /// <summary>
        /// activeItems maps a rider id to its shown row; recycledItems holds deactivated rows
        /// waiting for reuse.
        /// </summary>
        private Dictionary<int, RiderView> activeItems = new Dictionary<int, RiderView>();
        private Stack<RiderView> recycledItems = new Stack<RiderView>();

        private UILabel headerLabel;
        private UIView headerView;
        private UIView footerView;

        protected abstract int DefaultItemDisplayLimit { get; }

        /// <summary>
        /// Rows that fit at a given UI scale; the controller adds its own extra rows on top of this
        /// in DisplayLimit.
        /// </summary>
        public abstract int GetItemDisplayLimit(float globalScale);

        public NearbyRidersController Controller { get; protected set; }

        #endregion

        #region Unity callbacks

        /// <summary>
        /// In spectator mode, each row gets a Button whose click reports view.RiderId. The id is
        /// read at click time, so a recycled row reports the rider it currently shows.
        /// </summary>
        public RiderView CreateRiderView()
        {
            var view = UIRect.Create<RiderView>(transform);
            if (Controller.SpectatorMode)
            {
                view.AddComponent<Button>().onClick.AddListener(() =>
                {
                    Controller.RiderViewClickedAction?.Invoke(view.RiderId);
                });
            }

            return view;
        }

        #endregion

        #region Public Methods

        protected override void Awake()
        {
            base.Awake();
            // On an active object, adding the controller runs its Awake right away, which looks up
            // this view and hides it; Controller is assigned only after that returns.
            Controller = AddComponent<NearbyRidersController>();
        }
        protected override void Start()
        {
            base.Start();
            // SpectatorMode is read here in Start, so it must be set before the first frame for
            // the header text to match.
            headerLabel.Text = Controller.SpectatorMode ? I18n.Training.Get("nearby") : I18n.Training.Get("nearbyYou");
        }

        protected override void Initialize()
        {
            base.Initialize();

            Width = DefaultWidth;

            headerView = UIRect.Create<UIView>(transform, nameof(headerView));
            headerView.Size = new Vector2(DefaultWidth, HeaderHeight);
            headerView.BackgroundColor = Colors.Black;
            // Only the top corners are rounded, matching the footer's bottom-only rounding so the
            // two frame the rows between them.
            headerView.CornerRadius = new Vector4(16, 16, 0, 0);
            headerLabel = LabelFactory.Create(headerView.transform, string.Empty, 16, FontTypeFace.Proportional);
            headerLabel.Color = Colors.White;

            footerView = UIRect.Create<UIView>(transform, nameof(footerView));
            footerView.Size = new Vector2(DefaultWidth, FooterHeight);
            footerView.BackgroundColor = Colors.Black50;
            footerView.CornerRadius = new Vector4(0, 0, 16, 16);
        }

        /// <summary>
        /// A row is bound with SetRiderItems only when it is first taken for a rider id; later
        /// calls just refresh order, values, badge and highlight.
        /// </summary>
        public void AddOrUpdateRider(IRouteRider rider, int order, double distanceDifference, double value,
            SydenorAttribute valueAttribute, bool followedRider, bool groupRideLeader, CareerBadgeData careerBadge)
        {
            RiderView riderView;
            if (!activeItems.TryGetValue(rider.Id, out riderView))
            {
                if (recycledItems.Count > 0)
                {
                    riderView = recycledItems.Pop();
                    riderView.Active = true;
                }
                else
                {
                    riderView = CreateRiderView();
                }

                riderView.SetRiderItems(rider, groupRideLeader);
                activeItems.Add(rider.Id, riderView);
            }

            if (followedRider)
            {
                // Moving the followed row to the last sibling makes it draw over overlapping
                // sibling rows.
                riderView.SetAsLastSibling();
            }

            riderView.UpdateOrder(order);
            riderView.UpdateValues(rider, distanceDifference, value, valueAttribute, Controller.UnitSystem,
                Controller.PowerUnit, followedRider, groupRideLeader);
            riderView.SetLevelBadge(careerBadge);

            if (followedRider)
            {
                HighlightFollowedRider(riderView);
                if (Controller.OnlineRaceMode)
                {
                    SetFollowedRiderRank(rider.Id, riderView);
                }
            }
            else
            {
                // Non-followed rows always show the avatar and hide the rank label; StravaRider
                // rows also get their own background colour.
                if (rider is StravaRider)
                {
                    riderView.BackgroundColor = Colors.Strava;
                    riderView.AvatarView.Active = true;
                    riderView.RiderRankLabel.Active = false;
                }
                else
                {
                    riderView.AvatarView.Active = true;
                    riderView.RiderRankLabel.Active = false;
                }
            }

            // Marks layout dirty so LayoutChildren repositions rows by their new order.
            NeedsLayoutChildren = true;
        }

        public void RemoveRider(int id)
        {
            RiderView riderView;
            if (activeItems.TryGetValue(id, out riderView))
            {
                activeItems.Remove(id);
                // Keeps at most DisplayLimit idle rows. With limit 9 and 9 already pooled, a tenth
                // removed row is destroyed, along with any frame parented under it.
                if (recycledItems.Count < Controller.DisplayLimit)
                {
                    // Drop the frame before pooling, so a reused row does not carry the old
                    // followed rider's highlight.
                    RemoveViewHighlight(riderView);
                    riderView.Active = false;
                    recycledItems.Push(riderView);
                }
                else
                {
                    Destroy(riderView.gameObject);
                }
            }
        }

        private void SetFollowedRiderRank(int riderId, RiderView view)
        {
            // With no rank function set, the result is null and the rank label is left unchanged.
            var rank = Controller.GetOnlineRaceRiderRankFunc?.Invoke(riderId, -1, GenderFilter.All);
            if (rank.HasValue)
            {
                view.UpdateRank(rank.Value);
            }
        }

        /// <summary>
        /// In spectator mode, one shared frame is created once, sized to the row and centred. On
        /// each call it is then recoloured to the avatar background and moved under the current
        /// row. Outside spectator mode, the row background turns blue instead.
        /// </summary>
        private void HighlightFollowedRider(RiderView view)
        {
            if (Controller.SpectatorMode)
            {
                var frameGameObject = GetHighlightFrameGameObject();
                var frame = frameGameObject == null ? UIRect.Create<UIImage>(view.transform, HighlightFrameName) : frameGameObject.GetComponent<UIImage>();
                if (frameGameObject == null)
                {
                    frame.Size = view.Size;
                    frame.Sprite = Resources.Load<Sprite>(HighlightFrameSprite);
                    frame.Layout(0.5f, 0.5f, 0.5f, 0.5f);
                }

                frame.Color = view.AvatarView.BackgroundColor;
                frame.Parent = view.transform;
            }
            else
            {
                view.BackgroundColor = Colors.Blue;
            }
        }

        private void RemoveViewHighlight(RiderView riderView)
        {
            if (!Controller.SpectatorMode)
            {
                return;
            }

            var frame = GetHighlightFrameGameObject();
            if (frame == null)
            {
                return;
            }

            // The frame is destroyed only when it sits under the row being pooled, so removing
            // another rider keeps the followed highlight.
            if (riderView.transform.Equals(frame.transform.parent.transform))
            {
                Destroy(frame);
            }
        }

        public GameObject GetHighlightFrameGameObject()
        {
            // GameObject.Find returns an active object with exactly this name from anywhere in the
            // scene, or null.
            return GameObject.Find(HighlightFrameName);
        }

        public void Hide()
        {
            Active = false;
        }

        public void Show()
        {
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            int itemLimit = Controller.DisplayLimit;

            // Panel height counts at most DisplayLimit rows: header 36 + min(limit, rows) x row
            // height + footer 18.
            var menuHeight = Mathf.Min(itemLimit, activeItems.Count) * RiderView.DefaultHeight;

            Height = HeaderHeight + menuHeight + FooterHeight;

            headerLabel.Size = headerView.Size;
            headerLabel.Layout();

            var pos = new Vector2(headerView.Position.x, headerView.Position.y + HeaderHeight);

            foreach (var riderView in activeItems.Values)
            {
                var order = riderView.Order;
                // Only rows with order -1 through limit+1 are placed; any others keep their last
                // position and scale.
                if (order >= -1 && order <= itemLimit + 1)
                {
                    // Rows at or past the limit sit below the window with y scale
                    // 1-(order-limit+1). With limit 9, order 9 gives 0, so such rows collapse to
                    // nothing.
                    if (order > itemLimit - 1)
                    {
                        riderView.Position = pos + new Vector2(0, RiderView.DefaultHeight * order);
                        riderView.Scale = new Vector3(1f, Mathf.Max(1 - (order - itemLimit + 1), 0f), 1f);
                    }
                    else if (order >= 0)
                    {
                        riderView.Position = pos + new Vector2(0, RiderView.DefaultHeight * order);
                        riderView.Scale = Vector3.one;
                    }
                    else
                    {
                        riderView.Position = pos + new Vector2(0, 0);
                        // Order -1 sits at the top row position with scale max(order + 1, 0),
                        // which is 0 for -1.
                        riderView.Scale = new Vector3(1f, Mathf.Max(order + 1, 0f), 1f);
                    }
                }
            }

            // The footer goes right below the last counted row, at x 0.
            footerView.Position = new Vector2(0, pos.y + menuHeight);
        }

        #endregion
    }
}
