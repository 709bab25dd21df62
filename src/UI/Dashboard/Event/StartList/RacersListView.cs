/*
 * List view of start-list riders that keeps one rider selected across reloads. Awake attaches the
 * RacersListViewController, which fills the data. Selection goes through OnItemSelected to
 * UpdateSelection, which remembers the chosen rider's user id. When the reselect flag is set after
 * new data, Update calls ReselectLastItem, which picks that rider again if visible and otherwise
 * the first visible row.
 */
using PeldaRia.UI.ListView;
using UnityEngine.Events;
using Sydenor.UI.Factories;
using System;
using Sydenor.Backend.Event;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class RacersListView : UIListView
    {
        /// <summary>
        /// User id of the selected rider, -1 for none.
        /// </summary>
        private int selectedItemUserId = -1;
        public Action<EventRiderData> RacerSelected { get; set; }

        public RacersListViewController Controller { get; private set; }

        public bool NeedReselectLastItem { get; set; }

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<RacersListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            AllowsMultipleSelection = false;
            OnItemSelected.AddListener(UpdateSelection);
            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        public void SetSelectedItem(RacersListItemView listViewItem)
        {
            var path = GetPath(listViewItem);
            OnItemSelected.Invoke(path.section, path.row);
        }

        /// <summary>
        /// Only visible items are searched, so a remembered rider who is out of view loses the
        /// selection to the first visible row; with no visible rows nothing changes.
        /// </summary>
        public void ReselectLastItem()
        {
            if (selectedItemUserId > -1)
            {
                foreach (RacersListItemView listItemView in VisibleItems)
                {
                    if (listItemView.Data.UserId == selectedItemUserId)
                    {
                        SetSelectedItem(listItemView);
                        return;
                    }
                }
            }
            if(VisibleItems.Length>0)
            {
                SetSelectedItem(((RacersListItemView)VisibleItems[0]));
            }
        }

        protected override void Update()
        {
            base.Update();

            // Done in Update, and the flag is cleared afterwards so each request reselects only
            // once.
            if (NeedReselectLastItem)
            {
                ReselectLastItem();
                NeedReselectLastItem = false;
            }
        }

        private void UpdateSelection(int section, int row)
        {
            var path = new ListViewPath(section, row);

            SelectItem(path);

            // exposing state to "Selected" property of each item
            foreach (RacersListItemView item in VisibleItems)
            {
                item.Selected = false;
            }
            foreach (var selectedPath in SelectedPaths)
            {
                ((RacersListItemView)GetVisibleItem(selectedPath)).Selected = true;
            }

            var itemView = GetVisibleItem(path) as RacersListItemView;

            selectedItemUserId = itemView.Data.UserId;
        }
    }
}
