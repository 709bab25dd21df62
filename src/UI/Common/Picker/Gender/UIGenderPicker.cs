/*
 * Gender version of the picker: the picker button shows the current gender's icon, and the palette
 * gets one item per GenderViewData, each wired to ItemSelected.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class UIGenderPicker : UIPicker<GenderViewData>
    {
        private UIGenderPickerItem item;

        public override UIPickerItem<GenderViewData> Item
        {
            get
            {
                if (item == null)
                {
                    item = Create<UIGenderPickerItem>(transform);
                }

                return item;
            }
        }

        public override void Set(GenderViewData currentSelectedItem, params GenderViewData[] allItems)
        {
            base.Set(currentSelectedItem, allItems);
            SetItem(currentSelectedItem);
            // Palette items are children of paletteGrid, so together they make up ItemCount.
            foreach (var item in allItems)
            {
                var cachedItem = Create<UIGenderPickerItem>(paletteGrid.transform);
                cachedItem.SetItem(item);
                cachedItem.ItemClickedAction = ItemSelected;
            }
        }

        public override void SetItem(GenderViewData genderData)
        {
            Item.SetItem(genderData);
        }

        /// <summary>
        /// Matches on Gender only, comparing each palette item's Data with the button's Data as
        /// last set by SetItem; with no match, index 0 is used.
        /// </summary>
        protected override int GetSelectedItemIndex()
        {
            for (int i = 0; i < ItemCount; ++i)
            {
                var item = GetPickerItem(i) as UIGenderPickerItem;
                if (item.Data.Gender == (Item as UIGenderPickerItem).Data.Gender)
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
