/*
 * Renders a row of sort-field buttons and two sort-direction buttons, with an optional title label
 * on the left. Clicking a button reports the choice through OrderTypeAction or OrderAction, then
 * moves the highlight, so one field and one direction are marked at a time.
 * RouteOrderTypeButtonInvoke and RouteOrderButtonInvoke replay a stored choice by invoking the
 * matching button's click, which runs both steps. LayoutChildren spreads the active field buttons
 * across the space between the label and the direction buttons.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Filter {
	public class FilterView : UIRect {

		/// <summary>
		///  RouteOrderType button invoke from an outter class, is going to invoke this action.
		/// </summary>
		public System.Action<Backend.User.Settings.RouteOrderType> OrderTypeAction { get; set; }
		
		/// <summary>
		/// RouteOrder button invoke from an outter class, is going to invoke this action.
		/// </summary>
		public System.Action<Backend.User.Settings.RouteOrder> OrderAction { get; set; }

		public FilterButton AlphabeticalButton { get; private set; }
		public FilterButton DistanceButton { get; private set; }
		public FilterButton RatingButton { get; private set; }
		public FilterButton RidersButton { get; private set; }
		public FilterButton MaxGradeButton { get; private set; }
		public FilterButton SortAscendingButton { get; private set; }
		public FilterButton SortDescendingButton { get; private set; }
		public FilterButton DurationButton { get; private set; }

		private const string SortAscendingIcon = "Images/Icons/filter-up";
		private const string SortDescendingIcon = "Images/Icons/filter-down";

		/// <summary>
		/// Passed to each field button's SetLabel: 120 on mobile, 150 otherwise.
		/// </summary>
		private float ButtonWidth
		{
			get
			{
				switch (UIScreenUtil.Platform())
				{
					case PlatformType.Mobile:
						return 120;
					default:
						return 150;
				}
			}
		}

		private UILabel filterLabel;
		
		private FilterButton selectedFilter;

		/// <summary>
		/// Removes the highlight from the previous button and puts it on the new one. The value
		/// must be non-null, because SetSelected is called on it.
		/// </summary>
		private FilterButton SelectedFilter
		{
			set
			{
				if(selectedFilter != null) selectedFilter.SetSelected(false);
				
				selectedFilter = value;
				
				selectedFilter.SetSelected(true);
			}
		}

		private FilterButton selectedSort;

		/// <summary>
		/// Same pattern as SelectedFilter, for the two direction buttons.
		/// </summary>
		private FilterButton SelectedSort
		{
			set
			{
				if(selectedSort != null) selectedSort.SetSelected(false);
				
				selectedSort = value;
				
				selectedSort.SetSelected(true);
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			
			filterLabel = Factories.LabelFactory.Create(transform, I18n.Route.Get("sortByTitle"), 19);
			filterLabel.name = "filterLabel";
			filterLabel.Color = Colors.LightGray;
			
			AlphabeticalButton = Create<FilterButton>(transform, "AlphabeticalButton");
			AlphabeticalButton.SetLabel(I18n.Route.Get("filterName"), ButtonWidth);
			// Each field button gets two listeners, in order: report the order type, then move the
			// highlight.
			AlphabeticalButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.Name));
			AlphabeticalButton.OnClick.AddListener(() => SelectedFilter = AlphabeticalButton);
			
			DistanceButton = Create<FilterButton>(transform, "DistanceButton");
			DistanceButton.SetLabel(I18n.Route.Get("filterDistance"), ButtonWidth);
			DistanceButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.Distance));
			DistanceButton.OnClick.AddListener(() => SelectedFilter = DistanceButton);
			
			RatingButton = Create<FilterButton>(transform, "RatingButton");
			RatingButton.SetLabel(I18n.Route.Get("filterRating"), ButtonWidth);
			RatingButton.OnClick.AddListener(()=> OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.Rating));
			RatingButton.OnClick.AddListener(() => SelectedFilter = RatingButton);
			// Hidden, and AddButtonToLayoutGroup leaves inactive buttons out, so Rating takes no
			// room in the row.
			RatingButton.Active = false;
			
			RidersButton = Create<FilterButton>(transform, "RidersButton");
			RidersButton.SetLabel(I18n.Route.Get("filterRiders"), ButtonWidth);
			RidersButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.Riders));
			RidersButton.OnClick.AddListener(() => SelectedFilter = RidersButton);
			
			MaxGradeButton = Create<FilterButton>(transform, "MaxGradeButton");
			MaxGradeButton.SetLabel(I18n.Route.Get("filterMaxGrade"), ButtonWidth);
			MaxGradeButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.MaxGrade));
			MaxGradeButton.OnClick.AddListener(() => SelectedFilter = MaxGradeButton);
			
			DurationButton = Create<FilterButton>(transform, "DurationButton");
			DurationButton.SetLabel(I18n.Route.Get("filterDuration"), ButtonWidth);
			DurationButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(Backend.User.Settings.RouteOrderType.Duration));
			DurationButton.OnClick.AddListener(() => SelectedFilter = DurationButton);
			
			SortAscendingButton = Create<FilterButton>(transform, "SortAscendingButton");
			SortAscendingButton.Image.Sprite = Resources.Load<Sprite>(SortAscendingIcon);
			SortAscendingButton.Size = new Vector2(44, 44);
			SortAscendingButton.Image.Size = new Vector2(25,18);
			SortAscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(Backend.User.Settings.RouteOrder.Ascending));
			SortAscendingButton.OnClick.AddListener(() => SelectedSort = SortAscendingButton);
			
			SortDescendingButton = Create<FilterButton>(transform, "SortDescendingButton");
			SortDescendingButton.Image.Sprite = Resources.Load<Sprite>(SortDescendingIcon);
			SortDescendingButton.Size = new Vector2(44, 44);
			SortDescendingButton.Image.Size = new Vector2(25,18);
			SortDescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(Backend.User.Settings.RouteOrder.Descending));
			SortDescendingButton.OnClick.AddListener(() => SelectedSort = SortDescendingButton);
			
			// Ascending is highlighted at start without calling OrderAction.
			SelectedSort = SortAscendingButton;
		}

		/// <summary>
		/// Hides the title while search is active, and layout then starts the field buttons at x 0.
		/// </summary>
		public void ToggleSearch(bool searchActive)
		{
			filterLabel.Active = !searchActive;
			
			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// Does nothing for null or unmatched values. Clicking through OnClick also raises
		/// OrderTypeAction, and this works for the hidden Rating button too.
		/// </summary>
		public void RouteOrderTypeButtonInvoke(Backend.User.Settings.RouteOrderType? orderType)
		{
			FilterButton button = null;

			switch (orderType)
			{
				case Backend.User.Settings.RouteOrderType.Name: 
					button = AlphabeticalButton;
					break;
				case Backend.User.Settings.RouteOrderType.Duration:
					button = DurationButton;
					break;
				case Backend.User.Settings.RouteOrderType.Distance:
					button = DistanceButton;
					break;
				case Backend.User.Settings.RouteOrderType.Rating:
					button = RatingButton;
					break;
				case Backend.User.Settings.RouteOrderType.Riders:
					button = RidersButton;
					break;
				case Backend.User.Settings.RouteOrderType.MaxGrade:
					button = MaxGradeButton;
					break;
			}
			
			if(button != null) button.OnClick.Invoke();
		}

		/// <summary>
		/// Same as above for direction: null does nothing, and the click raises OrderAction and
		/// moves the highlight.
		/// </summary>
		public void RouteOrderButtonInvoke(Backend.User.Settings.RouteOrder? routeOrder)
		{
			FilterButton button = null;

			switch (routeOrder)
			{
				case Backend.User.Settings.RouteOrder.Ascending:
					button = SortAscendingButton;
					break;
				case Backend.User.Settings.RouteOrder.Descending:
					button = SortDescendingButton;
					break;
			}
			
			if(button != null) button.OnClick.Invoke();
		}
		
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			filterLabel.TrimSize();
			// Anchored to the left edge with an offset of 50.
			filterLabel.Layout(0, 0.5f, 0, 0.5f, 50, 0, 0, 0);

			SortDescendingButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);
			// The right inset is the distance to the descending button's left edge plus 10, which
			// leaves a 10-unit gap. Example: Width 900 and Left 856 give an inset of 54.
			SortAscendingButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - SortDescendingButton.Left + 10, 0);
			
			// The field buttons fill the space from the label's right edge, or 0 when the label is
			// hidden, to the ascending button.
			float leftBound = filterLabel.Active ? filterLabel.Right : 0;
			float rightBound = SortAscendingButton.Left;
			
			//Do this so that if we add buttons, filtered by device, then this works.
			List<FilterButton> buttons = new List<FilterButton>();
			AddButtonToLayoutGroup(AlphabeticalButton, buttons);
			AddButtonToLayoutGroup(DistanceButton, buttons);
			AddButtonToLayoutGroup(RatingButton, buttons);
			AddButtonToLayoutGroup(DurationButton, buttons);
			AddButtonToLayoutGroup(RidersButton, buttons);
			AddButtonToLayoutGroup(MaxGradeButton, buttons);
			
			Rect bounds = new Rect(leftBound, 0, rightBound - leftBound, Height);
			HorizontalLayout.LayoutGroup(buttons, bounds);

			// A radius of half the height gives pill-shaped ends: height 44 gives 22 on each
			// corner.
			Vector4 corners = Vector4.one * Height * 0.5f;
			
			buttons.ForEach(button =>
			{
				// HorizontalLayout sets the x positions; y and height are then forced so every
				// button fills the row.
				button.Position = new Vector2(button.Position.x, 0);
				button.Height = Height;
				button.CornerRadius = corners;
			});

			// Direction buttons become squares of the view's height, with the same rounded
			// corners.
			SortAscendingButton.Size = new Vector2(Height, Height);
			SortDescendingButton.Size = new Vector2(Height, Height);
			SortAscendingButton.CornerRadius = corners;
			SortDescendingButton.CornerRadius = corners;
		}

		private void AddButtonToLayoutGroup(FilterButton button, List<FilterButton> group)
		{
			// Only active buttons join the layout, so hidden ones leave no gap.
			if (button.Active)
			{
				group.Add(button);
			}
		}
	}
}
