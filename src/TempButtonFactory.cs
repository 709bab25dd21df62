/*
 * A static factory for pill-shaped buttons whose height, font, font size and side insets depend on
 * ButtonSize. The colour-specific creators delegate to Create or CreateWithBorder. Both of those
 * run SetStyle first, then set the text (trimming the label) and an optional icon. The Get*
 * helpers hold the size-to-number tables. Every button built here gets a MouseOverPointer
 * component.
 */
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;
using PeldaRia.UI;

namespace Sydenor
{
    public static class TempButtonFactory
    {
        #region Fields

        /// <summary>
        /// SetStyle applies this as each button's minimum width, so short labels still give buttons
        /// at least 148 wide.
        /// </summary>
        public const float MinWidth = 148;
        public const float RegularHeight = 96;
        public const float MediumHeight = 88f;
        public const float SmallHeight = 72f;
        public const float Inset = 48;

        #endregion


        #region TempStyles

        public static UIButton CreateJonquil(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left) {
            UIButton button = Create(parent, text, icon, size, style, iconPosition);
            button.BackgroundColor = Colors.Temp.JonquilYellow;
            button.Label.Color = Colors.Black;
            // The icon image is tinted the same black as the label, so an icon matches the text.
            button.Image.Color = Colors.Black;
            return button;
        }
        
        public static UIButton CreateElectricIndigo(Transform parent, string text, Sprite icon = null,
             ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left) {
            UIButton button = Create(parent, text, icon, size, style, iconPosition);
            button.BackgroundColor = Colors.Temp.ElectricIndigo;
            button.Label.Color = Colors.Temp.White;
            button.Image.Color = Colors.Temp.White;
            return button;
        }

        public static UIButton CreateElectricIndigoOutline(Transform parent, string text, Sprite icon = null,
            ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left) {
            // The result has a transparent background, a white label and a 2-unit indigo border.
            // CreateWithBorder takes no icon position, so it is applied afterwards, overriding the
            // Left default SetStyle set.
            UIButtonWithBorder button = CreateWithBorder(parent, text, Color.clear, Colors.Temp.White, Colors.Temp.ElectricIndigo, 2, icon, size, style);
            button.IconPosition = iconPosition;

            return button;
        }

        public static UIButton CreateIconButton(Transform parent, Sprite icon) {
            // Does not go through SetStyle, so it gets no minimum width, insets or font setup.
            UIButton button = UIRect.Create<UIButton>(parent);
            button.BackgroundColor = Colors.Temp.InvertedNeutral3;
            button.Icon = icon;
            button.Image.Size = new Vector2(40, 40);
            
            button.Size = new Vector2(SmallHeight, SmallHeight);
            // The radius of 36 is half the 72-unit side, which turns the square into a circle.
            button.SetCornerRadius(36);
            
            button.AddComponent<MouseOverPointer>();

            return button;
        }
        
        #endregion
        
        #region SydenorStyles

        //Sydenor style buttons
        public static UIButton Create(Transform parent, string text, Sprite icon, ButtonSize size, ButtonStyle style, IconPosition iconPosition) {
            UIButton button = UIRect.Create<UIButton>(parent);
            
            // Styling comes before the text, so the label's TrimSize measures with the font and
            // size SetStyle just set.
            SetStyle(button, style, size, iconPosition);

            if (text != null) {
                button.Text = text;
                button.Label.TrimSize();
            }
            
            if (icon != null) {
                button.Icon = icon;
                button.Space = 16;
                // The icon is a square as tall as the trimmed label, so it scales with the font
                // size.
                button.Image.Size = new Vector2(button.Label.Height, button.Label.Height);
            }
            
            return button;
        }
        
        public static void SetStyle(UIButton button, ButtonStyle style = ButtonStyle.Plain, ButtonSize size = ButtonSize.Large,
            IconPosition iconPosition = IconPosition.Left) {
            button.MinWidth = MinWidth;
            
            float inset = GetInsets(size);
            button.LeftInset = inset;
            button.RightInset = inset;
            
            int fontSize = GetFontSize(size);
            TMP_FontAsset font = GetFont(size);
            LabelFactory.SetStyle(button.Label, fontSize, font);

            button.Height = GetHeight(size);

            // Half the height makes the ends fully round: Large gives 96 / 2 = 48.
            float radius = button.Height / 2f;
            button.SetCornerRadius(radius);
            button.IconPosition = iconPosition;
            // The guard stops restyling an existing button from stacking extra MouseOverPointer
            // components.
            if (button.GetComponent<MouseOverPointer>() == null) {
                button.AddComponent<MouseOverPointer>();
            }
        }

        /// <summary>
        /// Only Large uses 28; Small, Plain and any other value use 24.
        /// </summary>
        public static int GetFontSize(ButtonSize buttonSize) => buttonSize switch {
            ButtonSize.Small => 24,
            ButtonSize.Large => 28,
            ButtonSize.Plain or _ => 24
        };

        public static TMP_FontAsset GetFont(ButtonSize buttonSize) => buttonSize switch {
            ButtonSize.Small => Fonts.Temp.HeadingProDoubleBold600,
            ButtonSize.Large => Fonts.Temp.HeadingProDoubleExtraBold700,
            ButtonSize.Plain or _ => Fonts.Temp.HeadingProDoubleBold600,
        };

        /// <summary>
        /// Small gives 72, Large gives 96, and Plain or any other value gives 88.
        /// </summary>
        public static float GetHeight(ButtonSize buttonSize) => buttonSize switch {
            ButtonSize.Small => SmallHeight,
            ButtonSize.Large => RegularHeight,
            ButtonSize.Plain => MediumHeight,
            _ => MediumHeight
        };

        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text, Color backgroundColor, Color labelColor,
            Color borderColor, int borderSize, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain) {
            UIButtonWithBorder button = UIRect.Create<UIButtonWithBorder>(parent);
            
            button.MinWidth = MinWidth;
            SetStyle(button, style, size);

            if (text != null) {
                button.Text = text;
                button.Label.TrimSize();
            }

            if (icon != null) {
                button.Icon = icon;
                button.Space = 16;
                button.Image.Size = new Vector2(button.Label.Height, button.Label.Height);
            }

            // Re-applies the size's height after the text and icon have been set.
            button.Height = GetHeight(size);
            if (style == ButtonStyle.Plain) {
                // Plain width is the content plus 96 of padding: a 120-wide label, 16 spacing and
                // a 28-wide icon give 260. Styles other than Plain and Round keep their current
                // width.
                button.Width = button.Label.Width + button.Space + button.Image.Size.x + RegularHeight;
            }
            else if (style == ButtonStyle.Round) {
                // Round makes the width equal the height, giving a circle once SetStyle's
                // half-height radius applies.
                button.Width = button.Height;
            }

            button.BackgroundColor = backgroundColor;
            button.Label.Color = labelColor;
            button.BorderColor = borderColor;
            button.BorderSize = borderSize;

            button.AddComponent<MouseOverPointer>();
            return button;
        }

        /// <summary>
        /// Small gives 16, Large gives 64, and Plain or any other value gives 24.
        /// </summary>
        public static float GetInsets(ButtonSize buttonSize) => buttonSize switch {
            ButtonSize.Small => Inset - 32,
            ButtonSize.Large => Inset + 16,
            _ => Inset - 24
        };

        #endregion
    }
}
