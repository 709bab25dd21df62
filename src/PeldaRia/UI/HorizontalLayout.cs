using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Places views in a row, left to right, spacing apart; inactive views take no place.
    /// </summary>
    public static class HorizontalLayout
    {
        /// <summary>
        /// The views share bounds (in their parent's space, y down): each gets an equal part of
        /// the width less the spacing, and the full height.
        /// </summary>
        public static void LayoutGroup(IEnumerable<UIRect> views, Rect bounds, float spacing = 0)
        {
            var active = views.Where(view => view != null && view.Active).ToList();
            if (active.Count == 0)
            {
                return;
            }

            var width = (bounds.width - spacing * (active.Count - 1)) / active.Count;
            var left = bounds.x;
            foreach (var view in active)
            {
                view.Size = new Vector2(width, bounds.height);
                view.Position = new Vector2(left, bounds.y);
                left += width + spacing;
            }
        }

        /// <summary>
        /// Keeps the views' sizes and lines their top edges up from origin.
        /// </summary>
        public static void LayoutGroup(this IEnumerable<UIRect> views, Vector2 origin, float spacing = 0)
        {
            var left = origin.x;
            foreach (var view in views)
            {
                if (view == null || !view.Active)
                {
                    continue;
                }

                view.Position = new Vector2(left, origin.y);
                left = view.Right + spacing;
            }
        }
    }

    /// <summary>
    /// Camera culling masks by layer.
    /// </summary>
    public static class LayerUtils
    {
        /// <summary>
        /// A culling mask with no layer, so the camera draws nothing.
        /// </summary>
        public const int NothingMask = 0;
    }
}
