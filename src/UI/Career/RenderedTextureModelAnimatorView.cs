/*
 * Renders a prefab loaded from Resources into an offscreen render texture and shows that texture
 * in this raw image, so a lit, animated 3D model appears inside the UI. Setup builds a parentless
 * container holding a camera, lights and a rotated holder for the model instance. The camera and
 * lights use a culling mask of one layer, which is applied to the whole model hierarchy, so the
 * camera draws only objects on that layer. PlayAnimation and GetCurrentAnimationLength forward to
 * the animation component on the model's root, so Setup must have succeeded first. OnDestroy
 * releases the texture and destroys the container.
 */
using UnityEngine;

namespace Sydenor.UI.Career
{
    public class RenderedTextureModelAnimatorView : PeldaRia.UI.UIRawImageView
    {
        /// <summary>
        /// Found on the instantiated model's root object; stays null if Setup returned early or the
        /// root has no such component.
        /// </summary>
        private AnimatedModelComponent animatedModel;
        private Camera camera;
        /// <summary>
        /// modelContainer carries modelRotation, so the instantiated model keeps its own prefab
        /// transform.
        /// </summary>
        private Transform container, modelContainer, modelTransform;
        private Light[] lights;
        private RenderTexture renderTexture;

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Free up the render texture and the container which the camera renders to
            if (renderTexture)
            {
                renderTexture.Release();
            }

            if (container)
            {
                // Destroying the container also removes its children: the camera, lights and model
                // instance.
                Destroy(container.gameObject);
            }
        }

        protected void Setup(string name, string modelPath, Vector2Int textureSize, Vector3 position, Vector3 modelRotation, int layer, CameraSetup cameraSetup, LightSetup[] lightSetups)
        {
            // The culling masks test each object's own layer, not its parent's, so every
            // descendant must be set.
            void SetLayer(Transform parentTransform)
            {
                parentTransform.gameObject.layer = layer;
                foreach (Transform child in parentTransform)
                {
                    SetLayer(child);
                }
            }

            // Load the model object
            var gameObject = Resources.Load<GameObject>(modelPath);
            if (!gameObject)
            {
                // A missing prefab leaves everything unset, including animatedModel.
                return;
            }

            // Create the renderer
            renderTexture = new RenderTexture(textureSize.x, textureSize.y, 16, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 2
            };
            renderTexture.Create();
            // The raw image shows whatever the camera draws into this texture.
            Texture = renderTexture;

            // Create the container for the camera and model
            container = new GameObject(name).transform;
            // The container has no parent, so this local position is its world position.
            container.localPosition = position;
            modelContainer = new GameObject(name).transform;
            modelContainer.SetParent(container, false);
            modelContainer.localRotation = Quaternion.Euler(modelRotation);

            // Create the lights
            lights = new Light[lightSetups.Length];
            for (int i = 0; i < lightSetups.Length; ++i)
            {
                var setup = lightSetups[i];
                var light = new GameObject("Light " + i).AddComponent<Light>();
                var transform = light.transform;
                // Positions and rotations assigned after parenting are relative to the container.
                transform.SetParent(container);
                // For example, layer 8 gives mask 256, so the light affects only layer 8.
                light.cullingMask = 1 << layer;
                light.type = setup.Type;
                light.intensity = setup.Intensity;
                transform.localPosition = setup.Position;
                light.transform.localRotation = Quaternion.Euler(setup.Rotation);
                lights[i] = light;
            }

            // Create the camera
            camera = new GameObject("Camera").AddComponent<Camera>();
            var cameraTransform = camera.transform;
            cameraTransform.SetParent(container);
            camera.clearFlags = CameraClearFlags.SolidColor;
            // A transparent clear colour means only the model's pixels cover the UI behind it.
            camera.backgroundColor = Color.clear;
            camera.cullingMask = 1 << layer;
            // A FOV of zero or below selects an orthographic projection, whose size is left at its
            // default.
            camera.orthographic = cameraSetup.FOV <= 0;
            if (!camera.orthographic)
            {
                camera.fieldOfView = cameraSetup.FOV;
            }
            cameraTransform.localPosition = cameraSetup.Position;
            cameraTransform.localRotation = Quaternion.Euler(cameraSetup.Rotation);
            camera.targetTexture = renderTexture;

            // Create the model
            modelTransform = Instantiate(gameObject, modelContainer).GetComponent<Transform>();
            SetLayer(modelTransform);

            // Only the root object is searched; a component on a child would not be found.
            animatedModel = modelTransform.GetComponent<AnimatedModelComponent>();

            // Both raycast flags are turned off so the image doesn't take clicks meant for other
            // UI.
            RaycastTarget = false;
            RawImage.RawImageComponent.raycastTarget = false;
        }

        public void PlayAnimation(int id)
        {
            animatedModel.Play(id);
        }

        public float GetCurrentAnimationLength()
        {
            return animatedModel.GetCurrentAnimationLength();
        }
    }
    
    /// <summary>
    /// A FOV of zero or below means orthographic. Position and Rotation (Euler degrees) are
    /// relative to the container.
    /// </summary>
    public readonly struct CameraSetup
    {
        public readonly float FOV;
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        public CameraSetup(float fov, Vector3 position, Vector3 rotation)
        {
            FOV = fov;
            Position = position;
            Rotation = rotation;
        }
    }
    
    /// <summary>
    /// Position and Rotation (Euler degrees) are relative to the container; the light affects only
    /// the setup layer.
    /// </summary>
    public readonly struct LightSetup
    {
        public readonly LightType Type;
        public readonly float Intensity;
        public readonly Vector3 Position;
        public readonly Vector3 Rotation;

        public LightSetup(LightType type, float intensity, Vector3 position, Vector3 rotation)
        {
            Type = type;
            Intensity = intensity;
            Position = position;
            Rotation = rotation;
        }
    }
}
