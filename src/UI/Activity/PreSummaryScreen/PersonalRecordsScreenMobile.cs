/*
 * Mobile personal-records screen with a 48-unit margin and 16-unit spacing.
 */
namespace Sydenor.UI.Activity.PreSummaryScreen
{
  public class PersonalRecordsScreenMobile : PersonalRecordsScreenBase
  {
    protected override float Margin => 48;
    protected override float Space => SmallSpace;
  }
}
