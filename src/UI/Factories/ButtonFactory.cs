/*
 * Builds the app's buttons as new children of a given transform. Each color-named helper calls
 * Create and then sets the background and label colors. Create sizes the button from a ButtonSize,
 * applies the font and corner style through SetStyle, sets text and icon, and then fits the width.
 * Heights and font sizes come from the GetHeight and GetFontSize lookups, which the dropdown
 * factory also uses. The nested Workouts class follows the same pattern with its own sizes, fonts,
 * insets and a separate ButtonStyle enum of Plain and Square. Every builder attaches a
 * MouseOverPointer component.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Workout.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Factories
{
    public static class ButtonFactory
    {
        /// <summary>
        /// Button heights for the Small, Plain and Large sizes, as returned by GetHeight.
        /// SmallHeight is also reused as a 24-unit length for insets and radii elsewhere in this
        /// class.
        /// </summary>
        public const float SmallHeight = 24f;
        public const float PlainHeight = 44f;
        public const float LargeHeight = 90f;
        /// <summary>
        /// MinWidth is set on buttons before their width is fitted to the content. SmallWidth is
        /// the side of the square social buttons.
        /// </summary>
        public const float MinWidth = 148f;
        public const float SmallWidth = 48f;
        
        /// <summary>
        /// Each color helper passes its arguments straight to Create and only then sets the colors,
        /// so sizing and width fitting never depend on the chosen color.
        /// </summary>
        public static UIButton CreateWhite(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White;
            button.Label.Color = Colors.Black;
            return button;
        }
        
        public static UIButton CreateWhite25(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.White25;
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateBlue(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Blue;
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateDarkGray(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.DarkGray;
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateGreen(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Green;
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateYellow(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Yellow;
            button.Label.Color = Colors.Black;
            return button;
        }
        
        /// <summary>
        /// The background is fully clear, so only the White60 label is visible.
        /// </summary>
        public static UIButton CreateTransparent(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Clear;
            button.Label.Color = Colors.White60;
            return button;
        }
        
        public static UIButton CreateOrange(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Orange;
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateBlack(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            // The background stays white, and the per-state shades come from the ColorBlock set
            // below.
            button.BackgroundColor = Colors.White;
            // Navigation mode None stops keyboard and gamepad navigation from moving selection
            // onto this button.
            button.ButtonComponent.navigation = new Navigation { mode = Navigation.Mode.None };
            
            var normalColor = Colors.Black;
            // The button is black when normal and when pressed, blue when highlighted or selected,
            // and gray when disabled. It fades between these states over 0.1 seconds, with the
            // multiplier of 1 leaving the colors unscaled.
            var colorBlock = new ColorBlock
            {
                normalColor = normalColor,
                highlightedColor = Colors.Blue,
                pressedColor = normalColor,
                selectedColor = Colors.Blue,
                disabledColor = Colors.Gray,
                colorMultiplier = 1f,
                fadeDuration = 0.1f
            };
            
            button.ButtonComponent.colors = colorBlock;
            
            button.Label.Color = Colors.White;
            return button;
        }
        
        public static UIButton CreateBlack25(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = Create(parent, text, icon, size, style);
            button.BackgroundColor = Colors.Black25;
            button.Label.Color = Colors.White;
            return button;
        }
        
        /// <summary>
        /// Same steps as Create, on a UIButtonWithBorder, with the border applied last. SetStyle
        /// runs first, as in Create, so the label is measured in its final font.
        /// </summary>
        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text, Color backgroundColor, Color labelColor, Color borderColor, int borderSize = 1, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = UIRect.Create<UIButtonWithBorder>(parent);
            button.MinWidth = MinWidth;
            
            SetStyle(button, size);
            
            if (text != null)
            {
                button.Text = text;
                button.Label.TrimSize();
            }
            
            if (icon != null)
            {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }
            
            // Height is set after text and icon here, whereas Create sets it before SetStyle. In
            // both builders it is in place before the Plain width fit or the Round squaring.
            button.Height = GetHeight(size);
            
            if (style == ButtonStyle.Plain)
            {
                button.SetPreferredWidth();
            }
            else if (style == ButtonStyle.Round)
            {
                // Round makes a square from the height. For example, Plain gives 44 by 44 and
                // Small gives 24 by 24.
                button.Width = button.Height;
            }
            
            button.BackgroundColor = backgroundColor;
            button.Label.Color = labelColor;
            
            button.BorderColor = borderColor;
            button.BorderSize = borderSize;
            
            // Any other style value leaves the width as it was after creation.
            button.AddComponent<MouseOverPointer>();
            
            return button;
        }

        /// <summary>
        /// The plain bordered button: faint white fill, white80 text and a 1-pixel white80 border.
        /// </summary>
        public static UIButtonWithBorder CreateWithBorder(Transform parent, string text)
        {
            return CreateWithBorder(parent, text, Colors.White8, Colors.White80, Colors.White80, 1);
        }

        /// <summary>
        /// A bordered secondary button, using the same colors as the plain bordered overload.
        /// </summary>
        public static UIButtonWithBorder CreateOnBoardingSecondary(Transform parent, string text, string name = null)
        {
            var button = CreateWithBorder(parent, text, Colors.White8, Colors.White80, Colors.White80, 1);
            // Both side insets become 24. The width is then fitted again because CreateWithBorder
            // already fitted it with the old insets.
            button.LeftInset = button.RightInset = SmallHeight;
            button.SetPreferredWidth();
            
            // Only a non-null name replaces the GameObject name given at creation.
            if (name != null)
                button.name = name;

            return button;
        }
        
        public static UIIconButton CreateIconButton(Transform parent, Sprite icon, Vector2? iconSize = null)
        {
            var button = UIRect.Create<UIIconButton>(parent);
            button.Icon = icon;
            // Without an explicit size, the icon is shown at half its native size. For example, a
            // 40 by 20 sprite becomes 20 by 10.
            button.Image.Size = iconSize != null ? iconSize.Value : button.Image.NativeSize / 2f;
            // The square button side is 1.82 times the icon's longer side. For the 20 by 10 icon
            // above, that gives a side of 36.4.
            var size = Mathf.Max(button.Image.Width, button.Image.Height) * 1.82f;
            button.Size = new Vector2(size, size);
            button.BackgroundColor = Colors.Clear;
            // A radius of half the side turns the square into a circle, 18.2 in the example above.
            button.SetCornerRadius(size / 2f);
            button.AddComponent<MouseOverPointer>();

            return button;
        }
        
        public static UIButtonWithBorder CreateSocials(Transform parent, Color backgroundColor, Color borderColor, Color logoBackgroundColor, Color logoColor, int borderSize, Sprite logo, Vector2 logoSize)
        {
            // Null text and a null icon leave only the colored round shell. The Round style first
            // makes it 44 by 44.
            var button = CreateWithBorder(parent, null, backgroundColor, logoColor, borderColor, borderSize, null, ButtonSize.Plain, ButtonStyle.Round);
            // The size is overridden to 48 by 48, and a radius of 24, half of 48, makes it a
            // circle.
            button.Size = new Vector2(SmallWidth, SmallWidth);
            button.SetCornerRadius(SmallHeight);
            
            // The inner frame is a 24 by 24 circle with radius 12, placed at the button's center,
            // that carries the logo sprite.
            var frame = UIRect.Create<UIImageView>(button.transform);
            frame.Size = new Vector2(SmallHeight, SmallHeight);
            frame.SetCornerRadius(12f);
            frame.BackgroundColor = logoBackgroundColor;
            frame.Image.Sprite = logo;
            frame.Image.Color = logoColor;
            frame.Center = button.Center;
            frame.Image.Size = logoSize;
            
            // The insets split the frame's spare space evenly on each side. For example, a 16 by
            // 12 logo in the 24-unit frame gets 4 on the left and right and 6 on the top and
            // bottom, which centers it.
            var horizontalInset = (frame.Width - logoSize.x) / 2f;
            var verticalInset = (frame.Height - logoSize.y) / 2f;
            frame.Insets = new Insets(horizontalInset, verticalInset, horizontalInset, verticalInset);
            
            return button;
        }
        
        public static TimeoutButton CreateTimeoutButton(Transform parent, string text, int countdownDuration, Color backgroundColor, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            var button = UIRect.Create<TimeoutButton>(parent);
            // Same construction order as Create, on a TimeoutButton. The countdown length is
            // stored before any styling.
            button.CountdownDuration = countdownDuration;
            button.MinWidth = MinWidth;
            button.Height = GetHeight(size);
            SetStyle(button, size);
            
            if (text != null)
            {
                button.Text = text;
                button.Label.TrimSize();
            }
            
            if (icon != null)
            {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }
            
            if (style == ButtonStyle.Plain)
            {
                button.SetPreferredWidth();
            }
            else if (style == ButtonStyle.Round)
            {
                button.Width = button.Height;
            }
            
            button.AddComponent<MouseOverPointer>();

            button.BackgroundColor = backgroundColor;
            // The label is always white here; only the background color comes from the caller.
            button.Label.Color = Colors.White;
            
            return button;
        }
        
        public static UIButton Create(Transform parent, string text = null, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain)
        {
            // Height is set before SetStyle, and both come from the same ButtonSize. For example,
            // Large gives height 90 and font size 36.
            var button = UIRect.Create<UIButton>(parent);
            button.MinWidth = MinWidth;
            button.Height = GetHeight(size);
            SetStyle(button, size);
            
            // A null text or null icon skips that part, and the width is still fitted to whatever
            // content remains.
            if (text != null)
            {
                button.Text = text;
                button.Label.TrimSize();
            }
            
            if (icon != null)
            {
                button.Icon = icon;
                button.Image.SetNativeSize();
            }
            
            // Plain fits the width to the label and icon, Round makes the button square from the
            // height, and any other style keeps the width given at creation.
            if (style == ButtonStyle.Plain)
            {
                button.SetPreferredWidth();
            }
            else if (style == ButtonStyle.Round)
            {
                button.Width = button.Height;
            }
            
            button.AddComponent<MouseOverPointer>();

            return button;
        }
        
        /// <summary>
        /// Shared by Create, CreateWithBorder, CreateTimeoutButton and both dropdown factories,
        /// which pass a UIDropdown here as a UIButton.
        /// </summary>
        public static void SetStyle(UIButton button, ButtonSize size = ButtonSize.Plain)
        {
            var fontSize = GetFontSize(size);
            LabelFactory.SetStyle(button.Label, fontSize, FontTypeFace.Proportional);
            // Requests the largest possible radius. The resulting shape depends on how
            // SetCornerRadius limits it to the rect.
            button.SetCornerRadius(float.MaxValue);
        }
        
        /// <summary>
        /// Plain gives 44, Large gives 90 and Small gives 24. Any other enum value falls back to
        /// the Plain height of 44.
        /// </summary>
        public static float GetHeight(ButtonSize buttonSize)
        {
            switch (buttonSize)
            {
                case ButtonSize.Plain: return PlainHeight;
                case ButtonSize.Large: return LargeHeight;
                case ButtonSize.Small: return SmallHeight;
                default: return PlainHeight;
            }
        }

        /// <summary>
        /// Small gives 12, Plain gives 16 and Large gives 36. Any other enum value falls back to
        /// 16.
        /// </summary>
        public static int GetFontSize(ButtonSize buttonSize)
        {
            switch (buttonSize)
            {
                case ButtonSize.Small: return 12;
                case ButtonSize.Plain: return 16;
                case ButtonSize.Large: return 36;
                default: return 16;
            }
        }
        
        /// <summary>
        /// Inside this class, SmallHeight, PlainHeight, MinWidth, ButtonStyle, Create, SetStyle,
        /// GetHeight and GetFontSize all resolve to its own members, not to the outer ones of the
        /// same names.
        /// </summary>
        public static class Workouts
        {
            public const float TinyHeight = 26f;
            public const float SmallHeight = 40f;
            public const float PlainHeight = 56f;
            public const float MinWidth = 44f;

            /// <summary>
            /// Square buttons get zero corner radius and a width equal to their height. Plain
            /// buttons are rounded and fitted to their content.
            /// </summary>
            public enum ButtonStyle { Plain, Square }
            
            /// <summary>
            /// Unlike the outer helpers, these also tint the icon image with the same color as the
            /// label.
            /// </summary>
            public static UIButton CreateImperialRed(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.ImperialRed;
                button.Label.Color = Colors.Workouts.White;
                button.Image.Color = Colors.Workouts.White;
                return button;
            }
            
            public static UIButton CreateJonquil(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Jonquil;
                button.Label.Color = Colors.Workouts.Black;
                button.Image.Color = Colors.Workouts.Black;
                return button;
            }
            
            public static UIButton CreateMalachite(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Malachite;
                button.Label.Color = Colors.Workouts.Black;
                button.Image.Color = Colors.Workouts.Black;
                return button;
            }
            
            /// <summary>
            /// The only workout variant with a border: a 1-unit border in the same Light color as
            /// the text and icon.
            /// </summary>
            public static UIButton CreateBlack(Transform parent, string text, Sprite icon = null, ButtonSize size = ButtonSize.Plain, ButtonStyle style = ButtonStyle.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                var button = Create(parent, text, icon, size, style, iconPosition);
                button.BackgroundColor = Colors.Workouts.Black;
                button.Label.Color = Colors.Workouts.Light;
                button.Image.Color = Colors.Workouts.Light;
                button.BorderWidth = 1;
                button.BorderColor = Colors.Workouts.Light;
                return button;
            }

            /// <summary>
            /// Builds a fixed 27-unit-high button with 11-unit side insets, 11-point bold text and
            /// radius 8. When hasBorder is set, it adds a 1-unit border in the text color.
            /// </summary>
            public static UIButton CreateDashboardTutorialButton(Transform parent, string text, Color backgroundColor, Color foregroundColor, bool hasBorder)
            {
                const int buttonHeight = 27;
                var button = UIRect.Create<UIButton>(parent);
                button.LeftInset = button.RightInset = 11f;
                button.BackgroundColor = backgroundColor;
                LabelFactory.SetStyle(button.Label, 11, Fonts.Workouts.Roboto700);
                button.Label.Color = foregroundColor;
                button.SetCornerRadius(8f);
                button.Height = buttonHeight;
                if (hasBorder)
                {
                    button.BorderColor = foregroundColor;
                    button.BorderWidth = 1;
                }

                // Text, MinWidth and the label trim must all be in place before SetPreferredWidth,
                // which measures the result. MinWidth here is the Workouts value of 44.
                button.Label.Text = text;
                button.MinWidth = MinWidth;
                button.Label.TrimSize();
                button.SetPreferredWidth();

                // The check ensures that this path never adds a second MouseOverPointer.
                if (button.GetComponent<MouseOverPointer>() == null)
                {
                    button.AddComponent<MouseOverPointer>();
                }
                return button;
            }
            
            public static UIButton Create(Transform parent, string text, Sprite icon, ButtonSize size, ButtonStyle style, IconPosition iconPosition)
            {
                var button = UIRect.Create<UIButton>(parent);
                // Styling runs before the text is set, so the label is trimmed in its final font.
                SetStyle(button, style, size, iconPosition);
                
                if (text != null)
                {
                    button.Text = text;
                    button.Label.TrimSize();
                }
                
                if (icon != null)
                {
                    button.Icon = icon;
                    button.Image.SetNativeSize();
                }
                
                // Square buttons already received their width in SetStyle. Only Plain buttons are
                // refitted after content is added.
                if (style == ButtonStyle.Plain)
                {
                    button.SetPreferredWidth();
                }
                
                return button;
            }
            
            /// <summary>
            /// This method can also restyle an existing button. Because of that, it guards against
            /// adding MouseOverPointer twice.
            /// </summary>
            public static void SetStyle(UIButton button, ButtonStyle style = ButtonStyle.Plain, ButtonSize size = ButtonSize.Plain, IconPosition iconPosition = IconPosition.Left)
            {
                button.MinWidth = MinWidth;
                var inset = GetInsets(size);
                button.LeftInset = inset;
                button.RightInset = inset;
                button.Space = GetSpace(size);

                var fontSize = GetFontSize(size);
                var font = GetFont(size);

                LabelFactory.SetStyle(button.Label, fontSize, font);
                
                var cornerRadius = GetCornerRadius(style, size);
                button.SetCornerRadius(cornerRadius);

                button.IconPosition = iconPosition;
                button.Height = GetHeight(size);

                // The width is taken from the height just set, so a Small Square button is 40 by
                // 40.
                if (style == ButtonStyle.Square)
                {
                    button.Width = button.Height;
                }

                if (button.GetComponent<MouseOverPointer>() == null)
                {
                    button.AddComponent<MouseOverPointer>();
                }
            }
            
            /// <summary>
            /// Small gives 40. Plain and unlisted sizes give 56.
            /// </summary>
            public static float GetHeight(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small: return SmallHeight;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return PlainHeight;
                }
            }

            /// <summary>
            /// Small and Plain sizes both use Roboto700.
            /// </summary>
            public static TMPro.TMP_FontAsset GetFont(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small: return Fonts.Workouts.Roboto700;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return Fonts.Workouts.Roboto700;
                }
            }
            
            /// <summary>
            /// Small gives 16 and Plain gives 24.
            /// </summary>
            public static int GetFontSize(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small: return 16;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return 24;
                }
            }
            
            /// <summary>
            /// Square is checked first, so it gives 0 whatever the size. Otherwise Small gives 4
            /// and Plain gives 8.
            /// </summary>
            public static float GetCornerRadius(ButtonStyle style, ButtonSize buttonSize)
            {
                if (style == ButtonStyle.Square)
                    return 0f;
                
                switch (buttonSize)
                {
                    case ButtonSize.Small: return 4f;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return 8f;
                }
            }

            /// <summary>
            /// Small gives 16. Plain uses the outer ButtonFactory.SmallHeight of 24, qualified here
            /// because Workouts.SmallHeight is 40.
            /// </summary>
            public static float GetInsets(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small: return 16f;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return ButtonFactory.SmallHeight;
                }
            }
            
            /// <summary>
            /// The gap between icon and label is 8 for both Small and Plain sizes.
            /// </summary>
            public static float GetSpace(ButtonSize buttonSize)
            {
                switch (buttonSize)
                {
                    case ButtonSize.Small: return 8f;
                    case ButtonSize.Large: throw new System.NotImplementedException();
                    case ButtonSize.Plain: 
                    default: return 8f;
                }
            }
        }
    }
}
