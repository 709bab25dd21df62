/*
 * Lays out the profile form for desktop as a left column of 440-wide inputs with 72-unit margins,
 * and adds a hints panel to the right that shows help text for the selected input. Initialize
 * creates the hints view, and HideCountries shows it only while the countries list is hidden.
 * SelectedInputChanged moves the hint level with the selected input. LayoutChildren stacks the
 * controls from top to bottom, placing each one from the previous control's Bottom, so the order
 * of steps matters.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Desktop version of the EditUserProfileScreenBase with added Hints to push information to the user.
    /// </summary>
    public class EditUserProfileScreenDesktopNoNavigation : EditUserProfileScreenBase
    {
        private HintsView hintsView;

        /// <summary>
        /// Column width shared by every form input. With the 72 left margin the inputs end at x =
        /// 512, so the hints panel starts at 584.
        /// </summary>
        private const int InputWidth = 440;

        protected override void Initialize()
        {
            base.Initialize();

            hintsView = Create<HintsView>(transform);
            hintsView.name = "hintsView";
        }

        public override void HideCountries(bool hide = true)
        {
            base.HideCountries(hide);
            // The hints are shown exactly when the countries list is hidden: hide = true gives
            // Hidden = false.
            hintsView.Hidden = !hide;
        }

        protected override void SelectedInputChanged(UIRect selectedInput)
        {
            // An input with no hint entry leaves the hint that is already showing unchanged.
            if (!inputHints.ContainsKey(selectedInput))
            {
                return;
            }

            // Converts the input's centre into hints-panel coordinates. For example, CenterY 300
            // with the panel's Top at 250 places the hint at 50.
            hintsView.SetHint(selectedInput.CenterY - hintsView.Top, inputHints[selectedInput]);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            SydenorLogoImage.Position = new Vector2(72, 72);

            detailsLabel.TrimSize();
            detailsLabel.Position = new Vector2(72, SydenorLogoImage.Bottom + 24);

            ContinueButton.SetPreferredWidth();
            ContinueButton.Position = new Vector2(Width - ContinueButton.Width - 72, Height - ContinueButton.Height - 72);

            userNameInput.Width = InputWidth;
            userNameInput.SetErrorLabelTrimWidthLayout(InputWidth, 16);
            userNameInput.Position = new Vector2(72, detailsLabel.Bottom + 72);

            genderInputField.Width = InputWidth;
            // A visible error label takes its own height plus 8 as the gap, so the label is not
            // covered; otherwise the gap is 16.
            genderInputField.Position = new Vector2(72, userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? userNameInput.ErrorLabel.Height + 8 : 16));
            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            unitsInputField.Width = InputWidth;
            unitsInputField.Position = new Vector2(72, genderInputField.Bottom + 16);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0, 0, 8, 0);

            weightInput.Width = InputWidth;
            weightInput.Position = new Vector2(72, unitsInputField.Bottom + 16);

            dateOfBirthPicker.Width = InputWidth;
            dateOfBirthPicker.Position = new Vector2(72, weightInput.Bottom + (weightInput.ErrorLabel.Active ? 24 : 16));

            countrySelectionButton.Width = InputWidth;

            countryInput.Width = InputWidth;
            countryInput.Position = new Vector2(72, dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? 24 : 16));
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 25, 0);

            // The countries list is capped at 880 wide. On a 1000-wide screen min(880, 1000 - 144)
            // gives 856.
            float width = Mathf.Min(880, Width - (2 * 72));
            countriesListViewHeader.Width = width;
            countriesListViewHeader.Layout(0.5f, 0, 0.5f, 0, 0, 90 + SydenorLogoImage.Height, 0, 0);

            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // The list fills the space from the header's bottom to 72 above the screen's bottom
            // edge.
            countriesListView.Size = new Vector2(width, Height - 72 - countriesListViewHeader.Bottom);
            countriesListView.Layout(0.5f, 0f, 0.5f, 0f, 0, 85 + SydenorLogoImage.Height + countriesListViewHeader.Height, 0, 0);

            // The hints panel spans from the top of the user name input to the bottom of the
            // country input. Its right edge sits 72 from the screen edge, so on a 1920-wide screen
            // it is 1920 - 584 - 72 = 1264 wide.
            hintsView.Top = userNameInput.Top;
            hintsView.Left = userNameInput.Right + 72;
            hintsView.Width = Width - hintsView.Left - 72;
            hintsView.Height = countryInput.Bottom - hintsView.Top;
        }
    }
}
