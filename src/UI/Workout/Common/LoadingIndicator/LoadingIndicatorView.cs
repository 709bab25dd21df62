/*
 * Loads the bike loader prefab from Resources and instantiates it as a child. On each layout it
 * scales the prefab uniformly to fit this rect, using the native size constants below to choose
 * the scale and the offset.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class LoadingIndicatorView : UIRect
    {
        #region Fields

        private Transform prefabInstance;

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            prefabInstance = (Instantiate(Resources.Load("AnimatedObjects/Loading Icon/BikeLoaderPrefab"), transform) as GameObject).transform;
        }

        #endregion

        #region LayoutChildren

        // The animation resource has size 592.5x279
        private const float DefaultWidth = 592.5f;
        private const float DefaultHeight = 279;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var widthScale = Width / DefaultWidth;
            var heightScale = Height / DefaultHeight;

            // The smaller ratio wins so the animation keeps its aspect ratio. For example, a
            // 200x200 rect gives ratios 0.338 and 0.717, so the scale is 0.338 and the shift
            // downward is (0.717 - 0.338) / 2 * 279 ≈ 53.
            if (widthScale > heightScale)
            {
                prefabInstance.localScale = Vector3.one * heightScale;
                prefabInstance.transform.localPosition = Vector3.right * ((widthScale - heightScale) / 2) * DefaultWidth;
            }
            else
            {
                prefabInstance.localScale = Vector3.one * widthScale;
                prefabInstance.transform.localPosition = Vector3.down * ((heightScale - widthScale) / 2) * DefaultHeight;
            }
        }

        #endregion
    }
}
