// Stand-in for UnityEngine.Canvas, UnityEngine.UI.CanvasScaler and GraphicRaycaster (Unity UI): the root of the UI and its scale.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>How a canvas is placed.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>
    /// The root of a UI. A screen-space canvas at the root of the hierarchy covers the screen: its
    /// rect is the screen size divided by the scale factor, scaled back up by the scale factor, so
    /// the UI inside is laid out in reference pixels. It is a script component here, so that the
    /// frame loop tells it when it is enabled.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        private RenderMode mode = RenderMode.ScreenSpaceOverlay;
        private float scale = 1f;

        public RenderMode renderMode
        {
            get => mode;
            set
            {
                mode = value;
                FitScreen();
            }
        }

        public float scaleFactor
        {
            get => scale;
            set
            {
                scale = Mathf.Max(0.01f, value);
                FitScreen();
            }
        }

        /// <summary>Sizes a root screen-space canvas to the screen.</summary>
        internal void FitScreen()
        {
            var rt = transform as RectTransform;
            if (rt == null || mode == RenderMode.WorldSpace || transform.parent != null)
            {
                return;
            }

            var size = new Vector2(Screen.width / scale, Screen.height / scale);
            var scaleVector = new Vector3(scale, scale, scale);
            if (rt.sizeDelta == size && rt.localScale == scaleVector && rt.anchorMin == Vector2.zero && rt.anchorMax == Vector2.zero)
            {
                return;
            }

            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.localScale = scaleVector;
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }

        private void OnEnable()
        {
            FitScreen();
        }
    }
}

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
