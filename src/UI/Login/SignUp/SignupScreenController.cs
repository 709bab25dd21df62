/*
 * Validates the sign-up fields of its SignupScreenBase and performs the email-and-password
 * sign-up. Start fetches the screen, builds the validator and sends a screen-viewed analytics
 * event. ValidateInputData is then run by the screen and must succeed before it calls
 * SignUpAndNavigateToNextScreen. Success and failure each send two analytics events without
 * awaiting them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Login;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Login.SignUp
{
	public class SignupScreenController : BaseAuthController
	{
		/// <summary>
		/// This stays false unless Initialize is called, and it is passed through to SignUpAsync.
		/// </summary>
		private bool rememberMe;
		protected IAnalyticEventManager analyticEventManager;
		private ILoginManager loginManager;
		private SignupScreenBase screen;
		private SignupInputValidator signupInputValidator;

		protected override void Awake()
		{
			base.Awake();
			loginManager = Caliburn.Micro.IoC.Get<ILoginManager>();
			analyticEventManager = Caliburn.Micro.IoC.Get<IAnalyticEventManager>();
		}

		protected override void Start()
		{
			base.Start();
			screen = GetScreen<SignupScreenBase>();
			// The validator gets the GetPassword method rather than a string, so it can read the
			// password field at the moment it validates.
			signupInputValidator = new SignupInputValidator(screen.GetPassword);
			loginAnalyticsEventManager.SendSignUpScreenViewed().AsyncCall();
		}

		public void Initialize(bool rememberMe)
		{
			this.rememberMe = rememberMe;
		}

		public bool ValidateInputData()
		{
			var email = screen.GetEmail();
			var password = screen.GetPassword();
			var confirmedPassword = screen.GetConfirmedPassword();

			var data = new Dictionary<string, string>
			{
				{ "email", email },
				{ "password", password },
				{ "confirmPassword", confirmedPassword }
			};

			// Results are pushed to the screen whether validation passed or not, so errors from an
			// earlier attempt are cleared once the input is fixed.
			var isValid = signupInputValidator.ValidateAll(data);
			screen.OnValidation(signupInputValidator);
			return isValid;
		}

		public async Task SignUpAndNavigateToNextScreen()
		{
			DismissResetPasswordFlashMessage();
			try
			{
				var email = screen.GetEmail();
				var password = screen.GetPassword();
				var login = await loginManager.SignUpAsync(email, password, rememberMe);

				// If the component was destroyed during sign-up, no success analytics are sent and
				// no navigation happens.
				if (IsDestroyed) return;
				new SignupAnalytics(analyticEventManager).SetType(true, SignupAnalytics.SignupResult.Success).Send().AsyncCall();
				loginAnalyticsEventManager.SendSignUpSucceededAsync(AuthType.EmailPass).AsyncCall();
				GetComponentInParent<UIController>().NavigateToStartupScreen(login);
			}
			catch (Exception e)
			{
				new SignupAnalytics(analyticEventManager).SetType(e).Send().AsyncCall();
				loginAnalyticsEventManager.SendSignUpFailedAsync(AuthType.EmailPass, e.ToAnalyticReasonMessage()).AsyncCall();
				EmailAuthExceptionHandling(e, LoginType.CredentialsSignUp);
			}
		}
	}
}
