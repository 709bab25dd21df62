/*
 * Renders the rider model off-screen into a square RenderTexture and shows it in a UIRawImage,
 * letting the user spin it by dragging. Initialize builds a detached container holding a camera
 * and a directional light that both cull to this view's Layer. Setup lets the base classes build
 * the model, moves it into that container and creates the texture on first use.
 * CreateRenderTexture sizes the texture from the view's smaller side in screen pixels and wires it
 * to the camera and the image. Update accumulates the angle that GetModelRotation returns, and
 * enable/disable toggle the container while saving and restoring animator parameters.
 */
using System;
using System.Threading.Tasks;
using PeldaRia.AR;
using PeldaRia.Configurations;
using PeldaRia.UI;
using Caliburn.Micro;
using NLog;
using UnityEngine;
using Logger = NLog.Logger;

namespace Sydenor.UI.Common.Models
{
    public class RenderedRiderModelView : RiderModelView
    {
        /// <summary>
        /// Backs SharedInstance, which creates the view lazily on first access; the Destroy methods
        /// clear it so a later access creates a new one.
        /// </summary>
        private static RenderedRiderModelView instance = null;
        public static  RenderedRiderModelView SharedInstance { get {
            if (instance == null) {
                instance      = Create<RenderedRiderModelView>();
                instance.name = "RenderedRiderModelView_SharedInstance";
            }

            return instance;
        } }

        public IBuildConfig BuildConfig { get; private set; }
        
        
        /// <summary>
        /// The camera and light culling masks are built from this value, so they only see objects
        /// on this layer.
        /// </summary>
        protected override int Layer => 9;
        
        private Transform renderRiderToTextureContainer;
        private Camera    renderCamera;
        private Light     light;
        private RenderTexture renderTexture;
        private UIRawImage rawImage;

        /// <summary>
        /// Angle in degrees about Y: it grows by RotationSpeed degrees per second and drops by the
        /// horizontal mouse delta while dragging.
        /// </summary>
        private float rotation;
        private Vector3 lastMousePosition;
        /// <summary>
        /// True only when the last left or right press began inside rawImage.
        /// </summary>
        private bool overrideRotation;
        private const  float RotationSpeed = 20f;
        private const  int MaxOSXTextureSize = 2048;
        private const  int Antialiasing = 4;
        /// <summary>
        /// Filled in OnDisable and written back to the animator in OnEnable.
        /// </summary>
        private        AnimatorRefresher.AnimatorParamData cachedAnimationData;

        protected override void Initialize()
        {
            base.Initialize();

            BuildConfig = Caliburn.Micro.IoC.Get<IBuildConfig>();

            // The container is a root object, not a child of this view, so OnEnable, OnDisable and
            // OnDestroy handle it explicitly.
            renderRiderToTextureContainer = new GameObject("renderRiderToTextureContainer").GetComponent<Transform>();
            renderRiderToTextureContainer.localPosition = Vector3.left * 100;
            
            // The camera stays inactive until CreateRenderTexture gives it a target, and it clears
            // to transparent so only the model shows in the image.
            renderCamera = new GameObject("renderCamera").AddComponent<Camera>();
            renderCamera.cullingMask = 1 << Layer;
            renderCamera.nearClipPlane = 0.05f;
            renderCamera.farClipPlane = 10f;
            renderCamera.depth = 24;
            renderCamera.backgroundColor = Color.clear;
            renderCamera.clearFlags = CameraClearFlags.SolidColor;
            renderCamera.gameObject.SetActive(false);
            
            var t = renderCamera.transform;
            t.SetParent(renderRiderToTextureContainer, false);
            // Placed 2.10 units in front at a height of 0.79 and turned 180 degrees to face back
            // toward the container origin, where the model sits.
            t.localPosition = new Vector3(0, 0.79f, 2.10f);
            t.localRotation = Quaternion.Euler(0, 180, 0);
            
            light = new GameObject("light").AddComponent<Light>();
            light.type = LightType.Directional;
            light.shadows = LightShadows.None;
            light.cullingMask = 1 << Layer;

            var lt = light.transform;
            lt.parent = renderRiderToTextureContainer;
            lt.localPosition = new Vector3(0, 5f, 0);
            lt.rotation = Quaternion.Euler(33.832306f, 178.36722f, 121.83776f);

            // A child of this view that displays the render texture.
            rawImage = Create<UIRawImage>(transform, "rawImage");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            if (renderRiderToTextureContainer != null) {
                renderRiderToTextureContainer.gameObject.SetActive(true);
            }

            // After re-enabling, the cached parameters are written back before the avatar's
            // animator is reset.
            if (cachedAnimationData != null) {
                var animator = renderRiderToTextureContainer.GetComponentInChildren<Animator>();
                cachedAnimationData.Write(animator);
                renderRiderToTextureContainer.GetComponentInChildren<ARAvatarSetup>().ResetAnimator();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            
            if (renderRiderToTextureContainer != null) {
                var animator = renderRiderToTextureContainer.GetComponentInChildren<Animator>();
                if (animator) {
                    // The state is kept across deactivation and the parameters are also
                    // snapshotted before the container is switched off.
                    animator.keepAnimatorStateOnDisable = true;
                    cachedAnimationData = new AnimatorRefresher.AnimatorParamData();
                    cachedAnimationData.Read(animator);
                }
                renderRiderToTextureContainer.gameObject.SetActive(false);
            }      
        }
        
        /// <summary>
        /// base.OnDestroy destroys the model, which now sits in the container; the texture is
        /// released before the container itself is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            DestroyRenderTexture();

            if (renderRiderToTextureContainer != null) {
                Destroy(renderRiderToTextureContainer.gameObject);
            }
        }

        /// <summary>
        /// Deferred destroy; DestroySharedInstanceImmediate does the same at once. Both clear the
        /// static field.
        /// </summary>
        public static void DestroySharedInstance() {
            if( instance != null ) {
                Destroy( instance.gameObject );
                instance = null;
            }
        }

        public static void DestroySharedInstanceImmediate() {
            if( instance != null ) {
                DestroyImmediate( instance.gameObject );
                instance = null;
            }
        }

        /// <summary>
        /// The base chain builds the model under this view; here it is moved into the container and
        /// reset to sit at its origin with the current rotation.
        /// </summary>
        public override async Task Setup(Backend.Avatar.Model.UserAvatarSetup setup, System.Threading.CancellationToken ct = default)
        {
            await base.Setup(setup, ct);

            if (ct.IsCancellationRequested) {
                return;
            }

            if (model)
            {
                model.transform.parent = renderRiderToTextureContainer;
                model.transform.localRotation = GetModelRotation();
                model.transform.localScale = Vector3.one;
                model.transform.localPosition = Vector3.zero;
            }

            // The texture is made only once here; later size changes rebuild it through Resize.
            if (renderTexture == null)
            {
                CreateRenderTexture();
            }
        }

        /// <summary>
        /// An unchanged size returns early, so repeated layout calls don't rebuild the texture.
        /// </summary>
        public void Resize(float width, float height)
        {
            if (width == Width && height == Height)
            {
                return;
            }

            Size = new Vector2(width, height);
            
            CreateRenderTexture();
            NeedsLayoutChildren = true;
         }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The image first fills the view, and SetNativeAspect then fits it to the square
            // texture, which is then centred.
            rawImage.Size = Size;
            rawImage.SetNativeAspect();
            rawImage.Center = Size / 2;
        }

        /// <summary>
        /// Example: a 400x300 view off OSX, with a canvas scaler matching height, reference height
        /// 1080 and screen height 2160, gives 300 * 2160 / 1080 = 600. On OSX the same view gives
        /// 300, clamped to 1..2048.
        /// </summary>
        private void CreateRenderTexture()
        {
            DestroyRenderTexture();

            var size = Mathf.Min(Width, Height);

            if (BuildConfig.IsOsx) {
                size = Mathf.Clamp(size, 1, MaxOSXTextureSize);
            } else
            {
                var wrapper = base.transform.root.GetComponent<MyCanvasScaler>();
                if (wrapper)
                {
                    // A matchWidthOrHeight above 0.5 scales by height; exactly 0.5 or below scales
                    // by width.
                    if (wrapper.matchWidthOrHeight > 0.5f)
                    {
                        size *= Screen.height / wrapper.referenceResolution.y;
                    }
                    else
                    {
                        size *= Screen.width / wrapper.referenceResolution.x;
                    }
                }
                                
                // The side is kept between 1 and the smaller screen dimension.
                size = Mathf.Clamp(size, 1, Mathf.Min(Screen.height, Screen.width));
            }
            
            var sizeRounded = Mathf.RoundToInt(size);
            
            // ARGB32 keeps the alpha of the transparent clear; there is a 24-bit depth buffer, 4x
            // MSAA and mipmaps.
            renderTexture = new RenderTexture(sizeRounded, sizeRounded, 24, RenderTextureFormat.ARGB32)
            {
                antiAliasing = Antialiasing,
                useMipMap = true
            };

            renderCamera.targetTexture = renderTexture;
            renderCamera.gameObject.SetActive(true);
            rawImage.Texture = renderTexture;
        }

        /// <summary>
        /// The camera is detached and deactivated before the texture is released, so it never
        /// targets a released texture.
        /// </summary>
        private void DestroyRenderTexture()
        {
            if (renderCamera != null)
            {
                renderCamera.targetTexture = null;
                renderCamera.gameObject.SetActive(false);
            }
            if (renderTexture != null)
            {
                renderTexture.Release();
                renderTexture = null;
            }
        }

        protected override void Update()
        {
            base.Update();

            // A left or right press records the start point and decides whether this drag controls
            // the rotation.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                lastMousePosition = Input.mousePosition;
                CheckIfMouseClickIsInRectangle();
            }

            // Example: dragging 30 pixels to the right lowers rotation by 30 degrees. The return
            // skips the automatic spin for that frame.
            if (overrideRotation && (Input.GetMouseButton(0) || Input.GetMouseButton(1)))
            {
                var delta = Input.mousePosition - lastMousePosition;
                lastMousePosition = Input.mousePosition;
                
                rotation -= delta.x;
                return;
            }

            // Example: 0.5 s at 20 degrees per second adds 10 degrees.
            rotation += Time.deltaTime * RotationSpeed;
        }

        private void CheckIfMouseClickIsInRectangle()
        {
            {
                // The press point is converted into rawImage's local space using Camera.main and
                // tested against its rect.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImage.RectTransform, lastMousePosition, Camera.main, out var localPoint);
                overrideRotation = rawImage.RectTransform.rect.Contains(localPoint);
            }
        }

        /// <summary>
        /// Yaw only; RiderModelView applies it to the model each fixed step.
        /// </summary>
        protected override Quaternion GetModelRotation()
        {
            return Quaternion.Euler(0f, rotation, 0f);
        }
    }
}
