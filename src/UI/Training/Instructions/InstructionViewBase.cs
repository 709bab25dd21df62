/*
 * A rounded, dark panel showing one centered, word-wrapped white label with an instruction's text.
 * After Initialize, TrimSize sets the panel width to the smaller of the offered width and the
 * subclass's GetMaxWidth. It then wraps the label inside the Inset padding and sets the height to
 * the label height plus padding. LayoutChildren keeps the label centered.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
    public abstract class InstructionViewBase : UIView
    {
        /// <summary>
        /// Padding on each side of the label, default 18.
        /// </summary>
        private int inset = 18;
        
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();
            
            SetCornerRadius(16);
            BackgroundColor = Colors.Black80;    
            
            label = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            label.EnableWordWrapping = true;
            label.Color = Colors.White;
            label.Alignment = TextAnchor.MiddleCenter;
            label.HorizontalOverflow = HorizontalWrapMode.Wrap;
        }
        
        public string Text
        {
            get => label.Text;
            set => label.Text = value;
        }
        
        public float FontSize
        {
            get => label.FontSize;
            set => label.FontSize = value;
        }

        public int Inset
        {
            get => inset;
            set => inset = value;
        }

        public void TrimSize(float widthAvailable)
        {
            // For example, with 1000 offered, a maximum of 876 and an inset of 18, the label is
            // trimmed to 840 and the panel is 876 wide.
            float possibleWidth = Mathf.Min(widthAvailable, GetMaxWidth());
            
            label.TrimSize(possibleWidth - 2 * Inset);
            Size = new Vector2(possibleWidth, label.Height + 2 * Inset);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            label.Center = Size / 2;
        }
        
        protected abstract float GetMaxWidth();
    }
}
