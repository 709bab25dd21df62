/*
 * Creates a thin debug bar as a child of this object when it wakes, points its four button
 * callbacks at the handlers below, and re-lays it out whenever this RectTransform is resized so
 * that it spans the full width. F3 shows or hides the bar. The cache and quality buttons push
 * newly created screens onto the ScreensController found in the scene. The garage button adds or
 * removes a GarageManagementView, using the presence of a scene object with that name as the
 * on/off state.
 */
using PeldaRia.UI.Controller;
using UnityEngine;
using Sydenor.UI.DebugBar.Cache;
using Sydenor.UI.DebugBar.Quality;
using PeldaRia.UI;
using Sydenor.DebugBar.Garage;

namespace Sydenor.UI.DebugBar
{
    public class DebugBarController : MonoBehaviourWithLog
    {
        private RectTransform rectTransform;
        private DebugBarView debugBar;
        private ScreensController screensController;

        protected float Width => rectTransform.rect.size.x;
        protected float Height => rectTransform.rect.size.y;

        /// <summary>
        /// The four callbacks are assigned rather than added, so each button has exactly this one
        /// handler.
        /// </summary>
        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            screensController = FindObjectOfType<ScreensController>();

            debugBar = DebugBarView.Create<DebugBarView>(transform);
            debugBar.CacheButtonClicked = ShowCacheScreen;
            debugBar.QualityButtonClicked = ShowQualityScreen;
            debugBar.SimulateLmwButton = LmwButtonSim;
            debugBar.GarageButtonClicked = ToggleGarageManagement;

            LayoutDebugBar();
        }

        void Update()
        {
            // GetKeyUp is true only on the frame the key is released, so holding F3 toggles the
            // bar once.
            if (UnityEngine.Input.GetKeyUp(KeyCode.F3))
            {
                debugBar.Active = !debugBar.Active;
            }
        }

        /// <summary>
        /// Unity calls this when the rect's size changes, so the bar's width keeps matching Width.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            LayoutDebugBar();
        }

        private void LayoutDebugBar()
        {
            // The height is fixed at 15 and only the width follows the container.
            debugBar.Height = 15;
            debugBar.Width = Width;
            debugBar.Position = Vector2.zero;
        }

        public void ShowCacheScreen()
        {
            var cacheScreen = CacheScreenBase.CreateScreen();
            screensController.Push(cacheScreen);
        }

        public void ShowQualityScreen()
        {
            var qualityScreen = QualityScreenBase.CreateScreen();
            screensController.Push(qualityScreen);
        }

        public void LmwButtonSim()
        {
            log.Info("LOW MEMORY WARNING BUTTON PRESS");
        }

        public void ToggleGarageManagement()
        {
            // GameObject.Find matches active objects by name, so this name must match the one
            // passed to UIRect.Create below. Otherwise a second press would create another view
            // instead of removing the first.
            var gameObject = GameObject.Find("GarageManagement");

            if (gameObject != null)
            {
                Destroy(gameObject);
                return;
            }

            var rect = UIRect.Create<GarageManagementView>(transform, "GarageManagement");
            rect.Height = GarageManagementView.InitialSize.y;
            rect.Width = GarageManagementView.InitialSize.x;
            rect.Position = GarageManagementView.InitialPosition;
        }
    }
}
