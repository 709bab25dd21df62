using System.Collections.Generic;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.DebugBar.Cache
{
	/// <summary>
	/// </summary>
	public abstract class CacheScreenBase : OverlayScreen, IListViewDataSource
	{
		//===============================================================================
		// - PRIVATE AND PROTECTED VARIABLES
		//===============================================================================

		const float ItemHeight = 80;

		/// <summary>
		/// Single recycle pool shared by all cache rows, since they are all the same item type.
		/// </summary>
		const string ItemRecycleId = "RecycleId";

		TitleViewBase titleView;

		UIListView cacheListView;

		CacheScreenController controller;

		/// <summary>
		/// Row names in CacheType order; row index is also the index passed to ClearCache.
		/// </summary>
		List<string> data;

		//===============================================================================
		// - PROTECTED METHODS
		//===============================================================================

		/// <summary>
		/// Creates the title.
		/// </summary>
		/// <returns>The title.</returns>
		public abstract TitleViewBase CreateTitle();

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			controller = AddComponent<CacheScreenController>();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			this.CloseOnEscape = true;

			this.titleView = CreateTitle();
			this.titleView.CloseButtonAction = () => this.Close();
			this.titleView.SetTitle("Cache");

			cacheListView = ListViewFactory.Create(this.transform);
			cacheListView.name = "cacheListView";
			cacheListView.BackgroundColor = Colors.White25;
			cacheListView.SetCornerRadius(16);
			cacheListView.MaskChildren = true;
			// No reload here; rows appear once the controller calls SetData from its Start.
			cacheListView.DataSource = this;
		}

		/// <summary>
		/// Lays the children out.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			this.titleView.Width = Width;
			this.titleView.Position = new Vector2(0, 0);

			// Leaves a 50 margin on each side and 75 above and below, like the quality screen.
			cacheListView.Size = new Vector2(Width - (50 + 50), Height - (75 + 75));
			cacheListView.Layout(
				0.5f, 0.0f, 0.5f, 0.0f,
				0, titleView.GetHeight(), 0, 0);
		}

		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="data">Data.</param>
		public void SetData(List<string> data)
		{
			this.data = data;
			// Reload after assigning, since row count and names come from this list.
			cacheListView.ReloadData();
		}

		//===============================================================================
		// - UIListView
		//===============================================================================

		/// <summary>
		/// Gets the section count.
		/// </summary>
		/// <returns>The section count.</returns>
		/// <param name="listView">List view.</param>
		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		/// <summary>
		/// Gets the rows count.
		/// </summary>
		/// <returns>The rows count.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		public int GetRowCount(UIListView listView, int section)
		{
			// Zero rows until SetData has been called.
			return data == null ? 0 : data.Count;
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <returns>The item.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			// A recycled item keeps its old name and handler, so both are reassigned below on
			// every call.
			var item = listView.GetRecycledItem(ItemRecycleId) as CacheListViewItem;
			if (item == null)
			{
				item = UIRect.Create<CacheListViewItem>();
				item.RecycleId = ItemRecycleId;
				// Recycled rows are owned by the list view, unlike the quality screen's persistent
				// rows.
				item.AutoDestroy = true;
			}

			// Even rows dark, odd rows clear, matching the quality screen.
			item.BackgroundColor = (row % 2 == 1) ? Colors.Clear : Colors.Black25;
			item.SetName(data[row]);
			// Captures this row's index; ClearCache maps it back to the CacheType at the same
			// position.
			item.ClearButtonClicked = () => controller.ClearCache(row);

			return item;
		}

		/// <summary>
		/// Updates the item.
		/// </summary>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public void UpdateItem(UIListView listView, int section, int row)
		{

		}

		/// <summary>
		/// Gets the item height.
		/// </summary>
		/// <returns>The item height.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="row">row.</param>
		public float GetItemHeight(UIListView listView, int section, int row)
		{
			return ItemHeight;
		}

		/// <summary>
		/// Gets the header.
		/// </summary>
		/// <returns>The header.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		/// <param name="autoDestroy">If set to <c>true</c> auto destroy.</param>
		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			autoDestroy = false;
			return null;
		}

		/// <summary>
		/// Gets the height of the header.
		/// </summary>
		/// <returns>The header height.</returns>
		/// <param name="listView">List view.</param>
		/// <param name="section">section.</param>
		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0.0f;
		}

		//===============================================================================
		// - STATIC METHODS
		//===============================================================================

		/// <summary>
		/// Creates the screen.
		/// </summary>
		/// <returns>The screen.</returns>
		public static CacheScreenBase CreateScreen()
		{
			return UIScreen.CreateScreen<CacheScreenBase,
				CacheScreenDesktop,
				CacheScreenBase,
				CacheScreenBase>();
		}
	}
}
