/*
 * Feeds a UIListView one section of country rows taken from Data, which defaults to
 * CountryIso3166.Countries. Headers are turned off with a null view and zero height. GetItem
 * reuses a recycled CountryListViewItem when one is available, or creates one otherwise. It then
 * sets the name and the background for that row. The row count is Data.Length and rows index Data
 * directly. UpdateItem does nothing.
 */
using MPCommon.Messages;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class CountriesListViewDataSource : IListViewDataSource
    {
        private const string RecycleId = "CountryView";

        public CountryIso3166[] Data = CountryIso3166.Countries;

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
            var countryName = Data[row].Name;
            // A null result means no recycled view was available, and a new one is created below.
            var item = (CountryListViewItem) listView.GetRecycledItem(RecycleId);

            if (item == null)
            {
                item = UIRect.Create<CountryListViewItem>(listView.transform);
                // Tagging the new view with RecycleId lets later GetRecycledItem calls hand it
                // back for another row.
                item.RecycleId = RecycleId;
            }

            item.SetCountryName(countryName);

            // The name is reset on every reuse so it follows the row currently shown, for example
            // "CountryListViewItem3".
            item.name = "CountryListViewItem" + row;

            // A selected row is blue. Other rows alternate: even rows get Black25 and odd rows are
            // clear, so row 2 is Black25 and row 3 is clear.
            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                item.BackgroundColor = Colors.Blue;
            }
            else
            {
                item.BackgroundColor = (row % 2 == 1 ? Colors.Clear : Colors.Black25);
            }

            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return CountryListViewItem.ViewHeight;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return Data.Length;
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
