/*
 * Supplies the rows of a one-section list of virtual partners from the public Data list. It reuses
 * a VirtualPartnerView that the list view has recycled under one shared key and creates a new one
 * only when none is available. A row's look depends on whether the partner is marked selected and
 * selection highlighting is switched on; otherwise rows get alternating striped backgrounds. The
 * power column shows average watts per kilogram or the user's FTP, chosen by the power unit given
 * to the constructor. Headers are empty and every row is 80 units tall.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersDataSource : IListViewDataSource
    {
        /// <summary>
        /// GetItem both asks for recycled views and stamps new ones with this key, so the two must
        /// stay the same.
        /// </summary>
        private const string RecycleId = "VirtualPartnerView";

        private readonly UnitSystem unitSystem;
        private readonly PowerUnit powerUnit;
        /// <summary>
        /// When false, the Selected flag on each entry is ignored and every row gets the striped
        /// background.
        /// </summary>
        private readonly bool indicateSelected;

        /// <summary>
        /// Row indices map straight into this list, so GetRowCount and GetItem must read the same
        /// instance; the controller replaces or mutates it through its own Data property.
        /// </summary>
        public List<VirtualPartnerData> Data = new List<VirtualPartnerData>();

        public VirtualPartnersDataSource(UnitSystem unitSystem, PowerUnit powerUnit, bool indicateSelected)
        {
            this.unitSystem = unitSystem;
            this.powerUnit = powerUnit;
            this.indicateSelected = indicateSelected;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // There is only one section, so row alone indexes Data and section is ignored.
            var virtualPartner = Data[row];
            // The cast assumes that everything recycled under RecycleId is a VirtualPartnerView.
            var view = (VirtualPartnerView)listView.GetRecycledItem(RecycleId);
            if (view == null)
            {
                view = UIRect.Create<VirtualPartnerView>(listView.transform);
                view.RecycleId = RecycleId;
            }

            if (virtualPartner.Selected && indicateSelected)
            {
                view.BorderColor = Colors.Yellow;
                view.BorderWidth = 2;

                view.BackgroundColor = Colors.Yellow8;
            }
            else
            {
                // On this path BorderColor is left as it was, so a recycled view may still carry
                // yellow; width 0 keeps it hidden.
                view.BorderWidth = 0;

                // Odd rows are clear and even rows Black25, so row 0 is shaded, row 1 clear, and
                // row 2 shaded.
                view.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;
            }

            view.SetName(virtualPartner.UserName);
            view.SetAvatar(virtualPartner.UserAvatarUrl);
            view.SetTime(virtualPartner.Duration.TotalSeconds);

            // Only WattPerKg shows per-kg power; any other unit shows FTP in its place.
            if (powerUnit == PowerUnit.WattPerKg)
            {
                view.SetPower(virtualPartner.AveragePowerPerKg);
            }
            else
            {
                view.SetFtp(virtualPartner.UserFtp);
            }

            return view;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return 80;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Count;
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }
    }
}
