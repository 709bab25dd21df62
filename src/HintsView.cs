/*
 * Draws a hint: a translucent arrow at a chosen height on a thin vertical rail, with an italic
 * label to its right. The rail is two 2-unit lines filling the space above and below the arrow.
 * SetHint stores the height and text and flags a relayout, then LayoutChildren places everything
 * from the stored arrowY. SetHint reads the arrow's size, so Initialize must have run first.
 */
using PeldaRia.UI;
using Sydenor.UI;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;

namespace Sydenor
{
    public class HintsView : UIRect
    {
        private UIImage hintArrowImage;
        private UIImage topOfArrow;
        private UIImage bottomOfArrow;

        private UILabel hintLabel;
        private float arrowY;
        
        protected override void Initialize() {
            base.Initialize();

            hintArrowImage = Create<UIImage>(transform, "hintArrowImage");
            hintArrowImage.Sprite = Resources.Load<Sprite>(HintArrowPath);
            // Half the sprite's native size, probably so a 2x asset shows at its intended scale.
            hintArrowImage.Size = hintArrowImage.NativeSize / 2;
            hintArrowImage.Color = Colors.White40;
            
            topOfArrow = Create<UIImage>(transform, "topOfArrow");
            topOfArrow.Color = Colors.White40;
            bottomOfArrow = Create<UIImage>(transform, "bottomOfArrow");
            bottomOfArrow.Color = Colors.White40;

            hintLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            hintLabel.name = "hintLabel";
            hintLabel.Color = Colors.White;
            hintLabel.Alignment = TextAnchor.UpperLeft;
            hintLabel.FontStyle = FontStyles.Italic;
        }

        public void SetHint(float arrowY, string text) {
            // The caller passes the arrow's centre, but the arrow's top is stored. With a 40-high
            // arrow, 200 becomes 180.
            this.arrowY = arrowY - hintArrowImage.Height / 2;
            hintLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            hintArrowImage.Position = new Vector2(0, arrowY);
            // The upper line runs from the view's top down to the arrow's top, so its length
            // equals arrowY.
            topOfArrow.Size = new Vector2(2, arrowY);
            topOfArrow.Position = new Vector2(hintArrowImage.Width - 2, 0);
            // The lower line fills from the arrow's bottom to the view's bottom. With Height 600,
            // arrowY 180 and a 40-high arrow, it is 380 long.
            bottomOfArrow.Size = new Vector2(2, Height - arrowY - hintArrowImage.Height);
            bottomOfArrow.Position = new Vector2(hintArrowImage.Width - 2, hintArrowImage.Bottom);

            // The label's width is capped at the view width minus the 72-unit offset, so text
            // wraps instead of running past the edge.
            hintLabel.TrimSize(Width - LabelOffset);
            hintLabel.CenterY = hintArrowImage.CenterY;
            hintLabel.Left = hintArrowImage.Right + LabelOffset;
        }

        private const int LabelOffset = 72;
        private const string HintArrowPath = "Images/hint-arrow";
    }
}
