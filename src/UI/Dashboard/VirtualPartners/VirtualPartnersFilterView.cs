/*
 * Builds the header panel above the virtual partner list. A title runs across the top; at the
 * bottom left are a search field with a search icon inside it, followed to its right by the time
 * and power sort buttons. A click on a sort button deselects the other button and reports the
 * chosen field and that button's Order through OrderAction. Pressing Enter in the field or
 * clicking the icon passes the field's text to SearchAction. Both callbacks may be left unset. The
 * time sort is selected at creation, and LayoutChildren recomputes every position from the panel's
 * Width and Height.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersFilterView : UIView
    {
        private const float Inset = 16;
        private const float ItemsHeight = 32;
        private const float SearchIconSize = 24;
        private const float SearchInputWidth = 200f;

        public UILabel Title { get; private set; }

        public VirtualPartnersFilterButton WattkgSortButton { get; private set; }
        public VirtualPartnersFilterButton TimeSortButton { get; private set; }

        public UIButton SearchButton { get; private set; }
        public UIInputField SearchInput { get; private set; }

        /// <summary>
        /// Both callbacks are invoked with ?.Invoke, so while one is unset the matching click or
        /// search does nothing.
        /// </summary>
        [CanBeNull]
        public Action<VirtualPartnerOrderBy, VirtualPartnerOrderDirection> OrderAction { get; set; }

        [CanBeNull]
        public Action<string> SearchAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.VirtualPartnersBackgroundGray;

            Title = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            Title.Text = I18n.Dashboard.Get("virtualPartnersAvailableTitle");
            Title.Alignment = TextAnchor.MiddleLeft;

            // Each button tracks only its own selected state; the click handlers below keep at
            // most one selected by deselecting the other.
            WattkgSortButton = UIRect.Create<VirtualPartnersFilterButton>(transform);
            WattkgSortButton.name = "WattkgSortButton";
            WattkgSortButton.Text = I18n.Workout.Get("power");
            WattkgSortButton.OnClick.AddListener(WattkgClicked);

            TimeSortButton = UIRect.Create<VirtualPartnersFilterButton>(transform);
            TimeSortButton.name = "TimeSortButton";
            TimeSortButton.Text = I18n.Workout.Get("time");
            TimeSortButton.OnClick.AddListener(TimeClicked);
            // Time starts selected and power starts deselected, so the visible initial sort is by
            // time.
            TimeSortButton.Select();


            SearchInput = InputFieldFactory.Create(transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
            SearchInput.PlaceholderText = I18n.Dashboard.Get("virtualpartnersSearchPlaceholder");
            // The search runs only when the flag passed by OnEnterPressed is true; otherwise Enter
            // is ignored.
            SearchInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused) OnSearch();
            });

            SearchButton = UIRect.Create<UIButton>(transform);
            SearchButton.AddComponent<MouseOverPointer>();
            SearchButton.Size = new Vector2(SearchIconSize, SearchIconSize);
            SearchButton.SetCornerRadius(SearchIconSize / 2f);
            // The icon image is given the button's own 24×24 size, so it fills the round button.
            SearchButton.Image.Size = SearchButton.Size;
            SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
            SearchButton.BackgroundColor = Colors.Clear;
            SearchButton.Image.Color = Colors.Black;
            SearchButton.OnClick.AddListener(OnSearch);
        }

        private void TimeClicked()
        {
            WattkgSortButton.Deselect();
            // Passes TimeSortButton.Order; the direction stored on the power button is untouched
            // and comes back into use when that button is chosen again.
            OrderAction?.Invoke(VirtualPartnerOrderBy.Time, TimeSortButton.Order);
        }

        private void WattkgClicked()
        {
            TimeSortButton.Deselect();
            OrderAction?.Invoke(VirtualPartnerOrderBy.Wattkg, WattkgSortButton.Order);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title is Width minus 32 units wide and centred, which leaves 16 units (Inset) on
            // each side; for example, a 600-wide panel gives a 568-wide title starting at 16.
            Title.Size = new Vector2(Width - ItemsHeight, ItemsHeight);
            Title.CenterX = Width / 2f;
            Title.Top = Inset;

            // The field is a fixed 200 units wide and 16 units from the left edge, with its bottom
            // edge at Height − 16.
            SearchInput.Size = new Vector2(SearchInputWidth, ItemsHeight);
            SearchInput.Left = Inset;
            SearchInput.Bottom = Height - Inset;

            SearchButton.CenterY = SearchInput.CenterY;
            // The button sits over the right end of the field, 4 units in from its edge.
            SearchButton.Right = SearchInput.Right - 4f;

            // Each button is trimmed before it is placed, because the next Left depends on the
            // previous Right. For example, with the field spanning 16 to 216, time starts at 232;
            // if time is 94 wide, power starts at 342.
            TimeSortButton.TrimSize(ItemsHeight);
            TimeSortButton.CenterY = SearchInput.CenterY;
            TimeSortButton.Left = SearchInput.Right + Inset;

            WattkgSortButton.TrimSize(ItemsHeight);
            WattkgSortButton.CenterY = TimeSortButton.CenterY;
            WattkgSortButton.Left = TimeSortButton.Right + Inset;
        }

        private void OnSearch()
        {
            // Passes the text unchanged, including an empty string; the callback decides what an
            // empty search means.
            SearchAction?.Invoke(SearchInput.Text);
        }
    }
}
