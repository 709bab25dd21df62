/*
 * Decides which riders from a RidersUpdateResolver appear in the nearby-riders panel, and feeds
 * them to the NearbyRidersViewBase on the same GameObject. UpdateList first filters the resolver's
 * sorted riders. It hides the panel unless the followed rider is among at least two riders.
 * GetOffset then picks a window of DisplayLimit riders around the followed one,
 * UpdateListOfVisibleRiders splits riders into shown rows and removed ones, and
 * CheckGroupRideLeaderVisibility may swap the group leader into an edge slot. The three list
 * fields are shared scratch state for these steps, so they must run in that order within one call.
 * SetUpdateResolver must come before UpdateList, since the resolver is read without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersController : ViewController
    {
        #region Fields

        /// <summary>
        /// Scratch lists rebuilt on each UpdateList call. ridersTmp holds the listed, unfinished
        /// riders in resolver order. toUpdateTmp and orderTmp are parallel, so toUpdateTmp[i] is
        /// drawn at row orderTmp[i].
        /// </summary>
        private List<IRouteRider> ridersTmp = new List<IRouteRider>();
        private List<IRouteRider> toUpdateTmp = new List<IRouteRider>();
        private List<int> orderTmp = new List<int>();
        private IUserManager userManager;
        /// <summary>
        /// Set only by SetVisibility. UpdateList shows the panel only while this is true, and still
        /// hides it when there is nothing to compare.
        /// </summary>
        private bool visibility;
        private RidersUpdateResolver updateResolver;
        /// <summary>
        /// Indexed by IRider.CareerLevelIndex in GetCareerBadgeForRider. It is an empty list when
        /// no CareerManager resolves, so every rider then gets a null badge.
        /// </summary>
        private IReadOnlyList<CareerLevelData> careerLevels;

        protected NearbyRidersViewBase view;

        #endregion

        #region Properties

        private UserSettingsDataRemote settingsRemote => userManager.GetRemoteSettings();
        private UserSettingsDataLocal settingsLocal => userManager.GetLocalSettings();

        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;
        public bool SpectatorMode { get; set; }
        public bool OnlineRaceMode { get; set; }

        public Action<int> RiderViewClickedAction { get; set; }

        public Func<int, int, GenderFilter, int> GetOnlineRaceRiderRankFunc { get; set; }

        public PowerUnit PowerUnit => settingsRemote.PowerUnit;

        #endregion

        #region Unity callbacks

        protected override void Awake()
        {
            base.Awake();

            // The view must be on the same GameObject; NearbyRidersViewBase adds this controller
            // in its own Awake, so the lookup finds the view that created it.
            view = GetComponent<NearbyRidersViewBase>();
            userManager = IoC.Get<IUserManager>();
            var careerManager = IoC.Get<CareerManager>();
            careerLevels = careerManager?.GetCareerLevels() ?? new List<CareerLevelData>();
            // Start hidden; only UpdateList, with a present followed rider and visibility set,
            // shows it.
            view.Hide();

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe so the resolver no longer calls into this destroyed component.
            if (updateResolver != null)
            {
                updateResolver.RiderRemoved -= UpdateResolver_RiderRemoved;
            }
        }

        #endregion

        #region Public Methods

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
            // From here on, a rider dropped by the resolver is also removed from the view.
            updateResolver.RiderRemoved += UpdateResolver_RiderRemoved;
        }

        /// <summary>
        /// Destroys the spectator highlight frame, found by name, so the next AddOrUpdateRider for
        /// the new followed rider creates a fresh one under that rider's row.
        /// </summary>
        public void FollowedRiderChanged()
        {
            var frameGameObject = view.GetHighlightFrameGameObject();
            if (frameGameObject != null)
            {
                Destroy(frameGameObject);
            }
        }

        /// <summary>
        /// Rows the panel can show: the view's limit for the current UI scale, plus 2 extra rows
        /// outside spectator mode when altitude detail is off. Example: desktop at scale 1.0 gives
        /// 9, or 11 when not spectating and altitude detail is off.
        /// </summary>
        public int DisplayLimit => view.GetItemDisplayLimit(settingsLocal.UIScale) + (SpectatorMode || settingsRemote.ShowAltitudeDetail ? 0 : 2);


        public void UpdateList(int followedRiderId, int groupLeaderUserId)
        {
            // find all non-finished riders in update resolver riders (to create ordered list)
            ridersTmp.Clear();
            // Riders at the finish or flagged as hidden are removed from the view right away and
            // left out of every later step.
            foreach (var rider in updateResolver.SortedRiders)
            {
                if (rider.IsAtFinish || rider.HiddenInRiderListViews)
                {
                    RemoveRider(rider.Id);
                }
                else
                {
                    ridersTmp.Add(rider);
                }
            }

            // With a single rider, or with no followed rider in the list, the panel is hidden and
            // no rows change.
            if (ridersTmp.Count == 1 || ridersTmp.All(r => r.Id != followedRiderId))
            {
                view.Hide();
                return;
            }

            if (visibility)
            {
                view.Show();
            }
            else
            {
                view.Hide();
            }

            var mainRiderIndex = ridersTmp.FindIndex(r => r.Id == followedRiderId);

            if (mainRiderIndex == -1)
            {
                return;
            }

            var mainRider = ridersTmp[mainRiderIndex];

            UpdateListOfVisibleRiders(GetOffset(mainRiderIndex));

            // Must run after the window is built, because it edits toUpdateTmp in place.
            CheckGroupRideLeaderVisibility(groupLeaderUserId, mainRider);

            for (int i = 0; i < toUpdateTmp.Count; i++)
            {
                IRouteRider rider = toUpdateTmp[i];

                var order = orderTmp[i];

                var careerBadgeData = GetCareerBadgeForRider(rider);

                // The distance is positive for riders behind the followed rider: followed at 1500
                // and rider at 1450 gives 50, while a rider ahead gives a negative value.
                view.AddOrUpdateRider(
                    rider,
                    order,
                    mainRider.RouteDistance - rider.RouteDistance,
                    GetPowerValue(rider),
                    SydenorAttribute.Power,
                    rider.Id == followedRiderId,
                    rider.UserId == groupLeaderUserId,
                    careerBadgeData
                );
            }
        }

        /// <summary>
        /// Returns null when the rider's level index is negative or past the loaded levels, which
        /// includes every index when the list is empty.
        /// </summary>
        private CareerBadgeData GetCareerBadgeForRider(IRider rider)
        {
            var index = rider.CareerLevelIndex;
            if (index < 0 || index >= careerLevels.Count)
            {
                return null;
            }

            return careerLevels[index].BadgeData;
        }

        /// <summary>
        /// Returns the ridersTmp index of the first shown row, so row = index - offset. With
        /// DisplayLimit 9 (middle 4, evenRest 1) and 20 riders: followed at 10 gives 10-4-1 = 5,
        /// rows for indices 5..13. Followed at 2 has beforeItems &lt;= 4, so the offset is 0.
        /// Followed at 17 has afterItems 3 &lt;= 4, so 17-4-1-1 = 11, the last nine riders. With no
        /// more riders than DisplayLimit, the offset stays 0.
        /// </summary>
        private int GetOffset(int mainRiderIndex)
        {
            int offset = 0;

            if (ridersTmp.Count > DisplayLimit)
            {
                int middle = DisplayLimit / 2;
                int beforeItems = mainRiderIndex;
                int afterItems = ridersTmp.Count - mainRiderIndex;
                int evenRest = DisplayLimit % 2;

                if ((beforeItems > middle) && afterItems >= middle)
                {
                    offset = mainRiderIndex - middle - evenRest;
                }
                else if (beforeItems <= middle)
                {
                    offset = mainRiderIndex - beforeItems;
                }
                else if (afterItems <= middle)
                {
                    offset = mainRiderIndex - middle - (middle - afterItems) - evenRest;
                }
            }

            return offset;
        }

        /// <summary>
        /// Riders whose row falls outside 0..DisplayLimit-1 are removed from the view; the rest go
        /// to toUpdateTmp and orderTmp at the same index. Example: offset 5 and limit 9 keep
        /// indices 5..13 as rows 0..8.
        /// </summary>
        private void UpdateListOfVisibleRiders(int offset)
        {
            toUpdateTmp.Clear();
            orderTmp.Clear();
            for (int i = 0; i < ridersTmp.Count; i++)
            {
                var rider = ridersTmp[i];
                var order = i - offset;


                if (order < 0 || order + 1 > DisplayLimit)
                {
                    view.RemoveRider(rider.Id);
                }
                else
                {
                    toUpdateTmp.Add(rider);
                    orderTmp.Add(order);
                }
            }
            return;
        }

        /// <summary>
        /// A negative leader id means nothing changes. If the leader is in ridersTmp but outside
        /// the window, it replaces the first shown rider when ahead of the followed rider, or the
        /// last when behind. It takes over that slot's row in orderTmp, and the displaced rider's
        /// view is removed.
        /// </summary>
        private void CheckGroupRideLeaderVisibility(int groupLeaderUserId, IRouteRider followedRider)
        {
            if (groupLeaderUserId < 0)
            {
                return;
            }

            var groupIsInvisible = !toUpdateTmp.Any(r => r.UserId == groupLeaderUserId);

            if (groupIsInvisible)
            {
                var groupLeader = ridersTmp.FirstOrDefault(r => r.UserId == groupLeaderUserId);

                if (groupLeader == null)
                {
                    return;
                }

                // Ahead means a larger RouteDistance, so the leader lands on the top shown row;
                // behind puts it on the bottom row.
                var placeholdeRider = groupLeader.RouteDistance > followedRider.RouteDistance ? toUpdateTmp.First() : toUpdateTmp.Last();
                view.RemoveRider(placeholdeRider.Id);
                int index = toUpdateTmp.IndexOf(placeholdeRider);
                toUpdateTmp[index] = groupLeader;
            }
        }

        private void UpdateResolver_RiderRemoved(int riderId)
        {
            RemoveRider(riderId);
        }

        private void RemoveRider(int riderId)
        {
            view.RemoveRider(riderId);
        }

        /// <summary>
        /// Converts raw power to the user's PowerUnit: 250 W at 70 kg is about 3.57 W/kg, and 250 W
        /// with an FTP of 200 gives 125, a percentage of FTP. Other units return watts.
        /// </summary>
        private double GetPowerValue(IRouteRider rider)
        {
            var power = rider.GetCurrentValue(SydenorAttribute.Power);

            switch (PowerUnit)
            {
                case PowerUnit.WattPerKg: return power / rider.Weight;
                case PowerUnit.Ftp: return power / rider.Ftp * 100f;

                default: return power;
            }
        }

        public void SetVisibility(bool visibility)
        {
            this.visibility = visibility;
        }

        #endregion
    }
}
