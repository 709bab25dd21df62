/*
 * Points view that supplies the coin icon's resource path to PointsViewBase.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Common
{
	public class CoinsView : PointsViewBase
	{
		private const string SydenorCoinPath = "Images/Workouts/sydenor-coin";
		
		protected override string GetIconPath()
		{
			return SydenorCoinPath;
		}
	}
}
