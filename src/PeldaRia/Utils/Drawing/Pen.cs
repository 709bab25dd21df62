using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
    /// <summary>
    /// Colour and thickness (pixels) of lines drawn into a texture.
    /// </summary>
    public class Pen
    {
        public Pen(Color color, float thickness)
        {
            Color = color;
            Thickness = thickness;
        }

        public Color Color { get; }

        public float Thickness { get; }
    }
}
