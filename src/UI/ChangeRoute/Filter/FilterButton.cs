/*
 * A pill-shaped toggle button with a text label and no background fill. Selection colors the label
 * and image yellow or white. The label either shrinks to fit short text or becomes a fixed-size
 * box that auto-sizes its font when the text is wider than a target width.
 */
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.ChangeRoute.Filter {
    public class FilterButton : UIButton {
        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Clear;

            Factories.LabelFactory.SetStyle(Label, 19);
            AddComponent<Common.MouseOverPointer>();

            // Overrides the size 19 applied by the label style above, only on the Linux player.
            if (Application.platform == RuntimePlatform.LinuxPlayer) {
                Label.FontSize = 16;
            }

            SetSelected(false);
        }

        public void SetLabel(string label, float targetWidth = 72) {
            Label.Text = label;

            // With the default target of 72, a label measuring 60 wide is simply trimmed to fit,
            // while one measuring 90 wide gets the fixed 72 by 23 box below.
            if (Label.GetTrimmedSize().x <= targetWidth) {
                Label.TrimSize();
                return;
            }

            // if the text overflows, we set a fixed size and enable auto sizing
            Label.Size = new Vector2(targetWidth, 23);
            Label.EnableAutoSizing = true;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
        }

        public void SetSelected(bool selected) {
            Label.Color = selected ? Colors.Yellow : Colors.White;
            Image.Color = selected ? Colors.Yellow : Colors.White;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // Half the shorter side gives fully rounded ends, for example a 80 by 30 button gets
            // radius 15 on every corner.
            CornerRadius = Vector4.one * System.Math.Min(Width, Height) * 0.5f;
        }
    }
}
