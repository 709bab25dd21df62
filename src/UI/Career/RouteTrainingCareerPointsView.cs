/*
 * Draws a career points indicator for route training: a black rounded background anchored to the
 * right edge, with a coin icon at the far right, a progress ring centred on the coin and the
 * points label to the ring's left. The base class builds the icon, ring and label from the sizes
 * and font given by the overridden properties. SetProgress refits the label to its text and
 * requests a relayout, so the background width follows the number of digits.
 */
using PeldaRia.UI;
using Sydenor.UI.Workout.Career;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Career
{
    public class RouteTrainingCareerPointsView : BaseTrainingCareerPointsView
    {
        private const float DefaultHeight = 44;
        private const float HorizontalInset = 8.5f;
        private const float HorizontalSpacer = 10;
        private const float CoinSize = 28;
        private const int DefaultProgressBarDiameter = 40;
        private const float DefaultProgressBarThickness = 3;

        private UIView backgroundView;

        protected override Vector2 IconViewSize => new(CoinSize, CoinSize);
        protected override int ProgressBarDiameter => DefaultProgressBarDiameter;
        protected override float ProgressBarThickness => DefaultProgressBarThickness;
        protected override Vector2 PointsLabelSize => Vector2.zero;
        protected override TMP_FontAsset PointsLabelFont => Fonts.WorkSansBold;
        protected override int PointsLabelFontSize => 19;

        protected override void Initialize()
        {
            base.Initialize();

            // Width starts at zero; everything is anchored to the right edge through Width.
            Size = new Vector2(0, DefaultHeight);

            // Create the background
            backgroundView = UIRect.Create<UIView>(transform);
            backgroundView.BackgroundColor = Colors.Black;
            backgroundView.Height = Height;
            backgroundView.SetCornerRadius(float.MaxValue);
            // As the first sibling, it is drawn behind the icon, ring and label.
            backgroundView.SetAsFirstSibling();
        }
        
        public override void SetProgress(int careerPoints, float levelProgress, Color currentLevelColor)
        {
            base.SetProgress(careerPoints, levelProgress, currentLevelColor);
            
            // Refitting here lets LayoutChildren size the background from the current text width.
            careerPointsLabel.TrimSize();
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // For example, a 40 ring and a 30-wide label give 17 + 10 + 40 + 30 = 97.
            backgroundView.Width = 2 * HorizontalInset + HorizontalSpacer + progressBarImage.Width + careerPointsLabel.Width;

            var halfHeight = Height * 0.5f;
            // With Width 200, the icon's right edge is at 191.5 and its centre at 177.5. The ring
            // spans 157.5 to 197.5, the label ends at 147.5, and the background spans 103 to 200.
            backgroundView.Right = Width;
            iconView.CenterY = halfHeight;
            iconView.Right = Width - HorizontalInset;
            progressBarImage.Center = iconView.Center;
            careerPointsLabel.CenterY = halfHeight;
            careerPointsLabel.Right = progressBarImage.Left - HorizontalSpacer;
        }
    }
}
