using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A scroll view's bar: a track with a Handle whose length is the visible part of the content
    /// and whose place is the scroll position.
    /// </summary>
    public class UIScrollbar : UIView
    {
        private float visibleFraction = 1;
        private float position;

        public UIView Handle { get; private set; }

        public float Thickness { get; set; } = 6;

        /// <summary>
        /// visibleFraction is viewport over content (0 to 1), position the scroll position from
        /// the start (0 to 1).
        /// </summary>
        public void SetVisiblePart(float visibleFraction, float position)
        {
            this.visibleFraction = Mathf.Clamp01(visibleFraction);
            this.position = Mathf.Clamp01(position);
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Handle = Create<UIView>(transform, "Handle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var vertical = Height > Width;
            if (vertical)
            {
                var length = Height * visibleFraction;
                Handle.Size = new Vector2(Width, length);
                Handle.Position = new Vector2(0, (Height - length) * position);
            }
            else
            {
                var length = Width * visibleFraction;
                Handle.Size = new Vector2(length, Height);
                Handle.Position = new Vector2((Width - length) * position, 0);
            }
        }
    }
}
