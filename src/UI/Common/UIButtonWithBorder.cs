/*
 * Adds a border image over a UIButton. The border is a sliced sprite built to match the button's
 * corner radii and resized with the button on each layout pass.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIButtonWithBorder : UIButton
    {
        private UIImage border;       
        public int BorderSize { get { return borderWidth; } set { borderWidth = value; CreateBorder(); } }
        public Color BorderColor { get { return border.Color; } set { border.Color = value; ; } }
        private int borderWidth =  2;

        protected override void Initialize()
        {            
            base.Initialize();
            // Created in Initialize, so BorderColor and BorderSize need Initialize to have run
            // first.
            border = UIRect.Create<UIImage>(transform);            
            border.ImageComponent.type = UnityEngine.UI.Image.Type.Sliced;
        }

        private void CreateBorder()
        {
            // Math.Sign leaves square corners at zero, so only rounded corners grow. For example,
            // CornerRadius (8,8,0,0) with BorderSize 2 gives (9,9,0,0).
            Vector4 sign = new Vector4(Math.Sign(CornerRadius.x), Math.Sign(CornerRadius.y), Math.Sign(CornerRadius.z), Math.Sign(CornerRadius.w));
            Vector4 size = CornerRadius + sign * BorderSize / 2;         
            border.Sprite = UIUtils.CreateSprite(size, BorderSize);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            border.Size = Size;
        }

    }
}
