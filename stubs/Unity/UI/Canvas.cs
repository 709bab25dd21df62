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

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;

        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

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

            canvas.scaleFactor = uiScaleMode == ScaleMode.ScaleWithScreenSize ? ScaleWithScreenSize() : 1f;
        }

        private float ScaleWithScreenSize()
        {
            if (referenceResolution.x <= 0 || referenceResolution.y <= 0 || Screen.width <= 0 || Screen.height <= 0)
            {
                return 1f;
            }

            // Blends the width and height scales in log space, so halfway between 0.5 and 2 is 1.
            var logWidth = Mathf.Log(Screen.width / referenceResolution.x, 2);
            var logHeight = Mathf.Log(Screen.height / referenceResolution.y, 2);
            return Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
        }
    }

    /// <summary>Marks a canvas whose graphics pointer raycasts can hit.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
