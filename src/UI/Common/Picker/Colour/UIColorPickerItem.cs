/*
 * A palette swatch for one colour: its Foreground shows the colour, and a click passes the
 * Foreground's current colour to ItemClickedAction.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Colour
{
    public class UIColorPickerItem : UIPickerItem<Color>
    {
        private const int defaultSize = 50;
        private const int defaultBorderWidth = 3;

        protected override void Initialize()
        {
            base.Initialize();
            OnClick.AddListener(() => { ItemClickedAction?.Invoke(Foreground.BackgroundColor); });
        }

        public override void SetItem(Color color)
        {
            Foreground.BackgroundColor = color;
        }
    }
}
