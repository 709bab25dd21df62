/*
 * Captures camera renders into readable textures. Start looks up the GameObject named
 * "VideoCamera" to use as the AR camera. TakeScreenshot renders that camera at its pixel size,
 * brackets the capture with calls to the AR controller, and discards results that fail a sanity
 * check. The static Capture is also used by the composers to render their overlay cameras.
 */
using Sydenor.UI.AR;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class ScreenshotMaker : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Stays null if no "VideoCamera" object exists at Start, and then TakeScreenshot always
        /// returns null.
        /// </summary>
        private Camera arCamera;

        private void Start()
        {
            var arCameraGo = GameObject.Find("VideoCamera");
            arCamera = arCameraGo == null ? null : arCameraGo.GetComponent<Camera>();
        }

        public Texture2D TakeScreenshot(TrainingARController arController)
        {
            if (arCamera == null)
            {
                Log.Warn("Cannot take screenshot, AR camera not available!");
                return null;
            }

            // Rider titles are forced with false before the render and reset with null after it,
            // so the capture happens between those two calls.
            arController.ForceUpdateRiderTitles(false);
            Texture2D screenshot = CaptureScreenshot(arCamera, arCamera.pixelWidth, arCamera.pixelHeight);
            arController.ForceUpdateRiderTitles(null);

            // The caller owns the returned texture. Invalid captures are destroyed here and
            // reported as null.
            if (!IsCapturedTextureValid(screenshot, arCamera.pixelWidth, arCamera.pixelHeight))
            {
                Log.Warn("Screenshot taken is not valid, ignoring!");
                Destroy(screenshot);
                return null;
            }

            return screenshot;
        }

        private Texture2D CaptureScreenshot(Camera targetCamera, int width, int height)
        {
            Log.Info("Capturing screenshot, camera \"" + targetCamera.name + "\"");
            return Capture(targetCamera, width, height);
        }
        
        /// <summary>
        /// Renders targetCamera once into a render texture and reads the result into a new RGBA32
        /// texture without mipmaps. If the camera already has a target texture, it renders into
        /// that one, which must match width and height or the method returns null. Otherwise it
        /// uses a temporary render texture with a 24-bit depth buffer and destroys it afterwards.
        /// </summary>
        public static Texture2D Capture(Camera targetCamera, int width, int height)
        {
            bool isTargetCameraRenderTextureAvailable = targetCamera.targetTexture != null;
            RenderTexture renderTexture = isTargetCameraRenderTextureAvailable
                                              ? targetCamera.targetTexture
                                              : new RenderTexture(width, height, 24);
            
            if (isTargetCameraRenderTextureAvailable)
            {
                if (renderTexture.width != width || renderTexture.height != height) 
                {
                    Log.Warn("ScreenshotMaker.Capture fail: target render texture dimensions differ from specified parameters!");
                    return null;
                }
            }
            
            Texture2D screenshot = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Rect rect = new Rect(0, 0, width, height);

            targetCamera.targetTexture = renderTexture;
            // ReadPixels reads from the active render texture, so it is set before the read and
            // cleared after it.
            RenderTexture.active = renderTexture;

            targetCamera.Render();
            screenshot.ReadPixels(rect, 0, 0);

            RenderTexture.active = null;
            // The camera's target is restored afterwards: cleared if it had none before the
            // call, kept otherwise.
            targetCamera.targetTexture = isTargetCameraRenderTextureAvailable ? renderTexture : null;

            screenshot.Apply();

            if (!isTargetCameraRenderTextureAvailable)
            {
                Destroy(renderTexture);
            }
            
            return screenshot;
        }
        
        private bool IsCapturedTextureValid(Texture2D texture, int allegedWidth, int allegedHeight)
        {
            // In case of misconfiguration AR camera can render:
            // -> All black texture with alpha = 0 in case if AR camera has RGBA32 as target texture format
            // -> Black texture with random alpha channel if AR camera does not render anything because of wrong mask layer
            
            if (texture == null)
            {
                return false;
            }
            // Rejects sizes under 10 pixels, then sizes that differ from the camera's, then a
            // centre pixel with alpha below 0.5. For 1920x1080, the pixel checked is (960, 540).
            if (allegedWidth < 10 || allegedHeight < 10)
            {
                return false;
            }
            if (texture.width != allegedWidth || texture.height != allegedHeight) 
            {
                return false;
            }
            if (texture.GetPixel(allegedWidth / 2, allegedHeight / 2).a < 0.5f) 
            {
                return false;
            }
            return true;
        }
    }
}
