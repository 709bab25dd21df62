/*
 * Highlights the UserView containing the selected node; the target is null when nothing is
 * selected or no such parent exists.
 */
using PeldaRia.UI;
using Sydenor.UI.Dashboard.User;

namespace Sydenor.UI.Common.Navigation {
    public class UINavigationContainerHighlightParent : UINavigationContainerDefault
    {
        public override UIRect TargetUIItem() {
            return GetNavigation().Selected?.Rect.GetComponentInParent<UserView>();
        }
    }
}
