/*
 * Supplies a one-section list of brand name strings to a UIListView and builds the row view for
 * each one. The list view asks for counts and heights, then calls GetItem for each row it shows.
 * GetItem reuses a recycled BrandView that matches the recycle id, or creates a new one, then
 * fills and colors it. Each row shows the brand name on the left and a right-arrow icon on the
 * right.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Device.ClassicTrainers
{
	public class BrandsListViewDataSource : IListViewDataSource
	{
		private const string RecycleId = "BrandView";

		/// <summary>
		/// Row order follows list order, and the row count is always Data.Count, so a row index
		/// must stay below the list's length.
		/// </summary>
		public List<string> Data = new List<string>();

		#region IListViewDataSource implementation

		/// <summary>
		/// There are no headers: a null view with zero height.
		/// </summary>
		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = true;
			return null;
		}

		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0f;
		}

		/// <summary>
		/// A recycled view still holds the previous row's text and color, so every visible property
		/// is set again here.
		/// </summary>
		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			var brandName = Data[row];

			var view = (BrandView)listView.GetRecycledItem(RecycleId);
			if (view == null)
			{
				view = UIRect.Create<BrandView>(listView.transform);
				view.RecycleId = RecycleId;
			}

			view.SetBrandName(brandName);

			// Names the view after its row for inspection, e.g. row 3 becomes "BrandView3".
			view.name = RecycleId + row;
			// A selected row is blue; otherwise even rows get a dark tint and odd rows stay clear,
			// e.g. row 0 is tinted and row 1 is clear.
			view.BackgroundColor = listView.IsItemSelected(new ListViewPath(section, row)) ? Colors.Blue : (row % 2 == 1) ? Colors.Clear : Colors.Black25;

			return view;
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return BrandView.ViewHeight;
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

		#endregion
	}

	public class BrandView : UIListViewItem
	{
		public UILabel BrandNameLabel;

		private UIImage arrow;

		public const int ViewHeight = 45;

		protected override void Initialize()
		{
			base.Initialize();

			BrandNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
			BrandNameLabel.Color = Colors.White;

			arrow = UIRect.Create<UIImage>(transform);
			arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
			arrow.Size = new Vector2(11, 22);
		}

		/// <summary>
		/// TrimSize resizes the label to its new text, and NeedsLayoutChildren makes LayoutChildren
		/// place it again at that size.
		/// </summary>
		public void SetBrandName(string brandName)
		{
			BrandNameLabel.Text = brandName;
			BrandNameLabel.TrimSize();

			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// The name sits at the left middle with a 22 inset, and the arrow sits at the right middle
		/// with a 22 inset.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			BrandNameLabel.Layout(0f, 0.5f, 0f, 0.5f, 22, 0, 0, 0);

			arrow.Layout(1f, 0.5f, 1f, 0.5f, 0, 0, 22, 0);
		}
	}
}
