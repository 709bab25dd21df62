/*
 * Renders a personal-records card to a fixed 1200x800 texture. Start instantiates a canvas prefab,
 * points its camera at a render texture of that size and disables the camera. Compose runs as a
 * coroutine and builds a PersonalRecordsView on the canvas. It scales the view, fills it with the
 * records and the route image, waits until the view reports ready, and captures it with
 * ScreenshotMaker.Capture. It passes the new texture to resultAction and destroys the view.
 * OnDestroy releases the render texture and the canvas instance.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.UI.Activity.PreSummaryScreen;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class PersonalRecordsImageComposer : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private Camera uiCamera;
        private Transform uiCanvas;
        
        private PersonalRecordsView personalRecordsView;
        private RenderTexture renderTexture;
        
        private readonly Vector2 imageSize = new Vector2(1200, 800);
        private void Start()
        {
            var prefab = Resources.Load<GameObject>("AnimatedObjects/PersonalRecords/PersonalRecordsCanvas").transform;
            uiCanvas = Instantiate(prefab);
            uiCamera = uiCanvas == null ? null : uiCanvas.GetComponentInChildren<Camera>();
            if (uiCamera != null)
            {
                // Created at imageSize with a 24-bit depth buffer. Capture then accepts only
                // requests of exactly this size from this camera.
                renderTexture = new RenderTexture(Mathf.RoundToInt(imageSize.x), Mathf.RoundToInt(imageSize.y), 24);
                uiCamera.targetTexture = renderTexture;
                uiCamera.enabled = false;
            }
        }
        
        private void OnDestroy()
        {
            if (uiCanvas != null)
            {
                Destroy(renderTexture);
                Destroy(uiCanvas.gameObject);
            }
        }

        public IEnumerator Compose(string routePreviewImageUrl,
                                   List<PersonalRecordItem> records,
                                   UnitSystem unitSystem,
                                   System.Action<Texture2D> resultAction)
        {
            yield return new WaitForEndOfFrame();
            if (uiCamera == null)
            {
                Log.Warn("Composing level up image failed; couldn't create canvas/camera for overlay");
                yield break;
            }

            personalRecordsView = UIRect.Create<PersonalRecordsView>(uiCanvas, "personalRecordsView");
            personalRecordsView.Size = ((RectTransform) uiCanvas.transform).rect.size;
            personalRecordsView.Position = Vector2.zero;
            // The view is laid out as if it were 360 units high, then scaled up to fill the
            // canvas. For example, a canvas 720 high gives a scale of 2, and dividing Size by 2
            // keeps the scaled view the canvas's size.
            var scale = personalRecordsView.Height / 360;
            personalRecordsView.Scale = Vector3.one * scale;
            personalRecordsView.Size /= scale;
            yield return new WaitForEndOfFrame();
            
            personalRecordsView.Url = routePreviewImageUrl;
            personalRecordsView.Set(records, unitSystem);
            // Moves the view hierarchy onto the canvas's layer.
            SetLayerRecursive(personalRecordsView.gameObject, uiCanvas.gameObject.layer);
            // Waits without a time limit until the view reports IsReady, then waits for one more
            // end of frame before capturing.
            yield return new WaitUntil(() => personalRecordsView.IsReady);
            
            yield return new WaitForEndOfFrame();
            uiCamera.enabled = true;
            // Capture keeps the camera's targetTexture, so every Compose call renders through
            // renderTexture.
            var result = ScreenshotMaker.Capture(uiCamera, Mathf.RoundToInt(imageSize.x), Mathf.RoundToInt(imageSize.y));
            uiCamera.enabled = false;


            Destroy(personalRecordsView.gameObject);
            // resultAction receives a new texture, which the caller then owns. The missing-camera
            // exit above does not call it.
            resultAction.Invoke(result);
        }

        private static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (var child in go.GetComponentsInChildren<Transform>())
            {
                if (child.gameObject != go)
                {
                    SetLayerRecursive(child.gameObject, layer);
                }
            }
        }
    }
}
