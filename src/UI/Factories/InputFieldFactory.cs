/*
 * Builds and styles single-line input fields in two looks. The default look fixes the width at 225
 * and takes the height from InputFieldSize. It then applies white, fully rounded styling whose
 * font size also follows InputFieldSize. SetStyle alone restyles an existing field without
 * touching its size. The nested Workouts look sets no size and shows a border only while the field
 * is selected.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class InputFieldFactory
    {
        public static readonly Insets Insets = new Insets(20, 6, 20, 6);

        public const float SmallHeight = 30;
        public const float PlainHeight = 44;
        public const float LargeHeight = 60;
        public const float DefaultWidth = 225;
        public const float CornerRadius = float.MaxValue; // fully rounded

        public static UIInputField Create(Transform parent, InputFieldSize size = InputFieldSize.Plain, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            var inputField = UIRect.Create<UIInputField>(parent);
            BaseSetup(inputField, size, alignment);
            return inputField;
        }

        /// <summary>
        /// Same setup as Create, but for the error-highlighting field type.
        /// </summary>
        public static UIErrorHighlightedInputField CreateErrorHighlighted(Transform parent, InputFieldSize size = InputFieldSize.Plain, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            var inputField = UIRect.Create<UIErrorHighlightedInputField>(parent);
            BaseSetup(inputField, size, alignment);
            return inputField;
        }

        /// <summary>
        /// Label and placeholder share the bold font and the same size, so the placeholder lines up
        /// with typed text; only the color differs, black versus gray. For example,
        /// InputFieldSize.Large gives font size 19 for both.
        /// </summary>
        public static void SetStyle(UIInputField inputField, InputFieldSize size = InputFieldSize.Plain, TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            inputField.BackgroundColor = Colors.White;
            inputField.CaretWidth = 2;
            inputField.AlwaysShowPlaceholder = true;

            int fontSize = GetFontSize(size);
            LabelFactory.SetStyle(inputField.Label, fontSize, Fonts.WorkSansBold);
            inputField.Label.Color = Colors.Black;
            inputField.Label.Alignment = alignment;
            LabelFactory.SetStyle(inputField.Placeholder, fontSize, Fonts.WorkSansBold);
            inputField.Placeholder.Color = Colors.Gray;
            inputField.Placeholder.Alignment = alignment;
            inputField.Insets = Insets;
            inputField.SetCornerRadius(CornerRadius);
        }

        /// <summary>
        /// The width is the same for every size; only the height varies. For example, Small gives
        /// 225 by 30.
        /// </summary>
        private static void BaseSetup(UIInputField inputField, InputFieldSize size, TextAnchor alignment)
        {
            inputField.Width = DefaultWidth;
            inputField.Height = GetHeight(size);
            SetStyle(inputField, size, alignment);
            inputField.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// Any value outside the three known sizes falls back to the Plain height of 44, just as
        /// GetFontSize falls back to 16.
        /// </summary>
        public static float GetHeight(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain:
                    return PlainHeight;
                case InputFieldSize.Small:
                    return SmallHeight;
                case InputFieldSize.Large:
                    return LargeHeight;
                default:
                    return PlainHeight;
            }
        }

        public static int GetFontSize(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain:
                    return 16;
                case InputFieldSize.Small:
                    return 14;
                case InputFieldSize.Large:
                    return 19;
                default:
                    return 16;
            }
        }

        /// <summary>
        /// Alternate look with its own colors and fonts. Its Create leaves the size to the caller.
        /// </summary>
        public static class Workouts
        {
            public static UIInputField Create(Transform parent)
            {
                var inputField = UIRect.Create<UIInputField>(parent);
                
                inputField.AddComponent<MouseOverPointer>();
                SetStyle(inputField);
                
                return inputField;
            }

            public static void SetStyle(UIInputField input)
            {
                input.SetCornerRadius(8f);
                input.BackgroundColor = Colors.Workouts.White8;

                input.CaretWidth = 1;

                LabelFactory.SetStyle(input.Label, 18, Fonts.Workouts.Roboto500);
                input.Label.Color = Colors.Workouts.White;
                input.Label.Alignment = TextAnchor.MiddleLeft;

                LabelFactory.SetStyle(input.Placeholder, 18, Fonts.Workouts.Roboto500);
                input.Placeholder.Color = Colors.Workouts.White24;
                input.Placeholder.Alignment = TextAnchor.MiddleLeft;
                
                input.Insets = new Insets(24, 16, 24, 16);

                // The border color is set up front but the width starts at 0, so the border stays
                // hidden until selection sets it to 1 and deselection hides it again. Each call to
                // SetStyle adds another pair of listeners.
                input.BorderColor = Colors.Workouts.White24;
                input.BorderWidth = 0;
                
                input.OnSelected.AddListener(i => i.BorderWidth = 1);
                input.OnDeselected.AddListener(i => i.BorderWidth = 0);
            }
        }
    }
}
