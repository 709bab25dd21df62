/*
 * Dims the screen around a highlighted target, leaving a rounded, outlined hole. Each Set overload
 * turns a target's position and size into a rect grown by an outset, then passes this view's own
 * Size as the full overlay area to a SlicedImageInQuad. That component is destroyed and re-added
 * on every Set or SetMeshToQuad call. Clear replaces the hole mesh with a plain quad of the
 * outside colour over the whole view.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialOverlayView : UIView
    {
        SlicedImageInQuad image;

        public Vector2 Outset { get; set; } = new Vector2(10f, 10f);
        public Color ColorOutside { get; set; } = Colors.Black70;
        public Color ColorInside { get; set; } = Colors.Black0;
        public Color ColorOutline { get; set; } = Colors.Yellow;
        public string SpritePath { get; set; } = "";
        public int OutlineSize { get; set; } = 2;

        /// <summary>
        /// Last hole rect passed to Set, outset included; SetMeshToQuad and Clear leave it
        /// unchanged.
        /// </summary>
        public Rect Rect { get ; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            
            var mainImage = GetComponent<UnityEngine.UI.Image>();
            if (mainImage)
            {
                // Unity allows only one Graphic per GameObject, so a default Image has to go
                // before SlicedImageInQuad can be added.
                DestroyImmediate(mainImage);
            }
        }

        public void Set(Rect rect, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            Rect = rect;
            RenewImageComponent();
            image.Set(Size, spritePath, cornerSize, outlineSize, rect, colorOutside, colorInside, colorOutline);
        }

        public void Set(UIView uiView, Vector2 outset, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            Set(GetOverlayRect(uiView.Position, uiView.Size, outset), spritePath,  cornerSize, outlineSize, colorOutside, colorInside, colorOutline);
        }

        public void Set(UIView uiView)
        {
            // The corner size uses only the x component of the corner radius plus the outset,
            // rounded up. Example: radius 16 and outset 10 give 26, so the hole's corner stays
            // concentric with the target's.
            Set(GetOverlayRect( uiView.Position, uiView.Size, Outset), SpritePath, Mathf.CeilToInt(uiView.CornerRadius.x + Outset.x), OutlineSize, ColorOutside, ColorInside, ColorOutline);
        }
        
        public void Set(Vector2 position, Vector2 size, Vector4 cornerRadius)
        {
            Set(GetOverlayRect( position, size, Outset), SpritePath, Mathf.CeilToInt(cornerRadius.x + Outset.x), OutlineSize, ColorOutside, ColorInside, ColorOutline);
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            RenewImageComponent();
            image.SetMeshToQuad(size, vertexColor);
        }

        public void SetMeshToQuad(Vector2 size)
        {
            SetMeshToQuad(size, ColorOutside);
        }
        
        public void Clear()
        {
            SetMeshToQuad(Size);
        }

        private void RenewImageComponent()
        {
            image = GetComponent<SlicedImageInQuad>();
            if (image)
            {
                // DestroyImmediate removes the component at once, so the AddComponent below does
                // not meet the one-Graphic limit.
                DestroyImmediate(image);
            }

            image = gameObject.AddComponent<SlicedImageInQuad>();
            image.useSpriteMesh = true;
        }
        
        /// <summary>
        /// Grows the rect by the outset on every side. Example: position (100,200), size (80,40),
        /// outset (10,10) gives Rect(90,190,100,60).
        /// </summary>
        private Rect GetOverlayRect( Vector2 position, Vector2 size, Vector2 outset)
        {
            return new Rect(position - outset, size + (outset*2));
        }
    }
}
