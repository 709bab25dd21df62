/*
 * Shrinks both cards to 90 percent, places them 100 units from the top, and sets the
 * quick-settings panel to 120 high.
 */
namespace Sydenor.UI.Dashboard.RideModeSelection {
  public class RideModeSelectionScreenMobile : RideModeSelectionScreenBase {
    protected override void LayoutChildren() {
      base.LayoutChildren();
      trainingView.Height *= 0.9f;
      trainingView.Width *= 0.9f;
      timeTrialView.Height *= 0.9f;
      timeTrialView.Width *= 0.9f;

      trainingView.NeedsLayoutChildren = true;
      timeTrialView.NeedsLayoutChildren = true;
      
      // Re-anchored because shrinking moves the inner edges off the 24-unit gap.
      trainingView.Right = Width / 2 - 12;
      timeTrialView.Left = Width / 2 + 12;
      
      trainingView.Top = 100;
      timeTrialView.Top = 100;

      quickSettingsView.Height = 120;
      quickSettingsView.Bottom = Bottom;
    }
  }
}
