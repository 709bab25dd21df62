using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Validates the login form: the username must be a non-empty email and the password must not
    /// be empty. Only the first failure of a field is reported.
    /// </summary>
    public class LoginInputValidator : InputValidator
    {
        public const string InputUsername = "username";
        public const string InputPassword = "password";

        public LoginInputValidator()
        {
            Cumulate = false;
            AddValidation(InputUsername, new List<Condition>
            {
                new ConditionPattern("^.+$", I18n.Other.Get(Translation.Localization.LoginEmptyUsernameFieldError)),
                new ConditionPattern(SignUp.SignupInputValidator.EmailPattern, I18n.Other.Get(Translation.Localization.LoginEmailOnlyFieldError)),
            });
            AddValidation(InputPassword, new List<Condition>
            {
                new ConditionPattern("^.+$", I18n.Other.Get(Translation.Localization.LoginEmptyPasswordFieldError)),
            });
        }
    }
}
