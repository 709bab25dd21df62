/*
 * Shows a row of four ValueView children placed by a horizontal layout group, centred and 20 units
 * apart, without resizing them; callers fill each slot by index through SetValueUnits.
 */
using PeldaRia.UI;

using UnityEngine.UI;

namespace Sydenor.UI.Device
{
    public class DeviceValuesView : UIView
    {
        public const int ValuesCount = 4;

        private HorizontalLayoutGroup layout;
        private readonly ValueView[] valueView = new ValueView[ValuesCount];

        protected override void Initialize()
        {
            base.Initialize();

            layout = AddComponent<HorizontalLayoutGroup>();

            for (var i = 0; i < valueView.Length; i++)
            {
                valueView[i] = UIRect.Create<ValueView>(transform, $"{nameof(valueView)}{i}");
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Children keep their own sizes; the group only positions them.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.spacing = 20;
            layout.childAlignment = UnityEngine.TextAnchor.MiddleCenter;
        }

        public void SetValueUnits(int index, string value, string unit)
        {
            // index must be from 0 to ValuesCount - 1.
            valueView[index].Set(value, unit);
        }
    }
}
