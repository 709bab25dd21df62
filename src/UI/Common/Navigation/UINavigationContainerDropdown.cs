/*
 * Makes each dropdown item's toggle a navigation target on its own; node.Rect must be a
 * UIDropdown.
 */
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdown : UINavigationContainerDefault
    {
        public override void InitSubItems(Node node)
        {
            var dropdown = (UIDropdown)node.Rect;
            for (var i = 0; i < dropdown.ItemCount; i++)
            {
                GetNavigation().Add(dropdown.GetItem(i).ToggleComponent);
            }
        }
    }
}
