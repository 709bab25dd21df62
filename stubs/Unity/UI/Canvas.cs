// Stand-in for UnityEngine.UI.CanvasScaler and GraphicRaycaster (Unity UI): the scale of a canvas, and the marker of a canvas that raycasts hit.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sets the scale factor of the canvas on the same object, each frame and on Handle.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>How the scale is chosen.</summary>
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        /// <summary>How the screen is matched to the reference resolution.</summary>
        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        /// <summary>The scale in ConstantPixelSize mode.</summary>
        public float scaleFactor { get; set; } = 1f;

        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;

        /// <summary>0 matches the width, 1 the height, values between blend them.</summary>
        public float matchWidthOrHeight { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        /// <summary>Works out the scale for the current screen and sets it on the canvas.</summary>
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }

            canvas.scaleFactor = uiScaleMode == ScaleMode.ScaleWithScreenSize ? ScaleWithScreenSize() : scaleFactor;
        }

        private float ScaleWithScreenSize()
        {
            if (referenceResolution.x <= 0 || referenceResolution.y <= 0 || Screen.width <= 0 || Screen.height <= 0)
            {
                return 1f;
            }

            var widthScale = Screen.width / referenceResolution.x;
            var heightScale = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(widthScale, heightScale);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(widthScale, heightScale);
                default:
                    // Blends in log space, so halfway between a scale of 0.5 and 2 is 1.
                    var logWidth = Mathf.Log(widthScale, 2);
                    var logHeight = Mathf.Log(heightScale, 2);
                    return Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
            }
        }
    }

    /// <summary>Marks a canvas whose graphics pointer raycasts can hit.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
