/*
 * One grid row of workout cards laid side by side. WorkoutListView's GetItem adds and removes
 * cards here to match its column count. Add reparents a card under this row, while Remove only
 * drops it from the list, so the caller destroys its game object. LayoutChildren spreads the cards
 * across the row's full rect with Space between them.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout {

    public class WorkoutListViewItem : UIListViewItem {

        public float Space { get; set; }

        public int Count {
            get { return this.items.Count; }
        }

        private readonly List<WorkoutCardSmall> items = new List<WorkoutCardSmall> ();

        public void Add(WorkoutCardSmall item) {
            item.Parent = this.transform;
            items.Add(item);
        }

        public void Remove(WorkoutCardSmall item) {
            items.Remove(item);
        }

        public void RemoveAt(int index) {
            items.RemoveAt(index);
        }

        public WorkoutCardSmall Get(int index) {
            return items[index];
        }

        public WorkoutCardSmall GetLast() {
            return items.LastOrDefault();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
        }
    }
}
