/*
 * Lays out the profile form in portrait for mobile as a single centred column 40 narrower than the
 * screen. It uses one hint label that sits directly under the selected input and pushes the later
 * controls down. SelectedInputChanged stores the hint text and the selected input's name, then
 * requests a layout. LayoutChildren stacks the controls and calls LayoutHint after each input; the
 * value it returns is added to the next control's Top. HideCountries hides the hint while the
 * countries list is showing.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using TMPro;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenMobile : EditUserProfileScreenBase
    {
        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        private UILabel hintLabel;
        /// <summary>
        /// The name of the input whose hint is shown. It is matched against each input's name
        /// during layout, and while it is empty no input reserves hint space.
        /// </summary>
        private string selectedInputName = string.Empty;

        protected override void Initialize()
        {
            base.Initialize();

            detailsLabel.FontSize = 25;

            hintLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            hintLabel.name = "hintLabel";
            hintLabel.Color = Colors.White;
            hintLabel.Alignment = TextAnchor.UpperLeft;
            hintLabel.FontStyle = FontStyles.Italic;
        }

        protected override void SelectedInputChanged(UIRect selectedInput)
        {
            if (!inputHints.ContainsKey(selectedInput))
            {
                // Inputs without a hint clear both the text and the stored name, so later layouts
                // reserve no hint space.
                hintLabel.Text = string.Empty;
                selectedInputName = string.Empty;
                return;
            }

            hintLabel.Text = inputHints[selectedInput];
            selectedInputName = selectedInput.name;

            // A layout is needed because the hint moves under the new input and every control
            // below it shifts.
            NeedsLayoutChildren = true;
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);
            hintLabel.Hidden = !hide;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);

            detailsLabel.Width = Width;
            detailsLabel.Layout(0.5f, 0, 0.5f, 0, 0, 96, 0, 0);

            userNameInput.Width = Width - 40;
            userNameInput.SetErrorLabelTrimWidthLayout(userNameInput.Width, 14);
            userNameInput.CenterX = CenterX;
            userNameInput.Top = detailsLabel.Bottom + 16;
            // The error label height is passed in so the hint sits below the error text rather
            // than over it.
            float offset = LayoutHint(userNameInput, userNameInput.HasError ? userNameInput.ErrorLabel.Height : 0);

            genderInputField.Width = Width - 40;
            genderInputField.CenterX = CenterX;
            // Example: with userNameInput.Bottom at 200, no error, and a 30-high hint under the
            // user name field, offset is 38, so Top = 200 + 16 + 38 = 254.
            genderInputField.Top = userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? userNameInput.ErrorLabel.Height + 8 : 16) + offset;
            offset = LayoutHint(genderInputField);

            unitsInputField.Width = Width - 40;
            unitsInputField.CenterX = CenterX;
            unitsInputField.Top = genderInputField.Bottom + 16 + offset;
            offset = LayoutHint(unitsInputField);

            weightInput.Width = Width - 40;
            weightInput.SetErrorLabelTrimWidthLayout(weightInput.Width, 14);
            weightInput.CenterX = CenterX;
            weightInput.Top = unitsInputField.Bottom + 16 + offset;
            offset = LayoutHint(weightInput, weightInput.HasError ? weightInput.ErrorLabel.Height : 0);

            dateOfBirthPicker.Width = Width - 40;
            dateOfBirthPicker.CenterX = CenterX;
            dateOfBirthPicker.Top = weightInput.Bottom + (weightInput.ErrorLabel.Active ? weightInput.ErrorLabel.Height + 8 : 16) + offset;
            dateOfBirthPicker.ErrorLabelTextSize = 14;
            dateOfBirthPicker.SetErrorLabelTrimWidthLayout(dateOfBirthPicker.Width);
            offset = LayoutHint(dateOfBirthPicker, dateOfBirthPicker.ErrorLabel.Active ? dateOfBirthPicker.ErrorLabel.Height : 0);

            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            countrySelectionButton.Width = Width - 40;

            countryInput.Width = Width - 40;
            countryInput.CenterX = CenterX;
            countryInput.Top = dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? dateOfBirthPicker.ErrorLabel.Height + 8 : 16) + offset;
            countryInput.SetErrorLabelTrimWidthLayout(countryInput.Width, 14);
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 25, 0);
            // The return value is ignored because nothing below the country input is stacked from
            // it; the continue button is placed by Layout instead.
            LayoutHint(countryInput, countryInput.ErrorLabel.Active ? countryInput.ErrorLabel.Height : 0);

            ContinueButton.Width = Width - 40;
            ContinueButton.Layout(1, 1, 1, 1, 0, 0, 20, 20);

            countriesListViewHeader.Width = Width - (2 * 20);
            countriesListViewHeader.Layout(0.5f, 0, 0.5f, 0, 0, 64 + SydenorLogoImage.Height, 0, 0);

            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // The list fills the space from the header's bottom to 20 above the screen's bottom
            // edge, with 20 side margins.
            countriesListView.Size = new Vector2(Width - (2 * 20), Height - 20 - countriesListViewHeader.Bottom);
            countriesListView.Layout(0.5f, 0, 0.5f, 0, 0, 48 + SydenorLogoImage.Height + countriesListViewHeader.Height, 0, 0);
        }

        /// <summary>
        /// Places the hint only under the input whose name matches the stored name, wrapping it to
        /// the column width. It returns the hint height plus 8 as extra spacing, for example 38 for
        /// a 30-high hint, and returns 0 for every other input.
        /// </summary>
        private float LayoutHint(UIRect input, float offset = 0)
        {
            if (string.IsNullOrEmpty(selectedInputName))
            {
                return 0f;
            }

            if (input.name == selectedInputName)
            {
                hintLabel.TrimSize(Width - 40);
                hintLabel.Top = input.Bottom + 8 + offset;
                hintLabel.Left = input.Left;
                return hintLabel.Height + 8;
            }
            else
            {
                return 0f;
            }
        }
    }
}
