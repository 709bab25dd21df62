/*
 * Base panel for an activity's career summary: a rounded dark-gray card with a title, a career
 * points label and value, and a coins label and value. Initialize creates and styles the children
 * with texts from the I18n bundles. Set fills in the numbers. LayoutChildren only trims each child
 * to its content, leaving positioning to subclasses, which can also change the card size through
 * ViewWidth and ViewHeight.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Activity.Career
{
    public class ActivityCareerViewBase : UIView
    {
        protected UILabel titleLabel;
        protected UILabel careerPointsLabel;
        protected CareerPointsView careerPointsView;
        protected UILabel coinsLabel;
        protected CoinsView coinsView;

        /// <summary>
        /// The default card is 447 by 186; subclasses override these values, and Initialize applies
        /// them to Size.
        /// </summary>
        protected virtual int ViewWidth => 447;
        protected virtual int ViewHeight => 186;

        protected override void Initialize()
        {
            base.Initialize();
        
            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);
        
            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Text = I18n.General.Get("career");
        
            careerPointsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            careerPointsLabel.name = nameof(careerPointsLabel);
            careerPointsLabel.Color = Colors.White;
            careerPointsLabel.Alignment = TextAnchor.MiddleLeft;
            careerPointsLabel.Text = I18n.Other.Get("experience");
        
            careerPointsView = UIRect.Create<CareerPointsView>(transform);
            careerPointsView.name = nameof(careerPointsView);
            careerPointsView.SetColor(Colors.Yellow);
        
            coinsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            coinsLabel.name = nameof(coinsLabel);
            coinsLabel.Color = Colors.White;
            coinsLabel.Alignment = TextAnchor.MiddleLeft;
            coinsLabel.Text = I18n.Other.Get("coins");
        
            coinsView = UIRect.Create<CoinsView>(transform);
            coinsView.name = nameof(coinsView);
            coinsView.SetColor(Colors.Yellow);
        }
        
        public virtual void Set(int rideCareerPoints, int bonusCareerPoints, int coins)
        {
            // Ride and bonus points are shown as one sum, so 120 and 30 show 150.
            careerPointsView.Set(rideCareerPoints + bonusCareerPoints);
            coinsView.Set(coins);
            // The coins label and value are hidden together when coins is zero and shown for any
            // other amount, negatives included.
            coinsLabel.Hidden = coins == 0;
            coinsView.Hidden = coins == 0;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Trimming has to happen before subclasses position children, because their layouts
            // read the trimmed edges.
            titleLabel.TrimSize();
            
            careerPointsLabel.TrimSize();
            careerPointsView.TrimSize();
            
            coinsLabel.TrimSize();
            coinsView.TrimSize();
        }
    }
}
