/*
 * A list-view row that lays RouteViews out side by side. Add reparents a view into the row, and
 * LayoutChildren hands the views to HorizontalLayout over the row's full rect with Space between
 * them. Remove and RemoveAt only drop views from the list, without reparenting or destroying them.
 * RemoveLast and GetLast do nothing or return null on an empty row, while Get and RemoveAt throw
 * on an out-of-range index.
 */
using Sydenor.UI;
using PeldaRia.UI.ListView;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
	public class RouteViewsListViewItem : UIListViewItem
	{
		List<RouteView> items = new List<RouteView>();

		public float Space
		{
			get;
			set;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public void Add(RouteView item)
		{
			item.Parent = this.transform;
			items.Add(item);
		}

		public void Remove(RouteView item)
		{
			items.Remove(item);
		}

		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		public void RemoveLast()
		{
			if (items.Count > 0)
				RemoveAt(items.Count - 1);
		}

		public RouteView Get(int index)
		{
			return items[index];
		}

		public RouteView GetLast()
		{
			if (items.Count > 0)
				return items[items.Count - 1];
			return null;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
		}
	}
}
