/*
 * Shared sign-up screen that builds the email, password and confirm-password fields, the sign-up
 * and login buttons and two labels, and leaves their placement to the subclasses' LayoutChildren.
 * Awake attaches a SignupScreenController, which reads the fields through the Get methods and
 * reports validation back through OnValidation. A sign-up click validates first and only then runs
 * the controller's sign-up inside DoLoginWith.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
	public abstract class SignupScreenBase : BaseSignUpScreen
	{
		public UIButton LoginButton { get; private set; }
		public UIButton SignUpButton { get; private set; }

		public SignupScreenController Controller { get; private set; }

		protected UIErrorHighlightedInputField emailInput;
		protected UIErrorHighlightedInputField passwordInput;
		protected UIErrorHighlightedInputField confirmPasswordInput;
		protected UILabel alreadySydenorUserLabel;
		protected UILabel tosLabel;
		private UIButton fillDebugDataButton;

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<SignupScreenController>();
		}

		/// <summary>
		/// Runs every frame, so RemoveErrorIfFocused sees focus changes on the three inputs as soon
		/// as they happen.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			RemoveErrorIfFocused(emailInput);
			RemoveErrorIfFocused(passwordInput);
			RemoveErrorIfFocused(confirmPasswordInput);
		}

		protected override void Initialize()
		{
			base.Initialize();
		
			// All three inputs share a height of 44 and put their error label below the field. The
			// error label is trimmed to the field's width here, and the subclasses trim it again
			// after they change that width.
			emailInput = InputFieldFactory.CreateErrorHighlighted(transform);
			emailInput.Height = 44;
			emailInput.PlaceholderText = I18n.Other.Get("signupEmailPlaceholder");
			emailInput.KeyboardType = TouchScreenKeyboardType.EmailAddress;
			emailInput.name = "emailInput";
			emailInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
			emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width);

			passwordInput = InputFieldFactory.CreateErrorHighlighted(transform);
			passwordInput.Height = 44;
			passwordInput.ContentType = TMP_InputField.ContentType.Password;
			passwordInput.PlaceholderText = I18n.Other.Get("signupPasswordPlaceholder");
			passwordInput.name = "passwordInput";
			passwordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
			passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width);

			confirmPasswordInput = InputFieldFactory.CreateErrorHighlighted(transform);
			confirmPasswordInput.Height = 44;
			confirmPasswordInput.ContentType = TMP_InputField.ContentType.Password;
			confirmPasswordInput.PlaceholderText = I18n.Other.Get("signupConfirmPasswordPlaceholder");
			confirmPasswordInput.name = "confirmPasswordInput";
			confirmPasswordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
			confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width);

			alreadySydenorUserLabel = LabelFactory.Create(transform);
			alreadySydenorUserLabel.name = "alreadySydenorUserLabel";
			alreadySydenorUserLabel.Text = I18n.Other.Get("signupAlreadySydenorUser");
			alreadySydenorUserLabel.Height = 20;

			tosLabel = LabelFactory.Create(transform);
			tosLabel.name = "tosLabel";
			tosLabel.Text = I18n.Other.Get("signupPrivacyPolicyLabel");
			tosLabel.Height = 40;

			SignUpButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("loginSignUpButton").ToUpper());
			SignUpButton.name = "SignUpButton";
			SignUpButton.Height = 44;
			SignUpButton.OnClick.AddListener(OnSignUpButtonClick);

			LoginButton = ButtonFactory.CreateWithBorder(transform, I18n.Other.Get("loginLoginButton").ToUpper(), Colors.Black50, Colors.White, Colors.White);
			LoginButton.name = "LoginButton";
			LoginButton.Height = 44;
			// The login button does nothing but close this screen; it does not start a login
			// itself.
			LoginButton.OnClick.AddListener(Close);

			WaitingScreen = global::PeldaRia.UI.UIRect.Create<UI.Common.UIWaitingIndicatorView>(transform, "WaitingScreen");
			WaitingScreen.SetTarget(this);
		}

		public void OnValidation(SignupInputValidator validator)
		{
			// The keys must match the ones the controller puts in its validation dictionary:
			// email, password and confirmPassword. A null message clears the field's error, and
			// any other text shows it.
			var emailError = validator.GetErrorMessage("email");
			emailInput.SetError(emailError != null, emailError);

			var passwordError = validator.GetErrorMessage("password");
			passwordInput.SetError(passwordError != null, passwordError);

			var confirmPasswordError = validator.GetErrorMessage("confirmPassword");
			confirmPasswordInput.SetError(confirmPasswordError != null, confirmPasswordError);

			// A relayout is needed because the subclasses space the fields by whether each error
			// label is active.
			LayoutChildren();
		}

		public string GetEmail()
		{
			return emailInput.Text;
		}

		public string GetPassword()
		{
			return passwordInput.Text;
		}

		public string GetConfirmedPassword()
		{
			return confirmPasswordInput.Text;
		}

		/// <summary>
		/// Validation failures stop here, before DoLoginWith runs, so no sign-up request is made
		/// with invalid input; OnValidation has already shown the errors.
		/// </summary>
		private async void OnSignUpButtonClick()
		{
			if(!Controller.ValidateInputData()) {
				return;
			}
		
			await DoLoginWith(() =>
			{
				return Controller.SignUpAndNavigateToNextScreen();
			});
		}

		/// <summary>
		/// This can return null, so callers must allow for it, as the desktop navigation does.
		/// </summary>
		public UIButton GetFillButton()
		{
			return fillDebugDataButton;
		}
	}
}
