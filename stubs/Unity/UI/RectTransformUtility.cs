// Stand-in for UnityEngine.RectTransformUtility (Unity UI module): screen points against RectTransforms.
namespace UnityEngine
{
    /// <summary>
    /// Converts screen points into a RectTransform's local space. The canvases here are screen-space
    /// overlays, so a world position is a screen position in pixels and the camera is not used.
    /// </summary>
    public static partial class RectTransformUtility
    {
        /// <summary>The screen point in the rect's local space.</summary>
        internal static Vector2 ScreenPointToLocalPoint(RectTransform rect, Vector2 screenPoint)
        {
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return new Vector2(local.x, local.y);
        }

        /// <summary>Whether the screen point lies inside the rect.</summary>
        internal static bool ContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(ScreenPointToLocalPoint(rect, screenPoint));
        }
    }
}
