/*
 * Info card that shows a career-points figure under the title, horizontally at the left inset.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.UserProfile.Info
{
    public class CareerPointsInfoView : BaseInfoView
    {
        private CareerPointsView careerPointsView;

        protected override void Initialize()
        {
            base.Initialize();

            careerPointsView = UIRect.Create<CareerPointsView>(transform);
        }

        public void SetCareerPoints(int careerPoints)
        {
            careerPointsView.Set(careerPoints);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            careerPointsView.TrimSize();
            careerPointsView.Left = HorizontalInset;
            // Centred between the title's bottom and 8 points above the card's bottom. Example:
            // title bottom 40 on an 88-high card gives (40 + 80) / 2 = 60.
            careerPointsView.CenterY = (titleLabel.Bottom + Height - 8f) / 2f;
        }
    }
}
