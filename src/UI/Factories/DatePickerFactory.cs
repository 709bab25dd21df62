/*
 * Builds the sign-up style date picker at 225 by 44 and styles it with a label, an error label and
 * three dropdowns for day, month and year. Each dropdown recolors its arrow icon when its
 * selection changes.
 */
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    public static class DatePickerFactory
    {
        public const float Height = 44f;
        public const float DefaultWidth = 225f;
        
        /// <summary>
        /// Sets the label, error text and size before SetStyle, which then styles the parts but
        /// leaves the size unchanged.
        /// </summary>
        public static Sydenor.UI.Common.UIDatePicker Create(Transform parent, string label, string validationErrorMessage = null)
        {
            var datePicker = PeldaRia.UI.UIRect.Create<Sydenor.UI.Common.UIDatePicker>(parent);
            datePicker.LabelText = label;
            datePicker.ErrorMessageText = validationErrorMessage;
            datePicker.Size = new Vector2(DefaultWidth, Height);
            SetStyle(datePicker);
            return datePicker;
        }

        public static void SetStyle(Sydenor.UI.Common.UIDatePicker datePicker)
        {
            datePicker.BorderColor = Colors.Orange;
            datePicker.BorderWidth = 0;
            
            datePicker.SelectedBackgroundColor = Colors.Blue;
            datePicker.NotSelectedBackgroundColor = Colors.LightGray;
            
            datePicker.SelectedForegroundColor = Colors.White;
            datePicker.NotSelectedForegroundColor = Colors.Black;
            
            datePicker.SetCornerRadius(float.MaxValue);
            
            // Day and month dropdowns are 52 by 32, and the year dropdown is wider at 64 by 32.
            datePicker.DayDropdown.Size = new Vector2(52f, 32f);
            SetDropdownStyle(datePicker.DayDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);
            
            datePicker.MonthDropdown.Size = new Vector2(52f, 32f);
            SetDropdownStyle(datePicker.MonthDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);
            
            datePicker.YearDropdown.Size = new Vector2(64f, 32f);
            SetDropdownStyle(datePicker.YearDropdown, datePicker.SelectedForegroundColor, datePicker.NotSelectedForegroundColor);

            LabelFactory.SetStyle(datePicker.Label, 16, Fonts.WorkSansBold);
            datePicker.Label.Color = Colors.Gray;
            
            datePicker.ErrorLabel.Color = Colors.DarkOrange;
            datePicker.ErrorLabel.Font = Fonts.WorkSansBold;
            datePicker.ErrorLabel.FontSize = 16;
        }

        static void SetDropdownStyle(UIDropdown dropdown, Color selectedForegroundColor, Color notSelectedForegroundColor)
        {
            // The arrow starts black, which matches the unselected color this factory passes in.
            dropdown.ItemHeight = 30f;
            
            dropdown.Label.Alignment = TextAnchor.MiddleLeft;
            dropdown.Label.FontSize = 12;
            dropdown.Label.Font = Fonts.WorkSansBlack;

            dropdown.Icon = Resources.Load<Sprite>("Images/Icons/arrow-down");
            dropdown.Image.Size = new Vector2(10f, 5f);
            dropdown.Image.Color = Colors.Black;

            dropdown.LeftInset = 7f;
            dropdown.RightInset = 7f;

            dropdown.ItemsView.SetCornerRadius(12f);
            dropdown.ItemsView.MaskChildren = true;
            dropdown.SetCornerRadius(float.MaxValue);

            // Index 0 is treated as no choice and gets the not-selected color; any other index
            // gets the selected color. Color is a struct, so the listener keeps the values passed
            // at this call.
            dropdown.OnValueChanged.AddListener(i =>
            {
                dropdown.Image.Color = i == 0 ? notSelectedForegroundColor : selectedForegroundColor;
            });
        }
    }
}
