/*
 * Registers the edit-profile field rules with the InputValidator base, keyed by the three input
 * name constants. The weight bounds and their error message are passed in as delegates, not fixed
 * values.
 */
using System.Collections.Generic;
using Sydenor.Utils;

namespace Sydenor.UI.Login.SignUp
{
    public class EditProfileInputValidator : InputValidator
    {
        /// <summary>
        /// The validator looks up each field's conditions by these keys.
        /// </summary>
        public const string InputNickname = "nickname";
        public const string InputWeight = "weight";
        public const string InputCountry = "country";

        public EditProfileInputValidator(System.Func<double> getWeightFrom, System.Func<double> getWeightTo, System.Func<string> getErrorMessage)
        {
            var invalidNicknameErrorMessage = I18n.Other.Get("invalidNicknameErrorMessage");

            var conditionNickname = new List<Condition>
            {
                new ConditionPattern("^[a-zA-Z0-9._-]{4,25}$", invalidNicknameErrorMessage),
            };

            var conditionWeight = new List<Condition>
            {
                new ConditionRange(getWeightFrom, getWeightTo, getErrorMessage),
            };

            var conditionCountry = new List<Condition>
            {
                new ConditionPattern("^.{1,}$", I18n.Other.Get("countryMustNotBeEmptyErrorMessage")),
            };

            AddValidation(InputNickname, conditionNickname);
            AddValidation(InputWeight, conditionWeight);
            AddValidation(InputCountry, conditionCountry);
        }
    }
}
