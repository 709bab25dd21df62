/*
 * Shows route categories in a horizontally scrolling list with previous and next arrow buttons and
 * a waiting indicator, and highlights at most one entry. CategoriesViewController lives on the
 * same GameObject. It loads categories from RouteManager on Start and again whenever a
 * RouteCategoriesRefreshedMessage arrives, hands them to the view through UpdateView and keeps the
 * selection on the same category id across reloads. The view stores the selection as an index, and
 * the controller turns it into an id through its own list, so the two lists must stay in the same
 * order. Clicking an item sets the index and reports the category id through CategorySelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Caliburn.Micro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Util;

namespace Sydenor.UI.ChangeRoute.Categories {
	/// <summary>
	/// Acts as the data source of its own list: the list view pulls the item count, the items and
	/// their widths from the methods below.
	/// </summary>
	public class CategoriesView : UIView, IHorizontalListViewDataSource {
		public UIButton PreviousButton { get; private set; }
		public UIButton NextButton { get; private set; }
		public UIHorizontalListView ListView { get; private set; }
		public CategoriesViewController Controller { get; private set; }
		public System.Action<int> CategorySelected { get; set; }
		/// <summary>
		/// Raised after each UpdateView, once the list has reloaded.
		/// </summary>
		public System.Action DataChanged;
		/// <summary>
		/// Invoked by the controller with the saved order and order type when it applies a saved
		/// filter's category.
		/// </summary>
		public System.Action<RouteOrder?, RouteOrderType?> ApplyRouteFilterInFilterView { get; set; }
		
		private UIWaitingIndicatorView waitingIndicator;
		/// <summary>
		/// Shared by every item so the list can hand back recycled items in GetItem.
		/// </summary>
		private const string ItemRecycleId = "ItemRecycleId";
		/// <summary>
		/// Items are 20 wider than the tile (208 = 188 + 20), which leaves a gap between tiles that
		/// are centered in their items.
		/// </summary>
		private const int CategoryViewWidth = 188;
		private const int CategoryViewHeight = 100;
		
		private List<CategoryData> categories = new List<CategoryData>();

		private const int Space = 20;
		private const int ItemWidth = 208;
		
		/// <summary>
		/// -1 means nothing is selected.
		/// </summary>
		private int selectedIndex = -1;
				public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			// Removes the highlight from the previous item and puts it on the new one. Items for
			// which GetCategoryView returns null are skipped; GetItem later restores the highlight
			// from selectedIndex when it fills an item.
			set
			{
				int oldValue = SelectedIndex;
				
				if(oldValue != -1)
				{
					CategoryView oldView = GetCategoryView(oldValue);
					if (oldView != null)
					{
						oldView.Selected = false;
					}
				}

				if(value != -1)
				{
					CategoryView view = GetCategoryView(value);
					if (view != null)
					{
						view.Selected = true; 
					}
				}
				
				// Stored last, so oldValue above still holds the previous index.
				selectedIndex = value;
			}
		}

		/// <summary>
		/// Assumes every item is ItemWidth wide, so index 3 spans 624 to 832, and asks the list to
		/// scroll to that rect. Negative indices, meaning no selection, are ignored.
		/// </summary>
		public void ScrollToIndexIfNotVisible(int selectedIndex)
		{
			if(selectedIndex < 0) return;

			// The list and this view are laid out first, so the scroll works on current sizes.
			ListView.LayoutChildrenIfNeeded();
			
			float itemLeft = selectedIndex * ItemWidth;
			Rect itemRect = new Rect(itemLeft, 0, ItemWidth, 0);
			
			LayoutChildrenIfNeeded();
			
			ListView.ScrollTo(itemRect, false);
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			// The controller finds this view with GetComponent in its own Awake.
			Controller = AddComponent<CategoriesViewController>();
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			
			ListView = HorizontalListViewFactory.Create(transform);
			ListView.DataSource = this;

			// The scroll bar is removed, so the arrow buttons below are the only scrolling
			// controls shown.
			Destroy(ListView.HorizontalScrollBar.gameObject);
			
			PreviousButton = Create<UIButton>(transform);
			PreviousButton.AddComponent<MouseOverPointer>();
			PreviousButton.Size = new Vector2(24, 48);
			PreviousButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-left");
			PreviousButton.OnClick.AddListener(Previous);
			
			NextButton = Create<UIButton>(transform);
			NextButton.AddComponent<MouseOverPointer>();
			NextButton.Size = new Vector2(24, 48);
			NextButton.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
			NextButton.OnClick.AddListener(Next);
			
			waitingIndicator = Create<UIWaitingIndicatorView>(transform);
			waitingIndicator.SetTarget(this);
		}

		public void ShowWaitingIndicator(bool show)
		{
			if (show)
			{
				waitingIndicator.Show();
			}
			else
			{
				waitingIndicator.Hide();
			}
		}
		
		/// <summary>
		/// Copies the sequence into a new list, so later changes to the caller's collection don't
		/// reach the list view. Null leaves categories null, and GetItemCount then reports 0.
		/// </summary>
		public void UpdateView(IEnumerable<CategoryData> categories)
		{
			if (categories != null)
			{
				this.categories = new List<CategoryData>(categories);
			}
			else
			{
				this.categories = null;
			}
			
			ListView.ReloadData();

			DataChanged?.Invoke();
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The list is 80 narrower than the view and centered, which leaves 40 at each side for
			// the arrow buttons anchored to the left and right edges.
			ListView.Size = new Vector2(Width - 80, Height);
			ListView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
			
			PreviousButton.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
			NextButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);
		}
		
		public int GetItemCount()
		{
			return GetItemCount(ListView);
		}

		public int GetItemCount(UIHorizontalListView listView)
		{
			// A null list counts as empty.
			return categories?.Count ?? 0;
		}
		
		public UIListViewItem GetItem(int index)
		{
			return GetItem(ListView, index);
		}

		/// <summary>
		/// Reuses a recycled item if one is free and creates one otherwise. Old click listeners are
		/// removed first, because a recycled item still holds the listener of the index it showed
		/// before. The new closure captures this index and category, so a click selects this
		/// position and reports its id.
		/// </summary>
		public UIListViewItem GetItem(UIHorizontalListView listView, int index)
		{
			CategoryListViewItem item = listView.GetRecycledItem(ItemRecycleId) as CategoryListViewItem;
			
			if (item == null)
			{
				item = Create<CategoryListViewItem>();
				item.RecycleId = ItemRecycleId;
				item.AutoDestroy = true;
				item.CategoryView.Size = new Vector2(CategoryViewWidth, CategoryViewHeight);
			}

			CategoryData category = categories[index];
			item.CategoryView.OnClick.RemoveAllListeners();
			item.CategoryView.SetCategoryName(category.Name);
			item.CategoryView.SetCategoryLogo(category.PictureUrl);
			item.CategoryView.Selected = index == selectedIndex;
			item.CategoryView.OnClick.AddListener( () =>
			{
				SelectedIndex = index;
				CategorySelected?.Invoke(category.Id);
			});
			
			return item;
		}

		public float GetItemWidth(UIHorizontalListView listView, int index)
		{
			return ItemWidth;
		}
		
		private void Next()
		{
			// Snaps to the next whole item. Example: offset 300 gives 300/208 ≈ 1.44, Round(2.44)
			// = 2, so the new offset is 416.
			float relative = ListView.ContentOffsetX / ItemWidth;
			ListView.ContentOffsetX = Mathf.Round(relative + 1) * ItemWidth;
		}

		private void Previous()
		{
			// Snaps back one item the same way: offset 300 gives Round(0.44) = 0, so the new
			// offset is 0.
			float relative = ListView.ContentOffsetX / ItemWidth;
			ListView.ContentOffsetX = Mathf.Round(relative - 1) * ItemWidth;
		}

		/// <summary>
		/// Returns null when the list gives back no item at that index, or an item of another type.
		/// </summary>
		private CategoryView GetCategoryView(int index) {
			CategoryListViewItem item = ListView.GetItem(index) as CategoryListViewItem;
			
			return item?.CategoryView;
		}
	}

	/// <summary>
	/// Keeps the category list in step with RouteManager, restores the selection after reloads and
	/// applies the saved route filter.
	/// </summary>
	public class CategoriesViewController : ViewController, IHandle<RouteCategoriesRefreshedMessage>, ILastSelectedRouteFilter {
		/// <summary>
		/// Turns the view's index into an id through this controller's list and returns -1 when
		/// nothing is selected.
		/// </summary>
		public int SelectedCategoryId
		{
			get
			{
				int selectedIndex = view.SelectedIndex;
				
				return selectedIndex != -1 ? categories[selectedIndex].Id : -1;
			}
		}
		
		private RouteManager routeManager;
		private CategoriesView view;
		
		private IReadOnlyList<CategoryData> categories;

		protected override void Awake()
		{
			base.Awake();				
			// RouteManager comes from the IoC container, and the view from the same GameObject.
			routeManager = IoC.Get<RouteManager>();
			view = GetComponent<CategoriesView>();
		}

		protected override void Start()
		{
			base.Start();
			
			LoadCategories();
		}
		
		/// <summary>
		/// Highlights index 0 and returns its id, or -1 when there are no categories. It does not
		/// raise CategorySelected.
		/// </summary>
		public int SelectFirstCategory()
		{
			if (categories != null && categories.Count > 0)
			{
				view.SelectedIndex = 0;
				return categories.First().Id;
			}

			return -1;
		}

		public void SaveSelectedCategoryId(int categoryId)
		{
			routeManager.SaveLastSelectedCategoryId(categoryId);
		}
		
		/// <summary>
		/// Acts only when the saved filter names a category id of 0 or more that differs from the
		/// current selection. It then selects that category, scrolls it into view and sends the
		/// saved order and order type to the filter view.
		/// </summary>
		public bool TryApplyLastSelectedFilter()
		{
			bool result = false;

			int selectedCategoryId = SelectedCategoryId;
			ChangeRouteFilter lastSelectedFilter =
				routeManager.GetLastSelectedRouteFilter();

			if (lastSelectedFilter != null)
			{
				int? categoryId = lastSelectedFilter.CategoryId;
				if (categoryId != null)
				{
					if (categoryId.Value > -1)
					{
						if (categoryId.Value != selectedCategoryId)
						{
							SelectCategoryId(categoryId.Value);
							view.ApplyRouteFilterInFilterView?.Invoke(lastSelectedFilter.RouteOrder,lastSelectedFilter.RouteOrderType);

							return result;
						}
					}
				}
			}

			return result;
		}
		
		/// <summary>
		/// Returns the id once it is selected and scrolled to. Returns -1 when the list is empty or
		/// the id is not found, leaving the selection unchanged. It does not raise
		/// CategorySelected.
		/// </summary>
		private int SelectCategoryId(int categoryId)
		{
			if (categories != null && categories.Count > 0)
			{
				int index = GetCategoryIndex(categoryId);
				if (index > -1)
				{
					view.SelectedIndex = index;
					view.ScrollToIndexIfNotVisible(index);
					
					return categoryId;
				}
			}

			return -1;
		}
		
		/// <summary>
		/// Linear search that returns the first matching position, or -1 when the id is absent or
		/// the list is null.
		/// </summary>
		private int GetCategoryIndex(int categoryId)
		{
			int count = categories?.Count ?? 0;
			int index = -1;
			
			for (int i = 0; i < count; ++i)
			{
				if (categories[i].Id == categoryId)
				{
					index = i;
					break;
				}
			}

			return index;
		}
		
		private void LoadCategories()
		{
			IReadOnlyList<CategoryData> categories = routeManager.GetCategories(out bool updating);
			LoadCategories(categories);

			// The waiting indicator is shown only when the cached list is empty and an update is
			// in progress; Handle hides it when the refreshed categories arrive.
			if (categories.Count == 0 && updating)
			{
				view.ShowWaitingIndicator(true);
			}
		}

		private void LoadCategories(IReadOnlyList<CategoryData> categories)
		{
			// Read before the lists are swapped, because SelectedCategoryId indexes the
			// controller's list with the view's index.
			int previousCategoryId = SelectedCategoryId;
			this.categories = categories;
			
			view.UpdateView(categories);

			// Moves the selection to the previous id's new position. Example: id 7 moving from
			// index 2 to index 0 stays highlighted; if it is gone, the index becomes -1.
			view.SelectedIndex = GetCategoryIndex(previousCategoryId);
			if (TryApplyLastSelectedFilter()) return;
			
			// Finds the position of whatever id is selected now, which the saved filter above may
			// have changed.
			int value = SelectedCategoryId;
			int count = categories?.Count ?? 0;
			int index = -1;
			
			for (int i = 0; i < count; ++i)
			{
				if (categories[i].Id == value)
				{
					index = i;
					break;
				}
			}

			view.SelectedIndex = index;
			// With nothing selected, listeners get -1 so they can clear whatever depended on the
			// selection.
			if (index == -1)
			{
				view.CategorySelected?.Invoke(-1);
			}
		}
		
		public void Handle(RouteCategoriesRefreshedMessage message)
		{
			// Skips the reload once this component is destroyed.
			if (IsDestroyed) return;

			// A message without categories keeps the current list but still hides the indicator.
			if (message.Categories != null)
			{
				LoadCategories(message.Categories);
			}

			view.ShowWaitingIndicator(false);
		}
	}
}
