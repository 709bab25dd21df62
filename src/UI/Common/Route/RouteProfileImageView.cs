/*
 * Image view that stores route progress in the red channel of its color and draws with the
 * material loaded from MaterialPath; the public Color and Tinted setters throw, so Progress is the
 * way to change the color.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileImageView : UICachedImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();

            // Starts at progress 0.5 with full alpha; base.Color is used because the override's
            // setter throws.
            base.Color = new Color(0.5f, 0.0f, 0.0f, 1.0f);

            Image.ImageComponent.material = Resources.Load<Material>(MaterialPath);
        }

        public float Progress
        {
            get { return Color.r; }
            set
            {
                Color color = Color;
    
                color.r = Mathf.Clamp01(value);
                
                base.Color = color;
            }
        }

        public override bool Tinted
        {
            get { return true; }
            set { throw new System.InvalidOperationException("Cannot set Tint for RouteProfileImageView"); }
        }

        public override Color Color
        {
            get { return base.Color; }
            set { throw new System.InvalidOperationException("Cannot set Color for RouteProfileImageView"); }
        }
    }
}
