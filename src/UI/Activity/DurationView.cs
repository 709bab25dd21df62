/*
 * Shows a duration as a black pill with a clock icon, a caption and a formatted value side by
 * side. The Title setter and Set each write one label and lay out again immediately, so after
 * initialization they can be called in any order and as often as needed.
 */
#nullable enable
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class DurationView : UIView
    {
        private const int ViewWidth = 186;
        private const int ViewHeight = 31;
        private const string IconPath = "Images/Icons/icon-clock";

        private UIImage icon;
        private UILabel titleLabel;
        private UILabel valueLabel;

        public string Title
        {
            set
            {
                titleLabel.Text = value;
                LayoutChildren();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            icon = UIRect.Create<UIImage>(transform);
            icon.name = nameof(icon);
            icon.Sprite = Resources.Load<Sprite>(IconPath);
            icon.Color = Colors.White;
            icon.Size = icon.NativeSize / 2;

            // The caption is created with a size of 10, which the autosizing range below is based
            // on.
            titleLabel = LabelFactory.Create(transform, 10, Fonts.WorkSansBlack);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.White50;
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            titleLabel.EnableAutoSizing = true;
            // Autosizing may shrink the caption by one point, so 10 becomes a range of 9 to 10,
            // letting longer titles fit the 66 width.
            titleLabel.FontSizeMin = titleLabel.FontSize - 1;
            titleLabel.FontSizeMax = titleLabel.FontSize;
            titleLabel.Size = new Vector2(66, ViewHeight);

            valueLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.White;
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.Size = new Vector2(90, ViewHeight);
        }

        public void Set(double value)
        {
            // TimeFormatter turns the raw number into the displayed text; any scaling of units is
            // done there.
            valueLabel.Text = TimeFormatter.Format(value);
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The icon sits 10 from the left edge and is centred vertically.
            icon.Layout(0, 0.5f, 0, 0.5f, anchorX: 10);
            // Anchored to the right with an 87 inset: the right edge sits at 186 - 87 = 99, so the
            // 66-wide caption spans 33 to 99, just left of the value at 101.
            titleLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, 87, 0);
            valueLabel.Layout(0, 0.5f, 0, 0.5f, anchorX: 101);
        }
    }
}
