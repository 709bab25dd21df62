/*
 * Desktop variant of the last-activities screen. It hides the training diary button, shrinks the
 * empty panel to 368 by 95, centres its label, and adds no diary node to the controller
 * navigation.
 */
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity
{
    public class LastActivitiesScreenAppleTv : LastActivitiesScreenDesktop
    {
        protected override void Initialize()
        {
            base.Initialize();

            noActivitiesView.Size = new Vector2(368, 95);
            trainingDiaryButton.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            noActivitiesLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        protected override void SetDiaryNavigation(Node close)
        {
        }
    }
}
