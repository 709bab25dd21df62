/*
 * Draws the navigation highlight as two sliced images, Outline and Overlay, extending Expansion
 * units beyond the container on every side. Their sprites come from a static cache keyed by corner
 * radius and expansion, so containers with the same shape share one pair. BeforeContainerMove
 * takes the target node's base color, and SetColors paints the outline in it and the overlay at
 * half its alpha. Subclasses change Expansion, the corner radius or the target item.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigationContainerDefault : UINavigationContainer
    {
        /// <summary>
        /// Used for layout, the corner radius and the sprite cache key.
        /// </summary>
        public virtual float Expansion { get; } = 10;
        public const  float OutlineWidth = 3;
        public UIView       Outline;
        private       Color baseColor;
        public UIView       Overlay;

        protected override void Initialize()
        {
            base.Initialize();

            Outline                = Create<UIView>(transform, "Outline");
            Outline.RaycastTarget = false;
            Outline.ImageComponent.type = Image.Type.Sliced;
            
            Overlay                = Create<UIView>(transform, "Overlay");
            Overlay.RaycastTarget = false;
            Overlay.ImageComponent.type = Image.Type.Sliced;

            baseColor            = UINavigation.DefaultBaseColor;
            SetColors();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: with Expansion 10 and a 200x50 container, both images sit at (-10,-10) with
            // size 220x70.
            Outline.Position = -Vector2.one * Expansion;
            Outline.Size     = Size + Vector2.one * Expansion * 2;

            Overlay.Position = Outline.Position;
            Overlay.Size = Outline.Size;
        }
        
        protected override Vector4 GetCornerRadius(UIView item = null)
        {
            var cornerRadius = base.GetCornerRadius(item);
            // Square corners stay zero; rounded ones grow by Expansion, so a radius of 8 becomes
            // 18 and stays concentric with the item's corner.
            if (cornerRadius != Vector4.zero)
            {
                cornerRadius += Vector4.one * Expansion;
            }

            return cornerRadius;
        }

        /// <summary>
        /// Static, so it is shared by every instance and subclass; entries are never removed.
        /// </summary>
        private static Dictionary<(Vector4 cornerRadius, float expansion), (Sprite Outline, Sprite Overlay)> spriteCache = new Dictionary<(Vector4, float), (Sprite Outline, Sprite Overlay)>();
        
        public override void UpdateCornerRadius(UIView item = null)
        {
            var outline = Outline.ImageComponent;
            var overlay = Overlay.ImageComponent;
            var (outline_sprite, overlay_sprite) = getSprites(item);
            outline.sprite = outline_sprite;
            overlay.sprite = overlay_sprite;
            Outline.ImageComponent.type = Image.Type.Sliced;
        }

        /// <summary>
        /// Half the border width is added only to rounded corners, since the sign of zero is 0. For
        /// example, radius (10,10,0,0) with width 3 becomes (11.5,11.5,0,0).
        /// </summary>
        public static Sprite createBorder(Vector4 cornerRadius, float borderWidth)
        {
            var corners = new Vector4(Math.Sign(cornerRadius.x), Math.Sign(cornerRadius.y), Math.Sign(cornerRadius.z), Math.Sign(cornerRadius.w));
            return UIUtils.CreateSprite(cornerRadius + corners * borderWidth / 2, borderWidth);
        }

        private (Sprite Outline, Sprite Overlay) getSprites(UIView item = null)
        {
            var cornerRadius = GetCornerRadius(item);
            var spriteKey    = (cornerRadius, Expansion);

            if (!spriteCache.ContainsKey(spriteKey))
            {
                // The overlay border is OutlineWidth + Expansion wide, for example 3 + 10 = 13.
                spriteCache.Add(spriteKey, (createBorder(cornerRadius, OutlineWidth), createBorder(cornerRadius, OutlineWidth + Expansion)));
            }
            
            return spriteCache[spriteKey];
        }
     
        public override bool BeforeContainerMove(Node node)
        {
            base.BeforeContainerMove(node);

            baseColor             = node.BaseColor;
            SetColors();

            return true;
        }

        private void SetColors()
        {
            Outline.BackgroundColor = baseColor;
            
            // Same color at half alpha, for example 1 becomes 0.5.
            Overlay.BackgroundColor = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * 0.5f);
        }
    }
}
