using System;
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Validates the sign-up form: a non-empty email, a password of at least MinPasswordLength
    /// characters and a confirmation equal to the password as it is when validated.
    /// </summary>
    public class SignupInputValidator : InputValidator
    {
        public const string EmailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        public const int MinPasswordLength = 6;

        public SignupInputValidator(Func<string> getPassword)
        {
            Cumulate = false;
            AddValidation("email", new List<Condition>
            {
                new ConditionPattern("^.+$", I18n.Other.Get(Translation.Localization.EmailMustNotBeEmpty)),
                new ConditionPattern(EmailPattern, I18n.Other.Get(Translation.Localization.SignupEmailOnlyFieldError)),
            });
            AddValidation("password", new List<Condition>
            {
                new ConditionPattern("^.{" + MinPasswordLength + ",}$", I18n.Other.Get(Translation.Localization.ShortPasswordErrorMessage)),
            });
            AddValidation("confirmPassword", new List<Condition>
            {
                new ConditionEqual(() => getPassword()?.Trim(), I18n.Other.Get(Translation.Localization.PasswordsDoNotMatch)),
            });
        }
    }
}
