/*
 * Creates checkbox toggles and switches. Create styles a toggle as a white rounded box with a
 * black rounded checkmark and trims it to fit. CreateSwitch applies no styling. CreateNewSwitch
 * builds on it and sizes a pill-shaped switch.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class ToggleFactory
    {
        public static readonly Vector2 BackgroundSize = new Vector2(30, 30);
        public static readonly Vector2 CheckmarkSize = new Vector2(20, 20);
        public const float BackgroundCornerRadius = 8;
        public const float CheckmarkCornerRadius = 5;
        /// <summary>
        /// Gap between box and label in a toggle; it is also used as the switch handle's width and
        /// height.
        /// </summary>
        public const float Space = 20;

        public static UIToggle Create(Transform parent, string text)
        {
            var toggle = UIRect.Create<UIToggle>(parent);
            toggle.Text = text;
            // Styling comes before TrimSize, so the trim uses the final box, checkmark and label
            // sizes.
            SetStyle(toggle);
            toggle.TrimSize();
            toggle.AddComponent<MouseOverPointer>();
            return toggle;
        }
        
        public static UISwitch CreateSwitch(Transform parent, string name = null)
        {
            var toggle = UIRect.Create<UISwitch>(parent, name);
            
            toggle.AddComponent<MouseOverPointer>();
            
            return toggle;
        }
        
        /// <summary>
        /// A radius of 12 is half the 24-unit height, which gives round ends. The 20 by 20 handle
        /// leaves 2 units above and below.
        /// </summary>
        public static UISwitch CreateNewSwitch(Transform parent)
        {
            var toggle = CreateSwitch(parent);
            toggle.Size = new Vector2(42, 24);
            toggle.SetCornerRadius(12);
            toggle.Handle.Size = new Vector2(Space, Space);
            return toggle;
        }

        public static void SetStyle(UIToggle toggle)
        {
            toggle.Background.Size = BackgroundSize;
            toggle.Background.SetCornerRadius(BackgroundCornerRadius);
            toggle.Background.BackgroundColor = Colors.White;
            toggle.Checkmark.Size = CheckmarkSize;
            toggle.Checkmark.SetCornerRadius(CheckmarkCornerRadius);
            toggle.Checkmark.BackgroundColor = Colors.Black;
            LabelFactory.SetStyle(toggle.Label);
            toggle.Space = Space;
        }
    }
}
