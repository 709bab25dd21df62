/*
 * Desktop arrangement of the career card. The points value sits 15 units below its label. The
 * coins pair starts 32 units right of whichever of the points label or value ends further right,
 * so a wide number pushes the coins over.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.Career
{
    public class ActivityCareerViewDesktop : ActivityCareerViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.Layout(0, 0, 0, 0, 15, 20, 0, 0);
        
            careerPointsLabel.Layout(0, 1, 0, 1, 15, 0, 0, 61);
            careerPointsView.Left = careerPointsLabel.Left;
            careerPointsView.Top = careerPointsLabel.Bottom + 15;
        
            var right = Mathf.Max(careerPointsLabel.Right, careerPointsView.Right);
            coinsLabel.Layout(0, 1, 0, 1, right + 32f, 0, 0, 61);
            coinsView.Left = coinsLabel.Left;
            coinsView.Top = coinsLabel.Bottom + 15;
        }
    }
}
