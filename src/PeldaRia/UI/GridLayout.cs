using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Places views in rows of a fixed number of columns, left to right and top to bottom;
    /// inactive views take no place.
    /// </summary>
    public static class GridLayout
    {
        /// <summary>
        /// Keeps the views' sizes and lines them up from origin (y down): a row's views sit
        /// horizontalSpacing apart, and each row starts verticalSpacing below the lowest bottom
        /// of the row above.
        /// </summary>
        public static void LayoutGroup(IEnumerable<UIRect> views, Vector2 origin, float verticalSpacing,
            float horizontalSpacing, int columns)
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
                    top = rowBottom + verticalSpacing;
                }

                view.Position = new Vector2(left, top);
                left = view.Right + horizontalSpacing;
                rowBottom = column == 0 ? view.Bottom : Mathf.Max(rowBottom, view.Bottom);
                column++;
            }
        }
    }
}
