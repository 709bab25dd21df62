// Stand-in for UnityEngine.UI.Image (Unity UI): a sprite drawn in a rect, simple, sliced, tiled or filled.
namespace UnityEngine.UI
{
    /// <summary>Shows a sprite; its native and preferred size is the sprite's size in pixels.</summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        /// <summary>How the sprite fills the rect.</summary>
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        /// <summary>How a filled image grows with fillAmount.</summary>
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        /// <summary>Start edge of a horizontal fill.</summary>
        public enum OriginHorizontal
        {
            Left,
            Right
        }

        /// <summary>Start edge of a vertical fill.</summary>
        public enum OriginVertical
        {
            Bottom,
            Top
        }

        /// <summary>Start side of a 360-degree radial fill.</summary>
        public enum Origin360
        {
            Bottom,
            Right,
            Top,
            Left
        }

        private Sprite imageSprite;
        private Sprite imageOverrideSprite;
        private float imageFillAmount = 1f;

        public Sprite sprite
        {
            get => imageSprite;
            set
            {
                if (imageSprite != value)
                {
                    imageSprite = value;
                    SetAllDirty();
                }
            }
        }

        /// <summary>Shown instead of sprite while set.</summary>
        public Sprite overrideSprite
        {
            get => imageOverrideSprite != null ? imageOverrideSprite : imageSprite;
            set
            {
                imageOverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type { get; set; } = Type.Simple;

        public bool preserveAspect { get; set; }

        public bool fillCenter { get; set; } = true;

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        /// <summary>Between 0 and 1.</summary>
        public float fillAmount
        {
            get => imageFillAmount;
            set
            {
                imageFillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        public bool fillClockwise { get; set; } = true;

        /// <summary>One of the Origin enums, by the fill method.</summary>
        public int fillOrigin { get; set; }

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        /// <summary>Sizes the rect to the sprite's size in pixels.</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null)
            {
                return;
            }

            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        public virtual float minWidth => 0;

        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width : 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height : 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;
    }

    /// <summary>Shows a texture, or the part of it that uvRect selects.</summary>
    public class RawImage : MaskableGraphic
    {
        private Texture rawTexture;

        public Texture texture
        {
            get => rawTexture;
            set
            {
                if (rawTexture != value)
                {
                    rawTexture = value;
                    SetAllDirty();
                }
            }
        }

        /// <summary>The part of the texture shown, in 0..1 texture coordinates.</summary>
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => rawTexture;

        /// <summary>Sizes the rect to the shown part of the texture in pixels.</summary>
        public override void SetNativeSize()
        {
            if (rawTexture == null || rectTransform == null)
            {
                return;
            }

            rectTransform.sizeDelta = new Vector2(rawTexture.width * uvRect.width, rawTexture.height * uvRect.height);
        }
    }

    /// <summary>Legacy UI text: the text and how it is drawn.</summary>
    public class Text : MaskableGraphic
    {
        private string textValue = string.Empty;

        public virtual string text
        {
            get => textValue;
            set
            {
                textValue = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }

    /// <summary>Clips the children to the shape of its graphic.</summary>
    public class Mask : EventSystems.UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>Clips the children to its rect.</summary>
    public class RectMask2D : EventSystems.UIBehaviour
    {
        public Vector4 padding { get; set; }

        public Vector2Int softness { get; set; }
    }
}
