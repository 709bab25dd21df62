/*
 * Mobile level-up screen with a 48-unit margin and the 16-unit small spacing.
 */
namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class LevelUpScreenMobile : LevelUpScreenBase
  {
    protected override float Margin => 48;
    protected override float Space => SmallSpace;
  }
}
