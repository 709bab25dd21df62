using UnityEngine;

namespace Sydenor.UI.Activity.Career
{
    /// <summary>
    /// Narrower variant, 214 wide, of the desktop career card with the same arrangement, except the
    /// coins pair starts only 16 units right of the points column. The base layout runs first, so
    /// children are trimmed before their edges are measured.
    /// </summary>
    public class ActivityCareerViewDesktopCompact : ActivityCareerViewBase
    {
        protected override int ViewWidth => 214;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.Layout(0, 0, 0, 0, 15, 20, 0, 0);
        
            careerPointsLabel.Layout(0, 1, 0, 1, 15, 0, 0, 61);
            careerPointsView.Left = careerPointsLabel.Left;
            careerPointsView.Top = careerPointsLabel.Bottom + 15;
        
            var right = Mathf.Max(careerPointsLabel.Right, careerPointsView.Right);
            coinsLabel.Layout(0, 1, 0, 1, right + 16, 0, 0, 61);
            coinsView.Left = coinsLabel.Left;
            coinsView.Top = coinsLabel.Bottom + 15;
        }
    }
}
