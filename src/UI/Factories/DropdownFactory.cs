/*
 * Builds dropdowns as buttons: SetStyle first applies ButtonFactory.SetStyle, then overrides the
 * colors, item height, label layout and arrow icon. Create registers an OnItemAdded listener that
 * styles each list item as it is added, then sets the height from the ButtonSize, styles the
 * dropdown and fits its width. The nested Workouts class does the same with larger bold text, a
 * border, and item colors and states of its own.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Factories
{
    public static class DropdownFactory
    {
        public const float ItemHeight = 30;
        public const float RightInset = 20;
        public const string IconPath = "Images/Icons/arrow-down";
        /// <summary>
        /// Arrow icon path and size, shared by both the plain and the workout styles.
        /// </summary>
        public static readonly Vector2 IconSize = new Vector2(10, 8);
        
        public static UIDropdown Create(Transform parent, string name, ButtonSize size = ButtonSize.Plain)
        {
            var dropdown = UIRect.Create<UIDropdown>(parent, name);

            // Registered before any items exist, so every item added later gets this style. For
            // example, each item gets a white background and 16-point black text that wraps and is
            // cut at the bottom.
            dropdown.OnItemAdded.AddListener(item =>
            {
                item.BackgroundColor = Colors.White;

                LabelFactory.SetStyle(item.Label, 16, FontTypeFace.Proportional);
                item.Label.Color = Colors.Black;
                item.Label.Alignment = TextAnchor.MiddleCenter;
                item.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                item.Label.VerticalOverflow = VerticalWrapMode.Truncate;
            });
            
            // Height follows the size, for example 24 for Small, but SetStyle always applies the
            // Plain font size of 16.
            dropdown.Height = ButtonFactory.GetHeight(size);
            SetStyle(dropdown);
            dropdown.SetPreferredWidth();

            dropdown.AddComponent<MouseOverPointer>();

            
            return dropdown;
        }

        public static void SetStyle(UIDropdown dropdown)
        {
            // Starts from the plain button style, with its font and corner radius. The lines below
            // then override color, label layout and insets.
            ButtonFactory.SetStyle(dropdown, ButtonSize.Plain);
            
            dropdown.BackgroundColor = Colors.Black;

            dropdown.ItemHeight = ItemHeight;
            
            dropdown.Label.Alignment = TextAnchor.MiddleCenter;
            dropdown.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            dropdown.Label.VerticalOverflow = VerticalWrapMode.Truncate;

            dropdown.Icon = Resources.Load<Sprite>(IconPath);
            dropdown.Image.Size = IconSize ;
            dropdown.Image.Color = Colors.White50;

            // The right inset of 20 is applied after the icon so there is room for the arrow.
            dropdown.RightInset = RightInset;
            
            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;
        }

        public static class Workouts
        {
            public static UIDropdown Create(Transform parent, string name, ButtonSize size = ButtonSize.Plain)
            {
                var dropdown = UIRect.Create<UIDropdown>(parent, name);

                // Color states for each list item's toggle: white when highlighted or selected,
                // Black when disabled, and the normal shade below when idle or pressed.
                var colorBlock = new ColorBlock();
                colorBlock.colorMultiplier = 1.24f;
                colorBlock.highlightedColor = Colors.Workouts.White;
                // The normal color sits 1/1.24, about 0.81, of the way from Black to White. If
                // those are pure black and white, the 1.24 multiplier brings it back to about full
                // white.
                colorBlock.normalColor = Color.Lerp(Colors.Workouts.Black, Colors.Workouts.White,  1f / colorBlock.colorMultiplier);
                colorBlock.selectedColor = Colors.Workouts.White;
                colorBlock.pressedColor = colorBlock.normalColor;
                colorBlock.disabledColor = Colors.Workouts.Black;
                
                dropdown.OnItemAdded.AddListener(item =>
                {
                    // Items share the dropdown's blended background color.
                    item.BackgroundColor = GetBackgroundColor();

                    LabelFactory.SetStyle(item.Label, 24, FontTypeFace.Proportional);
                    item.Label.Font = Fonts.Workouts.Roboto700;
                    item.Label.Color = Colors.White;
                    item.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
                    item.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
                    item.Label.OverflowMode = TMPro.TextOverflowModes.Truncate;
                    item.ToggleComponent.colors = colorBlock;
                    item.AddComponent<MouseOverPointer>();
                });
                
                dropdown.Height = ButtonFactory.GetHeight(size);
                SetStyle(dropdown);
                dropdown.SetPreferredWidth();

                dropdown.AddComponent<MouseOverPointer>();

                return dropdown;
            }

            public static void SetStyle(UIDropdown dropdown)
            {
                // As with the plain dropdown, the button style is applied first and then
                // overridden, this time with 48-unit items, a 1-unit White24 border and radius 8.
                ButtonFactory.SetStyle(dropdown, ButtonSize.Plain);
                
                dropdown.BackgroundColor = GetBackgroundColor();

                dropdown.ItemHeight = 48;
                dropdown.BorderWidth = 1;
                dropdown.BorderColor = Colors.Workouts.White24;
                dropdown.Label.FontSize = 24;
                dropdown.Label.Font = Fonts.Workouts.Roboto700;
                dropdown.Label.VerticalAlignment = TMPro.VerticalAlignmentOptions.Middle;
                dropdown.Label.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
                dropdown.Label.OverflowMode = TMPro.TextOverflowModes.Truncate;

                dropdown.Icon = Resources.Load<Sprite>(IconPath);
                dropdown.Image.Size = IconSize;
                dropdown.Image.Color = Colors.White;

                dropdown.RightInset = RightInset;
                dropdown.SetCornerRadius(8f);
                dropdown.ItemsView.SetCornerRadius(8f);
                dropdown.ItemsView.MaskChildren = true;
            }

            /// <summary>
            /// Returns an opaque blend that moves Background toward White by White24's alpha, the
            /// color White24 would give if drawn over Background. For example, a channel of 0.1
            /// blended at 0.5 becomes 0.55.
            /// </summary>
            private static Color GetBackgroundColor()
            {
                var baseColor = Colors.Workouts.Background;
                var overlayColor = Colors.Workouts.White;
                var alpha = Colors.Workouts.White24.a;
                return Color.Lerp(baseColor, overlayColor, alpha);
            }
        }
    }
}
