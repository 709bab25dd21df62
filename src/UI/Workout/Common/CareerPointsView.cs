/*
 * Points view that supplies the career-point icon's resource path to PointsViewBase.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Common
{
	public class CareerPointsView : PointsViewBase
	{
		private const string XPIconPath = "Images/Workouts/career-point";
		
		protected override string GetIconPath()
		{
			return XPIconPath;
		}
	}
}
