// Stand-in for the Unity engine: RectOffset, RectTransformUtility and ScriptableObject.
using System;

namespace UnityEngine
{
    /// <summary>Padding or margins: left, right, top, bottom.</summary>
    [Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }
    }

    /// <summary>
    /// Screen points and RectTransforms. A screen point is taken into the root canvas's space (screen centre at the
    /// canvas's position, pixels divided by its scale factor) and from there into the rectangle's local space.
    /// </summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenToWorld(rect, screenPoint));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }

        private static Vector3 ScreenToWorld(RectTransform rect, Vector2 screenPoint)
        {
            var root = rect.root;
            var canvas = root.GetComponent<Canvas>();
            var scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            var fromCentre = (screenPoint - new Vector2(Screen.width, Screen.height) / 2f) / scale;
            return root.position + (Vector3)fromCentre;
        }
    }

    /// <summary>A data object that is not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
