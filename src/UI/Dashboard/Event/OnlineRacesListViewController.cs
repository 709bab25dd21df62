/*
 * Controller on the same object as OnlineRacesListView. Data reads and writes the list held by the
 * view's EventsDataSource, and every write reloads the view. AddItem and RemoveItem change the
 * list and then reassign it to force that reload. Selecting a row forwards its event and redraws
 * the visible rows so the highlight moves.
 */
using System.Collections.Generic;
using PeldaRia.UI.Controller;
using System;
using Sydenor.Backend.Event;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesListViewController : ViewController
    {
        public List<EventData> Data
        {
            // The view's data source has to be an EventsDataSource, or this cast throws.
            get { return ((EventsDataSource)view.DataSource).Data; }
            set
            {
                ((EventsDataSource)view.DataSource).Data = value;
                view.ReloadData();
            }
        }

        public Action<EventData> OnlineRaceSelectionChanged { get; set; }

        private OnlineRacesListView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<OnlineRacesListView>();

            // The section argument is ignored and the row indexes Data directly, matching the data
            // source's single section.
            view.OnItemSelected.AddListener((h, r) =>
            {
                EventData data = Data[r];
                OnlineRaceSelectionChanged?.Invoke(data);
                view.UpdateVisibleItems();
            });
        }

        public void AddItem(EventData onlineRace)
        {
            Data.Add(onlineRace);
            // Reassigning the same list runs the setter, which reloads the view.
            Data = Data;
        }

        public void RemoveItem(EventData onlineRace)
        {
            // Removes the first matching entry; if none matches the list is unchanged, but the
            // view still reloads.
            Data.Remove(onlineRace);
            Data = Data;
        }
    }
}
