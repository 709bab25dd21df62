/*
 * Supplies a single-section list with no header, where each entry in Data becomes one TrainerView
 * row. Rows are taken from the list view's recycle pool by id when one is available, and created
 * otherwise. A selected row is drawn blue. Other rows alternate between translucent black and
 * clear, so consecutive rows stay visually distinct.
 */
using System.Collections.Generic;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainersListViewDataSource : IListViewDataSource
    {
        /// <summary>
        /// Identifies which pooled rows can be reused for this list. New cells must carry the same
        /// id to be recycled later.
        /// </summary>
        private const string RecycleId = "TrainerView";

        public List<string> Data = new List<string>();

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = true;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0f;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var trainerName = Data[row];

            // The recycle pool is shared by id, so anything stored under this id must be a
            // TrainerView for the cast to hold.
            var cell = (TrainerView) listView.GetRecycledItem(RecycleId);

            if (cell == null)
            {
                cell = UIRect.Create<TrainerView>(listView.transform);
                cell.RecycleId = RecycleId;
            }

            cell.SetTrainerName(trainerName);

            // The GameObject name gets the row index appended, for example TrainerView3 for row 3.
            cell.name = RecycleId + row;

            if (listView.IsItemSelected(new ListViewPath(section, row)))
            {
                cell.BackgroundColor = Colors.Blue;
            }
            else
            {
                // Row 0 gets Black25, row 1 is clear, row 2 gets Black25 again, and so on.
                cell.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;
            }

            return cell;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return TrainerView.ViewHeight;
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
