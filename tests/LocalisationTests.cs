/*
 * Checks the default texts of the localisation singleton, the career views' labels, the login and
 * signup input validators and the settings screen's UI scale list. xUnit runs the constructor
 * before every test: it points the test engine at a temp folder and makes IoC resolve nothing, so
 * views and validators are built without registered services. I18n.Instance is shared global state
 * that tests switch between languages. Parallel test runs are therefore turned off for the whole
 * assembly, and each test that depends on the language resets it to the default first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caliburn.Micro;
using PeldaRia.UI;
using Sydenor;
using Sydenor.Backend.Career;
using Sydenor.UI.Login;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.UserProfile.Career;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LocalisationTests
    {
        public LocalisationTests()
        {
            // Gives the engine a working folder under the temp path; the other test classes use
            // the same folder.
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-tests"));
            // Every IoC lookup returns null, so the code under test has to cope without container
            // services.
            IoC.GetInstance = (service, key) => null;
        }

        [Fact]
        public void TextsComeFromTheShippedDefaultsAndAMissingKeyStandsOut()
        {
            I18n.Instance.SetLang(I18n.Instance.DefaultLang);

            Assert.Equal("Menu about", I18n.Other.Get("menuAbout"));
            // Get formats extra arguments into the text. A missing key comes back wrapped in
            // exclamation marks, so it stands out on screen instead of showing as blank.
            Assert.Equal("Devices more info visit web dialog text \"x\"", I18n.Settings.Get("devicesMoreInfoVisitWebDialogText", "\"x\""));
            Assert.Equal("!noSuchKey!", I18n.Other.Get("noSuchKey"));

            // A language without texts of its own falls back to the defaults key by key.
            I18n.Instance.SetLang("de");
            Assert.Equal("de", I18n.Instance.Lang);
            Assert.Equal("Menu about", I18n.Other.Get("menuAbout"));

            // An unsupported code does not become the current language; Lang stays one of
            // SupportedLangs.
            I18n.Instance.SetLang("xx");
            Assert.Contains(I18n.Instance.Lang, I18n.Instance.SupportedLangs);
            // Restores the default so that later tests start from it.
            I18n.Instance.SetLang(I18n.Instance.DefaultLang);
        }

        [Fact]
        public void TheUpdateScreensVersionAndASignupFailureHaveDefaultTexts()
        {
            I18n.Instance.SetLang(I18n.Instance.DefaultLang);

            // updateVersion is a format string with a placeholder that takes the version number.
            Assert.Contains("1.0.0", string.Format(I18n.General.Get("updateVersion"), "1.0.0"));
            Assert.Equal("Signup error", I18n.Other.Get("signupError"));
        }

        /// <summary>
        /// The profile's career views put the date a level was reached and the points to the next
        /// level into their default texts.
        /// </summary>
        [Fact]
        public void TheCareerViewsShowTheLevelsDateAndThePointsToTheNextLevel()
        {
            I18n.Instance.SetLang(I18n.Instance.DefaultLang);
            // Views are created without a parent; only their labels are read back.
            var level = UIRect.Create<CurrentCareerLevelView>(null, "level");
            var career = UIRect.Create<CareerView>(null, "career");
            var reached = new DateTime(2024, 5, 3, 12, 0, 0, DateTimeKind.Utc);

            // The reached date must show in careerInfoLabel exactly as CareerHelper.FormatDate
            // writes it, so the check does not depend on a hard-coded date format.
            level.Set(null, "Rookie", 2, Color.white, reached);
            career.SetPointsToNextLevel(250);

            Assert.Contains(CareerHelper.FormatDate(reached), level.transform.Find("careerInfoLabel").GetComponent<UILabel>().Text);
            Assert.Contains("250", career.transform.Find("careerPointsToNextLevelLabel").GetComponent<UILabel>().Text);
        }

        [Fact]
        public void LoginNeedsAnEmailAndAPasswordAndReportsTheFirstFailureOnly()
        {
            var validator = new LoginInputValidator();

            // A username of only a space counts as empty. ValidateAll checks every field and keeps
            // an error per field, so both messages can be read afterwards.
            Assert.False(validator.ValidateAll(new Dictionary<string, string> { { "username", " " }, { "password", "" } }));
            Assert.Equal(I18n.Other.Get("loginEmptyUsernameFieldError"), validator.GetErrorMessage("username"));
            Assert.Equal(I18n.Other.Get("loginEmptyPasswordFieldError"), validator.GetErrorMessage("password"));

            // A non-empty username that is not an email address fails with the email-only message
            // instead of the empty-field one.
            Assert.False(validator.Validate("username", "ann"));
            Assert.Equal(I18n.Other.Get("loginEmailOnlyFieldError"), validator.GetErrorMessage("username"));

            // Spaces around a valid address are accepted.
            Assert.True(validator.ValidateAll(new Dictionary<string, string> { { "username", " ann@example.com " }, { "password", "x" } }));
        }

        [Fact]
        public void SignupConfirmationFollowsThePasswordAsItIsWhenValidated()
        {
            var password = "secret1";
            // The validator reads the password through this function at each validation, so a
            // later change to the captured variable is seen by the next check.
            var validator = new SignupInputValidator(() => password);
            var data = new Dictionary<string, string> { { "email", "ann@example.com" }, { "password", "secret1" }, { "confirmPassword", "secret1" } };

            Assert.True(validator.ValidateAll(data));

            password = "secret2";
            // confirmPassword in the data still holds the old value, so it no longer matches, and
            // the mismatch message is set on confirmPassword.
            Assert.False(validator.ValidateAll(data));
            Assert.Equal(I18n.Other.Get("PasswordsDoNotMatch"), validator.GetErrorMessage("confirmPassword"));

            // The seven-character secret1 passed above, while a five-character password is
            // rejected on its own.
            Assert.False(validator.Validate("password", "short"));
        }

        [Fact]
        public void SettingsListUiScalesAsWholePercents()
        {
            // Added to a bare GameObject; UIScaleItems needs no further set-up.
            var settings = new GameObject("settings").AddComponent<SettingsViewController>();

            // Six steps of 10 from 100 to 150, written as whole percents with no decimals.
            Assert.Equal(new[] { "100%", "110%", "120%", "130%", "140%", "150%" }, settings.UIScaleItems);
        }
    }
}
