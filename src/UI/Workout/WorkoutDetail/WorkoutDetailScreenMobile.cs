/*
 * Mobile workout detail screen that keeps all base behavior and only swaps in the mobile marketing
 * dialog.
 */
using Sydenor.UI.Dialog.Marketing;

namespace Sydenor.UI.Workout.WorkoutDetail
{
	public class WorkoutDetailScreenMobile : WorkoutDetailScreenBase
	{
		protected override MarketingDialogBase CreateMarketingDialog()
		{
			return Create<MarketingDialogMobile>();
		}
	}
}
