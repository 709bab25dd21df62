/*
 * A small rounded tile that shows one value above its unit. It starts hidden, and Set shows it
 * only when both strings are non-empty, then marks layout dirty so LayoutChildren re-centres both
 * labels.
 */
using PeldaRia.Maths;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class ValueView : UIView
    {
        private const int ViewWidth = 87;
        private const int ViewHeight = 80;
        private const int Inset = 16;

        private UILabel valueLabel;
        private UILabel unitLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Height = ViewHeight;
            Width = ViewWidth;
            
            BackgroundColor = Colors.White40;
            SetCornerRadius(Inset);

            valueLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.Black;
            // The four-digit placeholder is measured once with TrimSize to fix the monospaced
            // value label's width; later texts are not re-measured.
            valueLabel.Text = "9999";
            valueLabel.TrimSize();

            unitLabel = LabelFactory.Create(transform, Inset);
            unitLabel.name = nameof(unitLabel);
            unitLabel.Color = Colors.Black;
            unitLabel.Text = "";

            Hidden = true;
        }

        public void Set(string value, string unit)
        {
            // A value without a unit hides the tile, so a caller that passes "N/A" must also
            // supply a unit for the tile to appear.
            Hidden = string.IsNullOrEmpty(value) || string.IsNullOrEmpty(unit);
            valueLabel.Text = value;
            unitLabel.Text = unit;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            valueLabel.CenterX = Width / 2f;
            valueLabel.Top = Inset;

            // Only the unit label is trimmed on each layout, so its width follows the current unit
            // text before it is centred.
            unitLabel.TrimSize();
            unitLabel.CenterX = Width / 2f;
            unitLabel.Bottom = Height - Inset;
        }
    }
}
