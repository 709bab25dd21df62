using System;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Easing curves: each maps progress 0..1 to eased progress 0..1.
    /// </summary>
    public static class EasingFunction
    {
        public enum Ease
        {
            /// <summary>Slow at both ends, fastest in the middle (half a cosine wave).</summary>
            EaseInOutSine
        }

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.EaseInOutSine:
                    return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ease));
            }
        }
    }
}
