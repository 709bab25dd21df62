/*
 * The highlight sits 2 units inside the item, with a fixed radius of 10 on every corner.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDropdownItem : UINavigationContainerDefault
    {
        public override float Expansion { get; } = -2;

        protected override Vector4 GetCornerRadius(PeldaRia.UI.UIView item = null)
        {
            return Vector4.one * 10;
        }
    }
}
