using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// An icon followed by a label, Space apart, vertically centred; the pair is placed at the
    /// left, centre or right of the view by HorizontalAlignment. TrimSize fits the view to the
    /// pair.
    /// </summary>
    public class UIImageLabel : UIView
    {
        private float space = 6;
        private HorizontalAlignment horizontalAlignment;

        public UIImage Image { get; private set; }

        public UILabel Label { get; private set; }

        public string Text
        {
            get => Label.Text;
            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// The icon, shown at its native size; hidden while no sprite is set.
        /// </summary>
        public Sprite Sprite
        {
            get => Image.Sprite;
            set
            {
                Image.Sprite = value;
                Image.Active = value != null;
                Image.SetNativeSize();
                NeedsLayoutChildren = true;
            }
        }

        public float Space
        {
            get => space;
            set
            {
                space = value;
                NeedsLayoutChildren = true;
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => horizontalAlignment;
            set
            {
                horizontalAlignment = value;
                NeedsLayoutChildren = true;
            }
        }

        private float ContentWidth => Image.Active ? Image.Width + Space + Label.Width : Label.Width;

        /// <summary>
        /// Trims the label to its text and fits the view to the icon and the label.
        /// </summary>
        public void TrimSize()
        {
            Label.TrimSize();
            var height = Image.Active ? Mathf.Max(Image.Height, Label.Height) : Label.Height;
            Size = new Vector2(ContentWidth, height);
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Image = Create<UIImage>(transform, "Image");
            Image.Active = false;
            Label = Create<UILabel>(transform, "Label");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float left;
            switch (HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    left = (Width - ContentWidth) / 2;
                    break;
                case HorizontalAlignment.Right:
                    left = Width - ContentWidth;
                    break;
                default:
                    left = 0;
                    break;
            }

            if (Image.Active)
            {
                Image.Left = left;
                Image.CenterY = Height / 2;
                left = Image.Right + Space;
            }

            Label.Left = left;
            Label.CenterY = Height / 2;
        }
    }
}
