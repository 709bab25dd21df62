// Stand-in for TextMesh Pro texts (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro): the text and its style,
// with a preferred size measured at a fixed width per character.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text and how it is drawn. Nothing is rendered; the preferred size is measured with rich
    /// text tags left out, every character CharacterWidth em wide and each line LineHeight em
    /// high, wrapping at spaces when word wrapping is on.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        /// <summary>Width of every character, in em (font size).</summary>
        public const float CharacterWidth = 0.5f;

        /// <summary>Height of a line, in em (font size).</summary>
        public const float LineHeight = 1.2f;

        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        private string textValue = string.Empty;
        private Material instanceMaterial;

        public virtual string text
        {
            get => textValue;
            set
            {
                textValue = value ?? string.Empty;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMax { get; set; } = 72f;

        /// <summary>When on, the text is measured at fontSizeMax.</summary>
        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool enableWordWrapping { get; set; } = true;

        /// <summary>Extra space between lines, in hundredths of an em.</summary>
        public float lineSpacing { get; set; }

        /// <summary>Space kept free inside the rect: left, top, right, bottom.</summary>
        public Vector4 margin { get; set; }

        /// <summary>This text's own copy of its material.</summary>
        public Material fontMaterial
        {
            get
            {
                if (instanceMaterial == null && material != null)
                {
                    instanceMaterial = new Material(material);
                }

                return instanceMaterial;
            }
            set => instanceMaterial = value;
        }

        /// <summary>Width of the text on one line per paragraph, with the margins.</summary>
        public virtual float preferredWidth => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x;

        /// <summary>Height of the text wrapped at the rect's width, with the margins.</summary>
        public virtual float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                var width = rt != null ? rt.rect.width : float.PositiveInfinity;
                return GetPreferredValues(text, width, float.PositiveInfinity).y;
            }
        }

        public virtual float minWidth => 0;

        public virtual float flexibleWidth => -1;

        public virtual float minHeight => 0;

        public virtual float flexibleHeight => -1;

        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        /// <summary>
        /// The preferred width and height of a text in this style, wrapped at the given width
        /// (less the margins) when word wrapping is on.
        /// </summary>
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            var size = enableAutoSizing ? fontSizeMax : fontSize;
            var shown = RichTextTag.Replace(value ?? string.Empty, string.Empty);
            if (shown.Length == 0)
            {
                return new Vector2(margin.x + margin.z, margin.y + margin.w);
            }

            var charWidth = size * CharacterWidth;
            var maxChars = enableWordWrapping && !float.IsInfinity(width) && charWidth > 0
                ? Math.Max(1, (int)Math.Floor((width - margin.x - margin.z) / charWidth))
                : int.MaxValue;

            var lines = new List<int>();
            foreach (var paragraph in shown.Split('\n'))
            {
                WrapParagraph(paragraph.TrimEnd('\r'), maxChars, lines);
            }

            var longest = 0;
            foreach (var length in lines)
            {
                longest = Math.Max(longest, length);
            }

            var lineHeight = size * LineHeight;
            var textHeight = lines.Count * lineHeight + (lines.Count - 1) * lineSpacing * size / 100f;
            return new Vector2(longest * charWidth + margin.x + margin.z, textHeight + margin.y + margin.w);
        }

        /// <summary>Adds the lengths of the lines a paragraph takes, breaking at spaces where it can.</summary>
        private static void WrapParagraph(string paragraph, int maxChars, List<int> lines)
        {
            var start = 0;
            while (paragraph.Length - start > maxChars)
            {
                var breakAt = paragraph.LastIndexOf(' ', start + maxChars, maxChars + 1);
                if (breakAt <= start)
                {
                    // A word longer than the line is broken inside.
                    lines.Add(maxChars);
                    start += maxChars;
                }
                else
                {
                    lines.Add(breakAt - start);
                    start = breakAt + 1;
                }
            }

            lines.Add(paragraph.Length - start);
        }
    }

    /// <summary>A TextMesh Pro text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>A TextMesh Pro text placed in the world.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
