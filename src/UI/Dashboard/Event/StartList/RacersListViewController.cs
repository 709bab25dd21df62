/*
 * Fills the attached RacersListView with riders. SetItems installs a new RacersDataSource built
 * from GroupRideLeaderId and IsExternal, so those must be set before calling it, then reloads and
 * requests a reselection.
 */
using System.Collections.Generic;
using Sydenor.Backend.Event;
using Sydenor.UI.Dashboard.Event.StartList;

using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class RacersListViewController : ViewController
    {
        public int GroupRideLeaderId { get; set; } = -1;
        public const int PageSize = 10;

        public bool IsExternal { get; set; }

        private RacersListView view;

        public List<EventRiderData> Data
        {
            get => ((RacersDataSource)view.DataSource).Data;
            set => ((RacersDataSource)view.DataSource).Data = value;
        }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<RacersListView>();
        }

        public void SetItems(IEnumerable<EventRiderData> racers)
        {
            view.DataSource = new RacersDataSource(GroupRideLeaderId, IsExternal);
            Data.Clear();
            Data.AddRange(racers);
            view.ReloadData();
            // The reselect itself is deferred to the view's Update.
            view.NeedReselectLastItem = true;
        }
    }
}
