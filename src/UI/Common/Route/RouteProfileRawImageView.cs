/*
 * Raw image version of the route profile view: progress is stored in the red channel of its color,
 * it draws with the material loaded from MaterialPath, and the public Color and Tinted setters
 * throw so only Progress changes the color.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileRawImageView : UICachedRawImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();

            // Starts at progress 0.5 with full alpha.
            base.Color = new Color(0.5f, 0.0f, 0.0f, 1.0f);

            RawImage.RawImageComponent.material = Resources.Load<Material>(MaterialPath);
        }

        public float Progress
        {
            get { return Color.r; }
            set
            {
                Color color = Color;
    
                // Values are clamped, e.g. 1.3 stores 1 and -0.2 stores 0.
                color.r = Mathf.Clamp01(value);
                
                base.Color = color;
            }
        }

        public override bool Tinted
        {
            get { return true; }
            set { throw new System.InvalidOperationException("Cannot set Tint for RouteProfileRawImageView"); }
        }

        public override Color Color
        {
            get { return base.Color; }
            set { throw new System.InvalidOperationException("Cannot set Color for RouteProfileRawImageView"); }
        }
    }
}
