/*
 * Implements a pill-shaped sort button with two behaviours. The first click selects it, giving it
 * a yellow fill and black text and icon. Later clicks while it is selected flip Order between
 * ascending and descending and swap the arrow sprite. The owning view calls Deselect when the
 * other sort button is chosen; this restores the white outline look but leaves Order as it is, so
 * re-selecting keeps the last direction. SetIcon reads the sprites loaded in Awake. TrimSize sizes
 * the button to its label plus the icon.
 */
using PeldaRia.UI;
using Sydenor.Backend.Route.VirtualPartner;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersFilterButton : UIButton
    {
        private const int IconSize = 20;

        private const string IconAscending = "Images/Icons/icon-sort-ascending";
        private const string IconDescending = "Images/Icons/icon-sort-descending";

        private static readonly Color SelectedForegroundColor = Colors.Black;
        private static readonly Color SelectedBackgroundColor = Colors.Yellow;

        private static readonly Color DeselectedForegroundColor = Colors.White;
        private static readonly Color DeselectedBackgroundColor = Colors.Clear;

        private Sprite ascendingSprite;
        private Sprite descendingSprite;

        public bool Selected { get; private set; }
        /// <summary>
        /// Setting this property directly does not change the icon; only ToggleOrder and Initialize
        /// call SetIcon.
        /// </summary>
        public VirtualPartnerOrderDirection Order { get; set; }

        protected override void Awake()
        {
            base.Awake();

            ascendingSprite = Resources.Load<Sprite>(IconAscending);
            descendingSprite = Resources.Load<Sprite>(IconDescending);
        }

        protected override void Initialize()
        {
            base.Initialize();

            Label.Font = Fonts.WorkSansBold;
            Label.FontSize = 16;

            IconPosition = IconPosition.Right;
            Space = 4;

            // Every button starts deselected; the owning view then calls Select on the one that
            // should start active.
            Deselect();
            SetIcon();

            Image.Size = new Vector2(IconSize, IconSize);
            OnClick.AddListener(ButtonClick);
        }

        public void Deselect()
        {
            Selected = false;

            BackgroundColor = DeselectedBackgroundColor;
            // The deselected look is an outline: a white 1-unit border around a transparent fill.
            BorderColor = DeselectedForegroundColor;
            BorderWidth = 1;

            Label.Color = DeselectedForegroundColor;
            Image.Color = DeselectedForegroundColor;
        }

        public void Select()
        {
            Selected = true;

            BackgroundColor = SelectedBackgroundColor;
            // The selected look drops the border by setting its width to 0; BorderColor is left
            // unchanged.
            BorderWidth = 0;

            Label.Color = SelectedForegroundColor;
            Image.Color = SelectedForegroundColor;
        }

        private void ButtonClick()
        {
            // A click on an already-selected button reverses the direction. A first click only
            // selects the button and keeps the current Order.
            if (Selected)
            {
                ToggleOrder();
            }
            else
            {
                Select();
            }
        }

        private void ToggleOrder()
        {
            // Any value other than Descending becomes Descending, so the button moves between
            // exactly two states.
            Order = Order == VirtualPartnerOrderDirection.Descending
                ? VirtualPartnerOrderDirection.Ascending
                : VirtualPartnerOrderDirection.Descending;
            SetIcon();
        }

        private void SetIcon()
        {
            Icon = Order == VirtualPartnerOrderDirection.Ascending ? ascendingSprite : descendingSprite;
        }

        public void TrimSize(float height)
        {
            Height = height;
            Label.TrimSize();
            // The width is the label width plus the 20-unit icon plus 24 units of padding; for
            // example, a 50-unit label gives a 94-unit button.
            Width = Label.Width + IconSize + 24f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // A radius of half the height rounds the ends fully; for example, a 32-unit-high
            // button gets a radius of 16.
            SetCornerRadius(Height / 2f);
            Label.TrimSize();
        }
    }
}
