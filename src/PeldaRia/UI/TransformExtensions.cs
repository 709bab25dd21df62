using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// View creation called on the transform the new view goes under.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Same as UIRect.Create: a new T under parent, initialised by the time this returns.
        /// </summary>
        public static T Create<T>(this Transform parent) where T : UIRect
        {
            return UIRect.Create<T>(parent);
        }
    }
}
