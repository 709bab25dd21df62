/*
 * Holds the paging and selection logic for the virtual partner list. Data reads and writes through
 * the list view's data source, so it is usable only after the view's Start has set DataSource.
 * LoadNextPage asks the owner, through LoadPageAction, for the current page number and then
 * advances it. Requests stop once LastLoadedCount falls below PageSize. Every change made through
 * this class reloads the view so that rows match Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersListViewController : ViewController
    {
        public const int PageSize = 100;

        /// <summary>
        /// Starts at PageSize so the first request goes through; this class never updates it, so
        /// the owner must set it after each page arrives.
        /// </summary>
        public int LastLoadedCount { get; set; } = PageSize;

        private VirtualPartnersListView view;

        public List<VirtualPartnerData> Data
        {
            // The cast relies on DataSource being the VirtualPartnersDataSource that the list view
            // creates in Start.
            get => ((VirtualPartnersDataSource)view.DataSource).Data;
            set => ((VirtualPartnersDataSource)view.DataSource).Data = value;
        }

        public Action<VirtualPartnerData> VirtualPartnerSelectionChanged { get; set; }
        public Action<int> LoadPageAction { get; set; }

        public UnitSystem UnitSystem { get; private set; }
        public PowerUnit PowerUnit { get; private set; }

        public bool IndicateSelected { get; set; }

        public bool UpdatedList { get; set; }
        public int CurrentPage { get; set; }

        protected override void Awake()
        {
            base.Awake();
            var userManager = IoC.Get<IUserManager>();
            UnitSystem = userManager.GetUser().UnitSystem;
            PowerUnit = userManager.GetRemoteSettings().PowerUnit;

            view = GetComponent<VirtualPartnersListView>();
        }

        public void LoadNextPage()
        {
            // For example, if the last page returned 37 entries, no further page is requested; a
            // full page of 100 lets paging continue.
            if (LastLoadedCount < PageSize) return;

            // The page number is used before it is incremented, so the first call requests page 0
            // and leaves CurrentPage at 1.
            LoadPageAction?.Invoke(CurrentPage);
            CurrentPage++;
        }

        public void ItemSelected(int section, int row)
        {
            // Only row indexes Data, since the list has a single section.
            var vp = Data[row];
            VirtualPartnerSelectionChanged?.Invoke(vp);
        }

        /// <summary>
        /// This does not mark other VPs as unselected
        /// </summary>
        public void SetItemSelected(VirtualPartnerData vp, bool selected)
        {
            // SingleOrDefault throws if two entries share an ActivityId; when nothing matches,
            // nothing changes and the view is not reloaded.
            var cachedVp = Data.SingleOrDefault(v => v.ActivityId == vp.ActivityId);
            if (cachedVp != null)
            {
                cachedVp.Selected = selected;
                view.ReloadData();
            }
        }

        public void RemoveItem(VirtualPartnerData virtualPartner)
        {
            // When no entry matches, Remove receives null, returns false, and no reload happens.
            if (Data.Remove(Data.SingleOrDefault(vp => vp.ActivityId == virtualPartner.ActivityId)))
                view.ReloadData();
        }

        public void AddItem(VirtualPartnerData virtualPartner)
        {
            Data.Add(virtualPartner);
            view.ReloadData();
        }

        public void AddItems(IEnumerable<VirtualPartnerData> virtualPartners, bool newSearch = false)
        {
            if (view.IsDestroyed()) return;
            // A new search clears old results and resets CurrentPage to 1, so the next
            // LoadNextPage requests page 1. When Data is already empty, CurrentPage is left
            // unchanged.
            if (Data.Count > 0 && newSearch)
            {
                Data.Clear();
                CurrentPage = 1;
            }

            Data.AddRange(virtualPartners);
            view.ReloadData();

            // Only a new search jumps back to the top; appended pages keep the current scroll
            // position.
            if (newSearch)
                view.ScrollToTop(false);
        }
    }
}
