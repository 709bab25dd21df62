/*
 * Filter bar for the events list with two sort-key buttons (start time and length), two direction
 * buttons (ascending and descending) and a search field with a search button. A sort button click
 * runs two listeners in order: the first reports the choice through OrderTypeAction or
 * OrderAction, the second moves the highlight. Exactly one button in each group is then shown
 * selected. Search text is reported through SearchAction on every edit, on Enter while focused and
 * on a search-button click. Initialize highlights start time and ascending without invoking any
 * action.
 */
using PeldaRia.UI;
using UnityEngine;
using System;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using TMPro;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRacesFilterView : UIView
    {
        /// <summary>
        /// Shared 20-unit measure: the height of the sort-key buttons and both sides of the square
        /// icon buttons.
        /// </summary>
        private const int SortButtonsSize = 20;

        public FilterButton StartSortButton { get; private set; }
        public FilterButton LengthSortButton { get; private set; }
        public FilterButton AscendingButton { get; private set; }
        public FilterButton DescendingButton { get; private set; }
        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        /// <summary>
        /// Set by the owning view; each is invoked with the null-conditional operator, so an unset
        /// callback is skipped.
        /// </summary>
        public Action<EventOrderType> OrderTypeAction { get; set; }
        public Action<EventOrder> OrderAction { get; set; }
        public Action<string> SearchAction { get; set; }

        private FilterButton selectedOrderTypeButton;
        private FilterButton selectedOrderButton;

        /// <summary>
        /// Setter only: it deselects the previous button (none on first use) and selects the new
        /// one, which therefore can't be null. Assigning the same button again deselects it and
        /// then reselects it.
        /// </summary>
        private FilterButton SelectedOrderType
        {
            set
            {
                if (selectedOrderTypeButton != null)
                    selectedOrderTypeButton.SetSelected(false);

                selectedOrderTypeButton = value;
                selectedOrderTypeButton.SetSelected(true);
            }
        }

        private FilterButton SelectedOrder
        {
            set
            {
                if (selectedOrderButton != null)
                    selectedOrderButton.SetSelected(false);

                selectedOrderButton = value;
                selectedOrderButton.SetSelected(true);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black;

            StartSortButton = UIRect.Create<FilterButton>(transform, "StartSortButton");
            StartSortButton.SetLabel(I18n.Dashboard.Get("startFilterLabel"), 72f);
            // The action fires before the highlight moves, because the listeners run in the order
            // they were added.
            StartSortButton.OnClick.AddListener(() => { OrderTypeAction?.Invoke(EventOrderType.StartTime); });
            StartSortButton.OnClick.AddListener(() => { SelectedOrderType = StartSortButton; });
            StartSortButton.Height = SortButtonsSize;

            LengthSortButton = UIRect.Create<FilterButton>(transform, "LengthSortButton");
            LengthSortButton.SetLabel(I18n.Dashboard.Get("lengthFilterLabel"), 72f);
            LengthSortButton.OnClick.AddListener(() => { OrderTypeAction?.Invoke(EventOrderType.RaceLength); });
            LengthSortButton.OnClick.AddListener(() => { SelectedOrderType = LengthSortButton; });
            LengthSortButton.Height = SortButtonsSize;

            AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
            AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
            AscendingButton.Image.Size = AscendingButton.Size;
            AscendingButton.OnClick.AddListener(() => { OrderAction?.Invoke(EventOrder.Ascending); });
            AscendingButton.OnClick.AddListener(() => { SelectedOrder = AscendingButton; });
            AscendingButton.Height = SortButtonsSize;

            DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
            DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
            DescendingButton.Image.Size = DescendingButton.Size;
            DescendingButton.OnClick.AddListener(() => { OrderAction?.Invoke(EventOrder.Descending); });
            DescendingButton.OnClick.AddListener(() => { SelectedOrder = DescendingButton; });
            DescendingButton.Height = SortButtonsSize;

            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
            // Enter searches only when the flag reports the field focused.
            SearchInput.OnEnterPressed.AddListener((focused) =>
            {
                if (focused)
                {
                    Search();
                }
            });
            // Every text change also searches, so Enter and the search button resend text that was
            // already reported.
            SearchInput.OnValueChanged.AddListener((_) => { Search(); });

            SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            SearchButton.Image.Color = Color.black;
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.OnClick.AddListener(Search);

            // Set after all buttons exist, and through the properties, so only the highlight
            // changes and no callback fires.
            SelectedOrderType = StartSortButton;
            SelectedOrder = AscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each sort-key button takes 17% of the bar; in a 400-unit bar each is 68 wide, so the
            // length button starts at 68 + 5 = 73.
            StartSortButton.Width = Width * 0.17f;
            LengthSortButton.Width = Width * 0.17f;
            SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

            StartSortButton.Layout(0, 0.5f, 0, 0.5f, 5, 0, 0, 0);
            LengthSortButton.Layout(0, 0.5f, 0, 0.5f, StartSortButton.Width + 5, 0, 0, 0);

            // Half the bar minus 50; a 400-unit bar gives a 150-unit field, 30 tall.
            SearchInput.Width = Width / 2 - 50;
            SearchInput.Height = 30;
            SearchInput.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);

            SearchButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 17, 0);

            // The offset uses the search field's width and not its position; with a 150-unit field
            // the ascending button sits 160 in.
            AscendingButton.Layout(0, 0.5f, 0, 0.5f, SearchInput.Width + 10, 0, 0, 0);
            // Placed 10 units after the ascending button's right edge, measured from its Left
            // after its own layout.
            DescendingButton.Layout(0, 0.5f, 0, 0.5f, AscendingButton.Left + AscendingButton.Width + 10, 0, 0, 0);
            // Both direction buttons are moved 2 units on Top after layout.
            AscendingButton.Top += 2;
            DescendingButton.Top += 2;
        }

        private void Search()
        {
            // Sends the current text as is, including an empty string when the field is cleared.
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
