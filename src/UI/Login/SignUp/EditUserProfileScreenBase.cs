/*
 * Builds a sign-up profile form with fields for nickname, gender, units, birth date, weight and
 * country, and hands its values to a controller component that Awake adds. Initialize creates each
 * widget and stores a localized hint for it in inputHints. It wires each widget's focus and click
 * events to the abstract SelectedInputChanged, so subclasses can react to the active field. Once
 * built, the form starts an IP-based country lookup, which sets the units toggle and preselects
 * the country. The country picker swaps the form for a list view through HideCountries. Continue
 * asks the controller to validate, which calls back OnValidation to show errors, and then submits
 * the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using PeldaRia.UI.ToggleBar;
using PeldaRia.Utils.Units;
using Sydenor.Backend.User;
using PeldaRia.UI;
using UnityEngine;
using Colors = Sydenor.UI.Colors;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Subclasses provide the layout and SelectedInputChanged. This base owns the widgets, their
    /// wiring and the value getters that the controller reads.
    /// </summary>
    public abstract class EditUserProfileScreenBase : BaseSignUpScreen
    {
        protected const int Inset = 72;
        protected UILabel detailsLabel;
        /// <summary>
        /// Created in Awake. The screen forwards username edits and country picks to it and reads
        /// its WeightUnit for the placeholder.
        /// </summary>
        private EditUserProfileScreenController Controller { get; set; }
        /// <summary>
        /// Keys are the field widgets themselves. Dictionary.Add throws if the same widget is
        /// registered twice.
        /// </summary>
        protected readonly Dictionary<UIRect, string> inputHints = new Dictionary<UIRect, string>();

        protected UIErrorHighlightedInputField userNameInput;
        protected UIInputField genderInputField;
        protected UIToggleBar genderToggleBar;
        protected UIInputField unitsInputField;
        protected UIToggleBar unitsToggleBar;

        protected UIDatePicker dateOfBirthPicker;

        protected UIErrorHighlightedInputField weightInput;

        protected UIButton countrySelectionButton;
        protected UIErrorHighlightedInputField countryInput;
        protected UIImage countryInputArrow;
        protected UIView countriesListViewHeader;
        protected UILabel countriesListViewHeaderLabel;
        protected UIListView countriesListView;

        protected UIButton ContinueButton { get; private set; }

        private UIButton fillDebugDataButton = null;

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<EditUserProfileScreenController>();
        }

        protected override void Update()
        {
            base.Update();
            // The weight field has no value-changed listener, so its error highlight is checked
            // for removal here every frame instead.
            RemoveErrorIfFocused(weightInput);
        }

        protected override void Initialize()
        {
            base.Initialize();

            userNameInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain);
            userNameInput.Height = 44;
            userNameInput.PlaceholderText = I18n.Other.Get("signupNicknamePlaceholder");

            userNameInput.name = "userNameInput";
            userNameInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            // Each keystroke resets the controller's debounce timer before the next username
            // availability check.
            userNameInput.OnValueChanged.AddListener(OnUsernameValueChanged);
            userNameInput.OnSelected.AddListener(_ => SelectedInputChanged(userNameInput));
            inputHints.Add(userNameInput, I18n.Other.Get("editUserProfileUsernameHint"));

            detailsLabel = LabelFactory.Create(transform, 40);
            detailsLabel.name = "detailsLabel";
            detailsLabel.Text = I18n.Other.Get("userProfileDetailsLabel");

            genderInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain);
            genderInputField.name = "genderInputField";
            genderInputField.PlaceholderText = I18n.Other.Get("userProfileGenderPlaceholder");
            // The gender field is only a frame: raycasts and its text component are turned off,
            // and the toggle bar created as its child takes the taps.
            genderInputField.RaycastTarget = false;
            genderInputField.InputFieldComponent.enabled = false;
            genderInputField.Height = 44;

            genderToggleBar = ToggleBarFactory.Create(genderInputField.transform);
            genderToggleBar.name = "genderToggleBar";
            // The listener is registered before AddTextItems so that both items added next get a
            // click handler; items added before this line would not get one.
            genderToggleBar.OnItemAdded.AddListener(
                i => i.OnItemClicked.AddListener(
                    _ => SelectedInputChanged(genderInputField)));
            genderToggleBar.AddTextItems(I18n.Other.Get("userProfileGenderMale"), I18n.Other.Get("userProfileGenderFemale"));
            SetToggleBarStyle(genderToggleBar);
            // Index 0 means male and 1 means female, the same mapping GetGender and Set use.
            genderToggleBar.SelectedIndex = 0;
            genderToggleBar.OnValueChanged.AddListener(_ => SelectedInputChanged(genderInputField));
            genderToggleBar.OnSelected.AddListener(_ => SelectedInputChanged(genderInputField));
            inputHints.Add(genderInputField, I18n.Other.Get("editUserProfileGenderHint"));

            unitsInputField = InputFieldFactory.Create(transform, InputFieldSize.Plain);
            unitsInputField.name = "unitsInputField";
            unitsInputField.PlaceholderText = I18n.Other.Get("userProfileUnitsPlaceholder");
            unitsInputField.RaycastTarget = false;
            unitsInputField.InputFieldComponent.enabled = false;
            unitsInputField.Height = 44;

            unitsToggleBar = ToggleBarFactory.Create(unitsInputField.transform);
            unitsToggleBar.OnItemAdded.AddListener(
                i => i.OnItemClicked.AddListener(
                    _ => SelectedInputChanged(unitsInputField)));
            unitsToggleBar.AddTextItems(I18n.Other.Get("userProfileUnitsMetric"), I18n.Other.Get("userProfileUnitsImperial"));
            unitsToggleBar.name = "unitsToggleBar";
            SetToggleBarStyle(unitsToggleBar);
            // Index 0 means metric and 1 means imperial, matching GetUnits and SetWeightUnit. The
            // geo-IP lookup may change this later.
            unitsToggleBar.SelectedIndex = 0;
            // Besides marking the field active, the handler rewrites the weight placeholder so it
            // shows the newly chosen unit.
            unitsToggleBar.OnValueChanged.AddListener(OnUnitsToggleBarValueChanged);
            unitsToggleBar.OnSelected.AddListener(_ => SelectedInputChanged(unitsInputField));
            inputHints.Add(unitsInputField, I18n.Other.Get("editUserProfileUnitsHint"));

            dateOfBirthPicker = DatePickerFactory.Create(transform, I18n.General.Get("dateOfBirthLabel"));
            dateOfBirthPicker.ErrorMessageText = I18n.General.Get("invalidDateErrorMessage");
            // A shown or hidden date error changes the picker's height, so the form lays itself
            // out again.
            dateOfBirthPicker.ErrorMessageVisibilityChanged = LayoutChildren;
            dateOfBirthPicker.OnClick = () => { SelectedInputChanged(dateOfBirthPicker); };
            dateOfBirthPicker.OnSelect = () => { SelectedInputChanged(dateOfBirthPicker); };
            inputHints.Add(dateOfBirthPicker, I18n.Other.Get("editUserProfileDateOfBirthHint"));

            weightInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain);
            weightInput.name = "weightInput";
            // Accepts decimals typed with either separator; the controller turns a comma into a
            // dot before validating and parsing.
            weightInput.ContentType = TMPro.TMP_InputField.ContentType.DecimalNumber;
            weightInput.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            weightInput.PlaceholderText = I18n.Other.Get("userProfileWeightPlaceholder");
            weightInput.Height = 44;
            weightInput.OnSelected.AddListener(_ => SelectedInputChanged(weightInput));
            weightInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            inputHints.Add(weightInput, I18n.Other.Get("editUserProfileWeightHint"));

            countryInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain);
            countryInput.name = "countryInput";
            countryInput.PlaceholderText = I18n.Other.Get("countrySelectionPlaceholderText");
            countryInput.Height = 44;
            countryInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            // The text can't be typed. It is filled only by SelectCountry, through the transparent
            // button laid over the field that opens the list.
            countryInput.InputFieldComponent.readOnly = true;
            inputHints.Add(countryInput, I18n.Other.Get("editUserProfileCountryHint"));

            countryInputArrow = UIRect.Create<UIImage>();
            countryInputArrow.Parent = countryInput.transform;
            countryInputArrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-down");
            countryInputArrow.Color = Colors.Black;
            countryInputArrow.Size = DropdownFactory.IconSize;

            countrySelectionButton = ButtonFactory.CreateTransparent(countryInput.transform);
            countrySelectionButton.Height = 44;
            countrySelectionButton.SetCornerRadius(float.MaxValue);
            countrySelectionButton.OnClick.AddListener(ShowCountries);
            countrySelectionButton.OnSelected.AddListener(_ => SelectedInputChanged(countryInput));

            ContinueButton = CreateContinueButton(transform);
            ContinueButton.OnClick.AddListener(OnContinueButtonClick);

            // The header gets rounded top corners and the list rounded bottom corners, so together
            // they read as one panel. Both start hidden until ShowCountries.
            countriesListViewHeader = UIRect.Create<UIView>(transform, "countriesListViewHeader");
            countriesListViewHeader.BackgroundColor = Colors.Black;
            countriesListViewHeader.CornerRadius = new Vector4(16f, 16f, 0f, 0f);
            countriesListViewHeader.Hidden = true;
            countriesListViewHeaderLabel = LabelFactory.Create(countriesListViewHeader.transform, 25);
            countriesListViewHeaderLabel.Color = Colors.White;
            countriesListViewHeaderLabel.Text = I18n.Other.Get("countrySelectionHeaderText");
            countriesListViewHeaderLabel.Hidden = true;
            countriesListView = UIRect.Create<UIListView>(transform, "countriesListView");
            countriesListView.Hidden = true;
            countriesListView.CornerRadius = new Vector4(0f, 0f, 16f, 16f);
            countriesListView.BackgroundColor = Colors.Black80;
            countriesListView.DataSource = new CountriesListViewDataSource();
            countriesListView.OnItemSelected.AddListener(OnCountrySelected);
            countriesListView.SetScrollbarThickness(6f);
            ScrollViewFactory.SetStyle(countriesListView);

            // Not awaited, so the form is usable while the geo-IP request is still running.
            SetCountryAndUnitByIp();
        }

        /// <summary>
        /// The unit is set before the null check, so a failed lookup still sets the toggle. For a
        /// null code, the controller's ToUpper call throws inside its try, is logged, and yields
        /// kilograms, so the toggle ends on metric.
        /// </summary>
        private async void SetCountryAndUnitByIp()
        {
            var dataSource = (CountriesListViewDataSource)countriesListView.DataSource;
            var countryCode = await Controller.GetCountryCodeByIp();
            var unit = Controller.GetWeightUnitByCountry(countryCode);
            SetWeightUnit(unit);
            UpdateWeightInputPlaceholder();
            if (countryCode == null)
            {
                return;
            }

            // Finds the row whose two-letter code matches the server's code. A code absent from
            // the local list gives -1, which is logged and leaves the country empty.
            var index = dataSource.Data.ToList()
                .FindIndex(a => a.TwoLetterCode == countryCode);
            if (index == -1)
            {
                log.Error("GeoIp Mapping Error. Provided GeoIp Country name not found in app local country list.");
                return;
            }
            // Marks the row in the list and then runs the same path as a manual pick, so the input
            // text and the controller's selectedCountry are both set.
            countriesListView.SelectItem(new ListViewPath(0,index));
            SelectCountry(index);
        }

        private void SetWeightUnit(Unit unit)
        {
            // Any unit other than Kilogram selects index 1 (imperial), e.g. Pound from a US code.
            unitsToggleBar.SelectedIndex = unit == Unit.Kilogram ? 0 : 1;
        }

        public string GetUserName()
        {
            return userNameInput.Text;
        }

        public UserGender GetGender()
        {
            return genderToggleBar.SelectedIndex == 0 ? UserGender.Male : UserGender.Female;
        }

        public UnitSystem GetUnits()
        {
            return unitsToggleBar.SelectedIndex == 0 ? UnitSystem.Metric : UnitSystem.English;
        }

        public string GetWeight()
        {
            return weightInput.Text;
        }

        public DateTime GetDateOfBirth()
        {
            return dateOfBirthPicker.Date;
        }

        public string CountrySelectionText
        {
            set => countryInput.Text = value;
            get => countryInput.Text;
        }

        /// <summary>
        /// Called by the controller's Start with the stored user's gender. It refreshes the weight
        /// placeholder and makes the nickname the active field.
        /// </summary>
        public void Set(UserGender gender)
        {
            genderToggleBar.SelectedIndex = gender == UserGender.Male ? 0 : 1;
            UpdateWeightInputPlaceholder();
            SelectedInputChanged(userNameInput);
        }

        private void ShowCountries()
        {
            // false reveals the list and hides every form widget.
            HideCountries(false);

            //dataSource is predefined in Initialize
            countriesListView.ReloadData();
            // Scrolls to the last chosen row; selectedCountryIndex starts at 0, so the first row
            // shows when nothing has been picked.
            countriesListView.ScrollToPath(new ListViewPath(0,selectedCountryIndex));
        }

        private int selectedCountryIndex = 0;
        /// <summary>
        /// Only the row is used, since the list is addressed as a single section 0 elsewhere.
        /// </summary>
        private void OnCountrySelected(int idx, int row)
        {
            SelectCountry(row);

            HideCountries();
            // A pick fills the field, so any "country" error from an earlier validation is cleared
            // at once.
            countryInput.SetError(false);
        }

        /// <summary>
        /// Keeps the index for scrolling, puts the display name in the input (the value validated
        /// under "country"), and gives the two-letter code to the controller for submission.
        /// </summary>
        private void SelectCountry(int index)
        {
            selectedCountryIndex = index;
            var dataSource = (CountriesListViewDataSource)countriesListView.DataSource;
            var selectedCountry = dataSource.Data[index];

            CountrySelectionText = selectedCountry.Name;

            Controller.OnCountrySelected(selectedCountry.TwoLetterCode);
        }

        /// <summary>
        /// hide=true shows the form and hides the picker; false does the reverse. It is virtual so
        /// subclasses can toggle views of their own too.
        /// </summary>
        public virtual void HideCountries(bool hide = true)
        {
            userNameInput.Hidden = !hide;
            detailsLabel.Hidden = !hide;
            genderInputField.Hidden = !hide;
            genderToggleBar.Hidden = !hide;
            weightInput.Hidden = !hide;
            unitsInputField.Hidden = !hide;
            dateOfBirthPicker.Hidden = !hide;
            countryInput.Hidden = !hide;
            countrySelectionButton.Hidden = !hide;
            countryInputArrow.Hidden = !hide;
            ContinueButton.Hidden = !hide;

            countriesListView.Hidden = hide;
            countriesListViewHeader.Hidden = hide;
            countriesListViewHeaderLabel.Hidden = hide;
        }

        /// <summary>
        /// Validation failures only show field errors. Otherwise the button is disabled for the
        /// request so it can't be sent twice. API errors show the server's message and other
        /// exceptions their own message. finally runs even after those returns and re-enables the
        /// button unless the screen was destroyed, as when success navigates away.
        /// </summary>
        private async void OnContinueButtonClick()
        {
            var success = Controller.ValidateInputData();
            if (!success)
                return;

            ContinueButton.Interactable = false;
            try
            {
                await Controller.SendAndActivateUserProfile();
            }
            catch (Backend.Api.ApiErrorException error)
            {
                FlashMessageFactory.CreateError(error.Error.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();
                return;
            }
            catch (Exception ex)
            {
                FlashMessageFactory.CreateError(ex.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();
                return;
            }
            finally
            {
                if (!IsDestroyed())
                    ContinueButton.Interactable = true;
            }
        }

        /// <summary>
        /// The keys "weight", "nickname" and "country" are the ones ValidateInputData fills. A null
        /// message clears that field's error.
        /// </summary>
        public void OnValidation(EditProfileInputValidator validator)
        {
            var weightError = validator.GetErrorMessage("weight");
            weightInput.SetError(weightError != null, weightError);
            var nicknameError = validator.GetErrorMessage("nickname");
            userNameInput.SetError(nicknameError != null, nicknameError);
            var countryError = validator.GetErrorMessage("country");
            countryInput.SetError(countryError != null, countryError);
            dateOfBirthPicker.ValidateAndShowError();
            var date = dateOfBirthPicker.Date;
            // DateTime.MinValue counts as no date. For a birth date 10 years ago, adding 15 years
            // lands 5 years in the future, so the minimum-age message shows.
            if (date > DateTime.MinValue && date.AddYears(15) > DateTime.Now)
            {
                FlashMessageFactory.CreateError(I18n.General.Get("minimumAgeErrorMessage"), PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom).Show();
            }
            // Error labels below the fields change their heights, so positions are recomputed.
            LayoutChildren();
        }

        /// <summary>
        /// Called by the controller when the availability check reports the name as taken.
        /// </summary>
        public void UnavailableUsername()
        {
            userNameInput.SetError(true, I18n.Other.Get("unavailableUsernameErrorMessage"));
            LayoutChildren();
        }

        private void OnUsernameValueChanged(string change)
        {
            Controller.UsernameTextChanged(change);
            RemoveErrorIfFocused(userNameInput);
        }

        protected abstract void SelectedInputChanged(UIRect selectedInput);

        private void OnUnitsToggleBarValueChanged(int index)
        {
            SelectedInputChanged(unitsInputField);
            UpdateWeightInputPlaceholder();
        }

        private void UpdateWeightInputPlaceholder()
        {
            // WeightUnit reads the units toggle, so this must run after the toggle changes. For
            // metric the text becomes the placeholder plus " [" + formatted kilogram unit + "]".
            var weightUnitString = PeldaRia.Utils.Formatters.UnitFormatter.FormatUnit(Controller.WeightUnit);
            weightInput.PlaceholderText = I18n.Other.Get("userProfileWeightPlaceholder") + " [" + weightUnitString + "]";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The toggle bars are sized to their items after the base layout, and the list header
            // spans the screen at 73 units high.
            genderToggleBar.SetPreferredWidth();

            unitsToggleBar.SetPreferredWidth();
            countriesListViewHeader.Size = new Vector2(Width, 73f);
        }

        public UIButton GetFillButton()
        {
            return fillDebugDataButton;
        }
    }
}
