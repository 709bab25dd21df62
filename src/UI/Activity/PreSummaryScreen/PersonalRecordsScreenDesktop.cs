/*
 * Desktop personal-records screen that sets up Skip/Save button navigation once the shared
 * initialization is done.
 */
namespace Sydenor.UI.Activity.PreSummaryScreen {
    public class PersonalRecordsScreenDesktop : PersonalRecordsScreenBase
    {
        protected override void Initialize() {
            base.Initialize();
            UpdateNavigation();
        }
    }
}
