/*
 * List view of riders. It owns a RidersListDataSource and exposes hooks that the data source and
 * the view's owner use: a followed rider id, rank, gender filter and screen scale functions, and a
 * click callback.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListView : UIListView
    {
        public int FollowedRiderId { get; set; } = -1;

        public Func<int, int, GenderFilter, int> GetRiderRankFunc { get; set; }

        public Action<int> RiderClickedAction { get; set; }

        public Func<GenderFilter> GetGenderFilterFunc { get; set; }

        public Func<float> GetScreenScaleFunc { get; set; }
        
        protected override void Awake()
        {
            base.Awake();

            // The data source is created in Awake, and the current user's unit system is captured
            // once at that point.
            DataSource = new RidersListDataSource(IoC.Get<IUserManager>().GetUser().UnitSystem, this);
        }

        protected override void Initialize()
        {
            base.Initialize();
            OnItemSelected.AddListener(ItemSelected);

            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        public int GetRiderRank(int riderId, int userId)
        {
            // Ranks use the gender filter when a filter function is set, and All otherwise. With
            // no rank function, every rider gets 0.
            return GetRiderRankFunc?.Invoke(riderId, userId, GetGenderFilterFunc != null ? GetGenderFilterFunc() : GenderFilter.All) ?? 0;
        }

        private void ItemSelected(int section, int row)
        {
            var wrapper = (DataSource as RidersListDataSource)?.Data[row];
            // Clicks reach RiderClickedAction only for rows with a rider id of 0 or more and a
            // finish time still at double.MinValue.
            if (wrapper is {RiderId: >= 0, FinishTime: double.MinValue})
            {
                RiderClickedAction?.Invoke(wrapper.RiderId);
            }
        }

        protected override void OnDestroy()
        {
            OnItemSelected.RemoveListener(ItemSelected);
        }
    }
}
