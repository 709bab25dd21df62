/*
 * Main rider pin: a 39×45 pin with a 20×20 icon inset by 3. A transparent button fills the pin so
 * it can be selected and clicked, and a thin black position bar has its height set by the caller.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinView : RiderPinViewBase
    {
        protected const int width = 39;
        protected const int height = 45;

        private const int iconWidth = 20;
        private const int iconHeight = 20;
        private const int iconInset = 3;

        /// <summary>
        /// Public so MainRiderPinTrainingView can test whether its button is the selected object.
        /// </summary>
        public UIButton Button;
        private UIImage riderPositionBar;

        protected override void Initialize()
        {
            base.Initialize();

            Button = UIRect.Create<UIButton>(transform);
            Button.BackgroundColor = Colors.Clear;
            ButtonFactory.SetStyle(Button, ButtonSize.Plain);
            
            riderPositionBar = UIRect.Create<UIImage>(transform, nameof(riderPositionBar));
            riderPositionBar.Color = Colors.Black;
            riderPositionBar.Size = new Vector2(2, 2);
            // Excluded from raycasts, so the bar does not take pointer hits away from the pin.
            riderPositionBar.ImageComponent.raycastTarget = false;
        }

        public void SetRiderPositionBarHeight(float height)
        {
            riderPositionBar.Height = height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Re-run on every layout so the button keeps matching the pin after edit mode resizes
            // it.
            Button.Size = Size;
            
            riderPositionBar.Layout(0.5f, 1f, 0.5f, 0f);
        }

        protected override Vector2 GetSize()
        {
            return new Vector2(width, height);
        }

        protected override Vector2 GetIconSize()
        {
            return new Vector2(iconWidth, iconHeight);
        }

        protected override int GetIconInset()
        {
            return iconInset;
        }
    }
}
