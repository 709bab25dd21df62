/*
 * Colour version of the picker: the picker button shows the current colour in its Foreground, and
 * the palette gets one swatch per colour, each reporting clicks to ItemSelected. Which swatch gets
 * focus is found by matching colours alone.
 */
using PeldaRia.UI;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Colour
{
    public class UIColorPicker : UIPicker<Color>
    {
        private UIColorPickerItem item;

        /// <summary>
        /// Created on first access under this view's own transform, not inside the palette grid, so
        /// it does not count toward ItemCount.
        /// </summary>
        public override UIPickerItem<Color> Item
        {
            get
            {
                if (item == null)
                {
                    item = Create<UIColorPickerItem>(transform);
                }

                return item;
            }
        }

        /// <summary>
        /// Returns the first swatch whose converted colour equals the button's, or 0 when none
        /// match.
        /// </summary>
        protected override int GetSelectedItemIndex()
        {
            for (int i = 0; i < ItemCount; ++i)
            {
                UIColorPickerItem cachedItem = GetPickerItem(i) as UIColorPickerItem;
                if (GetHtmlConvertedColor(cachedItem.Foreground.BackgroundColor) ==
                    GetHtmlConvertedColor(Item.Foreground.BackgroundColor))
                {
                    return i;
                }
            }

            return 0;
        }

        private Color GetHtmlConvertedColor(Color color)
        {
            color = ColorUtils.FromHex(ColorUtils.ToHexRGB(color));   // get rid of alpha
            return color;
        }

        public override void Set(Color currentSelectedColor, params Color[] allColors)
        {
            base.Set(currentSelectedColor, allColors);
            SetItem(currentSelectedColor);
            foreach (var color in allColors)
            {
                var item = Create<UIColorPickerItem>(paletteGrid.transform);
                item.SetItem(color);
                item.ItemClickedAction = ItemSelected;
            }
        }

        public override void SetItem(Color color)
        {
            Item.Foreground.BackgroundColor = color;
        }
    }
}
