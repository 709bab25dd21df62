// Stand-in for the Unity engine: Canvas (the root of a UI tree) and the text layout enums of the engine core.
namespace UnityEngine
{
    /// <summary>
    /// The root of a UI tree. A screen-space canvas without a parent canvas covers the screen: its RectTransform's
    /// rect is the screen size divided by scaleFactor.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        /// <summary>Whether a nested canvas is drawn by its own sortingOrder instead of in its parent's draw order.</summary>
        public bool overrideSorting { get; set; }

        /// <summary>The canvas's order among canvases: one with a higher order is drawn over one with a lower.</summary>
        public int sortingOrder { get; set; }

        private float scale = 1f;

        /// <summary>The scale from canvas units to screen pixels (set by a canvas scaler).</summary>
        public float scaleFactor
        {
            get => scale;
            set
            {
                if (scale == value)
                {
                    return;
                }
                scale = value;
                if (transform is RectTransform rt)
                {
                    RectTransform.NotifyDimensionsChanged(rt);
                }
            }
        }
    }

    /// <summary>Where a canvas is drawn.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>What text does at the horizontal edge of its rectangle.</summary>
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    /// <summary>What text does at the vertical edge of its rectangle.</summary>
    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}
