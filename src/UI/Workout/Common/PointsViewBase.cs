/*
 * Shows a points amount as a label beside an icon, whose sprite path each subclass supplies
 * through GetIconPath. SetStyle chooses the font and icon sizes, SetIconLocation chooses which
 * side the icon sits on, and LayoutChildren places the two left to right with Space between them.
 * Set writes a formatted amount. AnimateChange counts from the last set amount to a new one over
 * one second, because Update calls Set on each frame while the animation exists. TrimSize has to
 * be called after the text or style changes for the view to match its content.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public abstract class PointsViewBase : UIRect
    {
        private const int NormalFontSize = 24;
        private const int SmallFontSize = 16;
        private const int MediumFontSize = 18;
        private const int TinyFontSize = 14;
        private const int NormalIconSize = 24;
        /// <summary>
        /// Medium uses the same icon size as Normal, so the two styles differ only in font size.
        /// </summary>
        private const int MediumIconSize = 24;
        private const int SmallIconSize = 16;
        private const int DefaultSpace = 8;

        public enum StyleType
        {
            Normal = 0,
            Small = 1,
            Medium = 2,
            Tiny = 3
        }

        public enum IconLocation
        {
            Left = 0,
            Right = 1
        }
        
        private UILabel pointsLabel;
        private UIImage coinImage;
        
        /// <summary>
        /// By default the label comes first and the icon follows on its right.
        /// </summary>
        private IconLocation iconLocation = IconLocation.Right;
        
        private FloatAnimation changeAmountAnimation;
        /// <summary>
        /// Last value passed to Set, and the starting point for AnimateChange.
        /// </summary>
        private int amount;
        
        protected abstract string GetIconPath();

        public float Space { get; set; }
        public bool ShowSign { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            pointsLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            pointsLabel.name = "pointsLabel";
            pointsLabel.Font = Fonts.Workouts.Roboto700;
            pointsLabel.Alignment = TextAnchor.MiddleRight;
            pointsLabel.EnableWordWrapping = false;
            pointsLabel.Color = Colors.White;

            coinImage = Create<UIImage>(transform);
            coinImage.name = "coinImage";
            // GetIconPath is called during Initialize, so an override must not rely on subclass
            // state that is set up later.
            coinImage.Sprite = Resources.Load<Sprite>(GetIconPath());
            coinImage.PreserveAspect = true;

            // The Space setter does not request a relayout, so a later change shows only after
            // TrimSize or another layout pass.
            Space = DefaultSpace;
            
            SetStyle(StyleType.Normal);
        }

        public void SetIconLocation(IconLocation location)
        {
            iconLocation = location;
            NeedsLayoutChildren = true;
        }

        public void SetStyle(StyleType style)
        {
            pointsLabel.FontSize = GetFontSize(style);
            var iconSize = GetIconSize(style);
            coinImage.Size = new Vector2(iconSize, iconSize);
            NeedsLayoutChildren = true;
        }

        public void Set(int amount)
        {
            // The label text changes but the view is not resized; a wider number needs a TrimSize
            // call to fit.
            this.amount = amount;
            pointsLabel.Text = FormatPoints(amount);
        }

        protected override void Update()
        {
            base.Update();

            if (changeAmountAnimation != null)
            {
                // The cast truncates the animated float, so values in between show as whole
                // numbers. The completion callback then sets exactly the target.
                Set((int)(float)changeAmountAnimation.GetValue());
            }
        }
        
        public void AnimateChange(int newAmount)
        {
            // A new call replaces any animation in progress. During an animation, amount holds the
            // value last shown, so the new animation continues from there.
            changeAmountAnimation = new FloatAnimation(amount, newAmount, 1.0f, () =>
            {
                changeAmountAnimation = null;
                Set(newAmount);
            });
        }

        /// <summary>
        /// The amount field is left unchanged, so a later AnimateChange starts from the value last
        /// passed to Set, not from this range.
        /// </summary>
        public void SetCareerPointsRange(int rangeFrom, int rangeTo)
        {
            pointsLabel.Text = $"{FormatPoints(rangeFrom)} - {FormatPoints(rangeTo)}";
        }

        /// <summary>
        /// Only the label is recoloured; the icon keeps its own colours.
        /// </summary>
        public void SetColor(Color color)
        {
            pointsLabel.Color = color;
        }

        public void TrimSize()
        {
            pointsLabel.TrimSize();

            // A label 60×29, Space 8 and an icon 24×24 give a view 92×29.
            Size = new Vector2(pointsLabel.Width + Space + coinImage.Width, Mathf.Max(pointsLabel.Height, coinImage.Height));
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both orders start at x = 0, and both children are vertically centred on the view's
            // mid-height.
            if (iconLocation == IconLocation.Right)
            {
                pointsLabel.Left = 0f;
                pointsLabel.CenterY = Height / 2;

                coinImage.Left = pointsLabel.Right + Space;
                coinImage.CenterY = pointsLabel.CenterY;
            }
            else
            {
                coinImage.Left = 0f;
                coinImage.CenterY = Height / 2;

                pointsLabel.Left = coinImage.Right + Space;
                pointsLabel.CenterY = coinImage.CenterY;
            }
        }

        private static int GetFontSize(StyleType style)
        {
            int fontSize;

            switch (style)
            {
                case StyleType.Normal:
                    fontSize = NormalFontSize;
                    break;
                    
                case StyleType.Small:
                    fontSize = SmallFontSize;
                    break;
                    
                case StyleType.Medium:
                    fontSize = MediumFontSize;
                    break;

                case StyleType.Tiny:
                    fontSize = TinyFontSize;
                    break;

                // Used only for values outside the enum's four members; it falls back to the
                // Normal size.
                default:
                    fontSize = NormalFontSize;
                    break;

            }

            return fontSize;
        }

        private static int GetIconSize(StyleType style)
        {
            int iconSize;

            switch (style)
            {
                case StyleType.Normal:
                    iconSize = NormalIconSize;
                    break;
                    
                case StyleType.Small:
                    iconSize = SmallIconSize;
                    break;
                    
                case StyleType.Medium:
                    iconSize = MediumIconSize;
                    break;

                case StyleType.Tiny:
                    // Tiny pairs the small 16 icon with the 14 font.
                    iconSize = SmallIconSize;
                    break;

                default:
                    iconSize = NormalIconSize;
                    break;

            }

            return iconSize;
        }

        private string FormatPoints(int careerPoints)
        {
            // ShowSign only prepends "+" to the text that CareerHelper produces.
            return (ShowSign ? "+" : string.Empty) + CareerHelper.FormatCareerPoints(careerPoints);
        }
    }
}
