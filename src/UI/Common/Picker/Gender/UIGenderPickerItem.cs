/*
 * A gender palette item: a centred icon on a black Foreground, tinted by gender, with a click
 * passing the stored Data to ItemClickedAction.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender
{
    public class UIGenderPickerItem : UIPickerItem<GenderViewData>
    {
        public GenderViewData Data { get; private set; }

        private UIImage icon;

        protected override void Initialize()
        {
            base.Initialize();
            icon = Create<UIImage>(Foreground.transform);
            Foreground.BackgroundColor = Colors.Black;
            OnClick.AddListener(() => { ItemClickedAction?.Invoke(Data); });
        }

        /// <summary>
        /// Until this runs, a click passes null Data. The icon is drawn at half its native size, so
        /// a 64 by 64 sprite shows at 32 by 32.
        /// </summary>
        public override void SetItem(GenderViewData item)
        {
            Data = item;
            icon.Sprite = item.Icon;
            icon.Size = icon.NativeSize / 2.0f;
            icon.Color = GetIconColor(item.Gender);
        }

        private Color GetIconColor(Backend.User.UserGender gender)
        {
            switch(gender)
            {
                case Backend.User.UserGender.Male:
                    return Colors.Blue;
                case Backend.User.UserGender.Female:
                    return Colors.Pink;
                default:
                    return Colors.White;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            icon.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}
