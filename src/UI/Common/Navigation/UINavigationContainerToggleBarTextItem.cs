/*
 * Targets the enclosing UIToggleBar rather than the selected item and draws square corners. On
 * each move it selects the bar's Selectable so the bar takes UI focus.
 */
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerToggleBarTextItem : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem()
        {
            // With nothing selected the cast gives null; a selected Rect that is not a
            // UIToggleBarItem makes the cast throw.
            var uiToggleBarItem = (UIToggleBarItem)GetNavigation().Selected?.Rect;
            if (uiToggleBarItem == null)
            {
                return null;
            }
            
            return uiToggleBarItem.GetComponentInParent<UIToggleBar>();
        }

        public override bool BeforeContainerMove(Node node)
        {
            base.BeforeContainerMove(node);

            TargetUIItem().GetComponent<Selectable>().Select();

            return true;
        }
        
        protected override Vector4 GetCornerRadius(PeldaRia.UI.UIView item = null) { return Vector4.zero;}
    }
}
