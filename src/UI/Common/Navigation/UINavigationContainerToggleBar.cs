/*
 * Return, keypad Enter or joystick button 14 advance the targeted toggle bar to its next item,
 * wrapping around.
 */
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerToggleBar : UINavigationContainerDefault
    {
        protected override void Update()
        {
            base.Update();

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.JoystickButton14)) {
                Toggle();
            }
            
        }

        private void Toggle()
        {
            var toggBar       = (UIToggleBar)TargetUIItem();
            var selectedIndex = toggBar.SelectedIndex;
            // Example: with 3 items, index 1 moves to 2, and index 2 wraps to 0 because 3 > 3 is
            // false.
            toggBar.GetItem(toggBar.ItemCount > selectedIndex + 1 ? selectedIndex + 1 : 0).IsOn = true;
        }
    }
}
