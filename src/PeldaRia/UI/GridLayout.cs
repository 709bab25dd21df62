using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Places views in a grid, left to right and then row by row; inactive views take no place.
    /// </summary>
    public static class GridLayout
    {
        /// <summary>
        /// Keeps the views' sizes and starts the first row at origin (in the parent's space, y
        /// down). A row holds columns views; the next row starts spacingY below the tallest view of
        /// the row above.
        /// </summary>
        public static void LayoutGroup(this IEnumerable<UIRect> views, Vector2 origin, float spacingX, float spacingY, int columns)
        {
            var left = origin.x;
            var top = origin.y;
            var rowBottom = origin.y;
            var column = 0;
            foreach (var view in views)
            {
                if (view == null || !view.Active)
                {
                    continue;
                }

                if (column == columns)
                {
                    column = 0;
                    left = origin.x;
                    top = rowBottom + spacingY;
                }

                view.Position = new Vector2(left, top);
                left = view.Right + spacingX;
                rowBottom = column == 0 ? view.Bottom : Mathf.Max(rowBottom, view.Bottom);
                column++;
            }
        }
    }
}
