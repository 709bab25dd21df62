/*
 * Desktop level-up screen that sets up Skip/Save button navigation after the shared
 * initialization.
 */
namespace Sydenor.UI.Activity.PreSummaryScreen {
    public class LevelUpScreenDesktop : LevelUpScreenBase
    {
        protected override void Initialize() {
            base.Initialize();
            UpdateNavigation();
        }
    }
}
