/*
 * Overlays a level-up notification onto an existing screenshot. Start instantiates a canvas prefab
 * that has its own camera, then disables that camera. Compose runs as a coroutine and builds the
 * notification on that canvas. It renders the camera at the screenshot's size through
 * ScreenshotMaker.Capture and alpha-blends the result onto the screenshot in place. It then passes
 * the screenshot to ImageProcessor.PrepareImageForPosting and hands the same texture to
 * resultAction. Compose depends on Start having run, and OnDestroy removes the canvas instance.
 */
using PeldaRia.Logging;
using UnityEngine;
using System.Collections;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Career.Levels;
using PeldaRia.Scripts.Utils.Image;
using Sydenor.UI.Training.Notifications.Basic;
using PeldaRia.UI;

namespace Sydenor.UI.Training
{
    public class LevelUpScreenshotComposer : MonoBehaviour
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private Camera uiCamera;
        private Transform uiCanvas;

        private void Start()
        {
            var prefab = Resources.Load<GameObject>("AnimatedObjects/LevelUp/LevelUpCanvas").transform;
            uiCanvas = Instantiate(prefab);
            // If the prefab yields no camera, uiCamera stays null, and every later Compose call
            // logs a warning and exits.
            uiCamera = uiCanvas == null ? null : uiCanvas.GetComponentInChildren<Camera>();
            if (uiCamera != null)
            {
                // The camera is kept off so that it is enabled only around the capture in Compose.
                uiCamera.enabled = false;
            }
        }
        
        private void OnDestroy()
        {
            if (uiCanvas != null)
            {
                Destroy(uiCanvas.gameObject);
            }
        }

        /// <summary>
        /// The screenshot is consumed. On success it is changed in place and passed to
        /// resultAction. On the missing-camera or missing-level exits it is destroyed, and
        /// resultAction is not called on any early exit.
        /// </summary>
        public IEnumerator Compose(Texture2D screenshot,
                                   CareerLevelChange levelChangedInfo,
                                   System.Action<Texture2D> resultAction)
        {
            yield return new WaitForEndOfFrame();
            if (uiCamera == null)
            {
                Log.Warn("Composing level up image failed; couldn't create canvas/camera for overlay");
                Destroy(screenshot);
                yield break;
            }
            if (screenshot == null)
            {
                Log.Warn("Composing level up image failed; no screenshot");
                yield break;
            }
            if (levelChangedInfo == null)
            {
                Log.Warn("Composing level up image failed; no level change info");
                
                Destroy(screenshot);
                yield break;
            }

            BasicNotificationContentView notification = CreateNotification(levelChangedInfo);
            // Gives the newly created notification a frame to build before the camera renders it.
            yield return new WaitForEndOfFrame();
            
            uiCamera.enabled = true;
            // The overlay is captured at the screenshot's own size, so BlendOn can read both
            // textures with the same x and y.
            var snapshot = ScreenshotMaker.Capture(uiCamera, screenshot.width, screenshot.height);
            uiCamera.enabled = false;
            
            Destroy(notification.gameObject);
            BlendOn(screenshot, snapshot);
            Destroy(snapshot);

            ScaleDown(screenshot);
            
            resultAction.Invoke(screenshot);
        }
        
        private void ScaleDown(Texture2D image)
        {
            ImageProcessor.PrepareImageForPosting(image);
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

        private BasicNotificationContentView CreateNotification(CareerLevelChange levelChangedInfo)
        {
            var notification = UIRect.Create<BasicNotificationContentView>(uiCanvas, "levelUpNotification");
            notification.Size = new Vector2(560, 124);
            (notification.transform as RectTransform).anchorMin = new Vector2(0.5f, 1);
            (notification.transform as RectTransform).anchorMax = new Vector2(0.5f, 1);

            var newLevel = levelChangedInfo.NewLevel;
            var currentLevel = levelChangedInfo.CurrentMainLevel;
            int newIndex = levelChangedInfo.NewLevelIndex;

            string title = I18n.Training.Get("levelUpNotificationText");
            // The subtitle shows a one-based number, so a NewLevelIndex of 2 gives the level title
            // followed by 3.
            string subtitle = string.Format("{0} {1}", currentLevel.Title, newIndex + 1);
            string badgeImagePath = currentLevel.BadgeData.Url;
            Color titleColor = currentLevel.GetColor();

            notification.Set(new BasicNotificationData
            {
                Text = title,
                Title = subtitle,
                TitleColor = titleColor,
                Url = badgeImagePath
            });
            notification.SetPreferredSizes();
            // The anchors are at top centre, so x = -Width/2 centres the notification
            // horizontally, and y = 60 sets its vertical offset from that edge.
            notification.Position = new Vector2(-notification.Width / 2, 60);
            // Moves the whole notification hierarchy onto this component's layer.
            SetLayerRecursive(notification.gameObject, gameObject.layer);
            return notification;
        }

        /// <summary>
        /// Treats the base as opaque and mixes in each overlay pixel by its alpha. For example, a
        /// base grey of 0.2 under white at alpha 0.5 becomes 0.6. Overlay pixels with alpha 0 leave
        /// the base colour as it was, except that its alpha is forced to 1. The layer must be at
        /// least as large as texture.
        /// </summary>
        private void BlendOn(Texture2D texture, Texture2D layer)
        {
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    var underPixel = texture.GetPixel(x, y);
                    underPixel = new Color(underPixel.r, underPixel.g, underPixel.b, 1);

                    var overPixel = layer.GetPixel(x, y);
                    if (overPixel.a > 0)
                    {
                        underPixel = Color.Lerp(underPixel, new Color(overPixel.r, overPixel.g, overPixel.b, 1), overPixel.a);
                    }
                    texture.SetPixel(x, y, underPixel);
                }
            }
            
            // Apply uploads the SetPixel changes, so the texture handed on shows the blended
            // image.
            texture.Apply();
        }
    }
}
