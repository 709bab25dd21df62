/*
 * Filter bar for the start list, with two sort-field buttons, two direction buttons and a search
 * box. Clicks and text changes are only reported outward through OrderTypeAction, OrderAction and
 * SearchAction; whoever handles those does the actual ordering and filtering. Each button click
 * also moves the highlight within its pair through the private selection setters, which
 * unhighlight the previous button first. The starting highlight is Name and Ascending, set without
 * invoking any action.
 */
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class RacersFilterView: UIView
    {
        /// <summary>
        /// Side length of the direction and search buttons, also used for their icons.
        /// </summary>
        private const int SortButtonsSize = 20;

        public FilterButton NameSortButton { get; private set; }
        
        public FilterButton FtpSortButton { get; private set; }

        public FilterButton AscendingButton { get; private set; }

        public FilterButton DescendingButton { get; private set; }

        public UIButton SearchButton { get; private set; }

        public UIInputField SearchInput { get; private set; }

        public Action<StartListScreenController.RacersOrderType> OrderTypeAction { get; set; }
        public Action<StartListScreenController.RacersOrderDirection> OrderAction { get; set; }
        public Action<string> SearchAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;

            // Sorting by name, FTP
            NameSortButton = UIRect.Create<FilterButton>(transform, "NameSortButton");
            NameSortButton.SetLabel(I18n.Dashboard.Get("onlineRaceFilterName"), 72);
            NameSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(StartListScreenController.RacersOrderType.Name));
            NameSortButton.OnClick.AddListener(() => SelectedSortButton = NameSortButton);
            NameSortButton.Height = 20;

            FtpSortButton = UIRect.Create<FilterButton>(transform, "FtpSortButton");
            FtpSortButton.SetLabel(I18n.Training.Get("statisticsFtpTitle"), 72);
            FtpSortButton.OnClick.AddListener(() => OrderTypeAction?.Invoke(StartListScreenController.RacersOrderType.Ftp));
            FtpSortButton.OnClick.AddListener(() => SelectedSortButton = FtpSortButton);
            FtpSortButton.Height = 20;

            // Sorting direction
            AscendingButton = UIRect.Create<FilterButton>(transform, "AscendingButton");
            AscendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            AscendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-up");
            AscendingButton.Image.Size = AscendingButton.Size;
            AscendingButton.OnClick.AddListener(() => OrderAction?.Invoke(StartListScreenController.RacersOrderDirection.Ascending));
            AscendingButton.OnClick.AddListener(() => SelectedOrderButton = AscendingButton);

            DescendingButton = UIRect.Create<FilterButton>(transform, "DescendingButton");
            DescendingButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            DescendingButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/filter-down");
            DescendingButton.Image.Size = DescendingButton.Size;
            DescendingButton.OnClick.AddListener(() => OrderAction?.Invoke(StartListScreenController.RacersOrderDirection.Descending));
            DescendingButton.OnClick.AddListener(() => SelectedOrderButton = DescendingButton);

            // Search
            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small);
            // A search fires on Enter only when the callback's flag is true, on every text change,
            // and on the search button, so SearchAction receives the full text on each keystroke.
            SearchInput.OnEnterPressed.AddListener(focused => { if (focused) OnSearch(); });
            SearchInput.OnValueChanged.AddListener(_ => OnSearch());

            SearchButton = UIRect.Create<UIButton>(transform, "SearchButton");
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SortButtonsSize, SortButtonsSize);
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.OnClick.AddListener(OnSearch);

            // Assigned through the setters so the initial buttons are highlighted; no action is
            // invoked, so nothing outside learns of this default.
            SelectedSortButton = NameSortButton;
            SelectedOrderButton = AscendingButton;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each sort button takes 17% of the bar, so a 600-wide bar gives 102 each; FTP's
            // offset is Name's width so the two follow each other.
            NameSortButton.Width = Width * 0.17f;
            FtpSortButton.Width = Width * 0.17f;
            // A radius of half the height makes the search button round.
            SearchButton.CornerRadius = Vector4.one * SearchButton.Height * 0.5f;

            NameSortButton.Layout(0f, 0.5f, 0f, 0.5f, 5f, 0f, 0f, 0f);
            FtpSortButton.Layout(0f, 0.5f, 0f, 0.5f, NameSortButton.Width, 0f, 0f, 0f);

            AscendingButton.Layout(0f, 0.5f, 0f, 0.5f, FtpSortButton.Left + FtpSortButton.Width, 0f, 0f, 0f);
            DescendingButton.Layout(0f, 0.5f, 0f, 0.5f, AscendingButton.Left + AscendingButton.Width + 10f, 0f, 0f, 0f);
            // These nudges come after the Layout calls, which set the positions they adjust.
            AscendingButton.Top += 2f;
            DescendingButton.Top += 2f;

            // The input takes half the bar minus 50, e.g. 250 of 600; the search button's offset
            // is 7 beyond the input's own 10 plus its width, putting it next to the input.
            SearchInput.Width = Width/2f - 50f;
            SearchInput.Height = 30f;
            SearchInput.Layout(1f, .5f, 1f, .5f, 0f, 0f, 10f, 0f);
            SearchButton.Layout(1f, .5f, 1f, .5f, 0, 0f, 17f + SearchInput.Width, 0f);
        }

        private FilterButton selectedOrderButton;
        private FilterButton selectedSortButton;

        private FilterButton SelectedOrderButton
        {
            set
            {
                // The first assignment finds no previous button; the new value is dereferenced, so
                // null is not accepted.
                if (selectedOrderButton != null)
                {
                    selectedOrderButton.SetSelected(false);
                }

                selectedOrderButton = value;
                selectedOrderButton.SetSelected(true);
            }
        }

        private FilterButton SelectedSortButton
        {
            set
            {
                if (selectedSortButton != null)
                {
                    selectedSortButton.SetSelected(false);
                }

                selectedSortButton = value;
                selectedSortButton.SetSelected(true);
            }
        }

        /// <summary>
        /// All three search triggers share this method, passing the current text, which may be
        /// empty.
        /// </summary>
        private void OnSearch()
        {
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
