using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing text through a TextMeshProUGUI component. Text is measured with a fixed
    /// metric (every character advances 0.55 of the font size, a line is 1.2 font sizes tall), so
    /// a label's preferred and trimmed sizes follow from its text, font size and wrapping.
    /// Wrapping happens when HorizontalOverflow is Wrap or EnableWordWrapping is set. The text takes
    /// no pointer until its raycast target is turned on.
    /// </summary>
    public class UILabel : UIRect
    {
        /// <summary>
        /// Advance of one character, as a fraction of the font size.
        /// </summary>
        public const float CharacterAdvance = 0.55f;

        /// <summary>
        /// Height of one line, as a fraction of the font size.
        /// </summary>
        public const float LineHeight = 1.2f;

        private TextMeshProUGUI textComponent;
        private string text = string.Empty;
        private float fontSize = 16;

        public TextMeshProUGUI TextComponent
        {
            get
            {
                if (textComponent == null)
                {
                    textComponent = GetComponent<TextMeshProUGUI>() ?? gameObject.AddComponent<TextMeshProUGUI>();
                    textComponent.raycastTarget = false;
                }

                return textComponent;
            }
        }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                TextComponent.text = text;
                if (EnableAutoSizing)
                {
                    NeedsLayoutChildren = true;
                }
            }
        }

        public Color Color
        {
            get => TextComponent.color;
            set => TextComponent.color = value;
        }

        public TMP_FontAsset Font
        {
            get => TextComponent.font;
            set => TextComponent.font = value;
        }

        public float FontSize
        {
            get => fontSize;
            set
            {
                fontSize = value;
                TextComponent.fontSize = value;
            }
        }

        public FontStyles FontStyle
        {
            get => TextComponent.fontStyle;
            set => TextComponent.fontStyle = value;
        }

        /// <summary>
        /// When set, the font size shrinks from FontSizeMax down to FontSizeMin until the text
        /// fits the label.
        /// </summary>
        public bool EnableAutoSizing { get; set; }

        public float FontSizeMin { get; set; }

        public float FontSizeMax { get; set; }

        public TextAnchor Alignment { get; set; } = TextAnchor.UpperLeft;

        public HorizontalAlignmentOptions HorizontalAlignment { get; set; }

        public VerticalAlignmentOptions VerticalAlignment { get; set; }

        public HorizontalWrapMode HorizontalOverflow { get; set; } = HorizontalWrapMode.Overflow;

        public VerticalWrapMode VerticalOverflow { get; set; } = VerticalWrapMode.Overflow;

        public TextOverflowModes OverflowMode { get; set; }

        public bool EnableWordWrapping { get; set; }

        public bool RichText { get; set; } = true;

        public float OutlineWidth { get; set; }

        public Color OutlineColor { get; set; }

        /// <summary>
        /// Wrapping width used when the label trims itself; zero means no wrapping there.
        /// </summary>
        public float MaxWidth { get; set; }

        /// <summary>
        /// The font size the text is shown at: FontSize, or with auto-sizing the largest size in
        /// [FontSizeMin, FontSizeMax] whose text fits the current size.
        /// </summary>
        private float EffectiveFontSize
        {
            get
            {
                if (!EnableAutoSizing)
                {
                    return FontSize;
                }

                var size = FontSizeMax;
                while (size > FontSizeMin)
                {
                    var measured = Measure(Wraps ? Width : float.MaxValue, size);
                    if (measured.x <= Width && measured.y <= Height)
                    {
                        break;
                    }

                    size -= 1;
                }

                return Mathf.Max(size, FontSizeMin);
            }
        }

        private bool Wraps => HorizontalOverflow == HorizontalWrapMode.Wrap || EnableWordWrapping;

        /// <summary>
        /// Size the text needs: one line per paragraph, or with wrapping and a MaxWidth, lines no
        /// wider than MaxWidth.
        /// </summary>
        public Vector2 GetTrimmedSize()
        {
            return Measure(Wraps && MaxWidth > 0 ? MaxWidth : float.MaxValue, FontSize);
        }

        /// <summary>
        /// Size the text needs when wrapped (if wrapping is on) within maxWidth.
        /// </summary>
        public Vector2 GetTrimmedSize(float maxWidth)
        {
            return Measure(Wraps ? maxWidth : float.MaxValue, FontSize);
        }

        /// <summary>
        /// Sizes the label to its text.
        /// </summary>
        public void TrimSize()
        {
            Size = GetTrimmedSize();
        }

        /// <summary>
        /// Sizes the label to its text, wrapping (when enabled) and clamping at maxWidth.
        /// </summary>
        public void TrimSize(float maxWidth)
        {
            var size = GetTrimmedSize(maxWidth);
            Size = new Vector2(Mathf.Min(size.x, maxWidth), size.y);
        }

        public void TrimWidth()
        {
            Width = GetTrimmedSize().x;
        }

        /// <summary>
        /// Sets the height the text needs at the current width (wrapping when enabled).
        /// </summary>
        public void TrimHeight()
        {
            Height = Measure(Wraps ? Width : float.MaxValue, FontSize).y;
        }

        /// <summary>
        /// With auto-sizing, the text is shown at the largest size that fits.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (EnableAutoSizing)
            {
                TextComponent.fontSize = EffectiveFontSize;
            }
        }

        /// <summary>
        /// Measures the text at a font size, breaking lines at spaces (or inside a word longer
        /// than a line) so that no line is wider than wrapWidth.
        /// </summary>
        private Vector2 Measure(float wrapWidth, float size)
        {
            var advance = size * CharacterAdvance;
            var lines = new List<int>();
            foreach (var paragraph in text.Split('\n'))
            {
                if (wrapWidth == float.MaxValue)
                {
                    lines.Add(paragraph.Length);
                    continue;
                }

                var maxChars = Mathf.Max(1, Mathf.FloorToInt(wrapWidth / advance + 0.0001f));
                var line = 0;
                foreach (var word in paragraph.Split(' '))
                {
                    var length = word.Length;
                    if (line > 0 && line + 1 + length <= maxChars)
                    {
                        line += 1 + length;
                        continue;
                    }

                    if (line > 0)
                    {
                        lines.Add(line);
                    }

                    while (length > maxChars)
                    {
                        lines.Add(maxChars);
                        length -= maxChars;
                    }

                    line = length;
                }

                lines.Add(line);
            }

            var widest = 0;
            foreach (var count in lines)
            {
                widest = Mathf.Max(widest, count);
            }

            return new Vector2(Mathf.Ceil(widest * advance), Mathf.Ceil(lines.Count * size * LineHeight));
        }
    }
}
