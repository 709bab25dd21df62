/*
 * Backs the profile screen: it checks username availability with a debounce, validates the form,
 * converts and submits the profile, and resolves a country from the device's IP.
 * UsernameTextChanged resets a half-second timer that Update counts down. Once the timer runs out,
 * every frame calls UsernameValidationCheck, which starts at most one request at a time and only
 * for new text of three or more characters. ValidateInputData gathers the screen's values under
 * keys for EditProfileInputValidator and passes the validator back to the screen to show errors.
 * SendAndActivateUserProfile then updates the server and local storage and navigates to startup.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Common.Misc.Analytics;
using Sydenor.Backend.Common.Misc.GeoIp;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.Analytics;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.User;
using fastJSON;
using PeldaRia.Backend.Utils;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System.Threading;
using System.Collections.Generic;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenController : AppScreenController
    {
        private const int UsernameValidationMinimumLength = 3;
        private const float TimeoutDuration = 0.5f;
        /// <summary>
        /// Seconds left before the next availability check. Update subtracts frame time from it.
        /// </summary>
        private float timeout = TimeoutDuration;
        private EditUserProfileScreenBase screen;
        private EditProfileInputValidator EditProfileInputValidator { get; set; }
        /// <summary>
        /// currentUsernameText is the latest typed text; validateUsernameText is the text last sent
        /// for checking. Comparing the two avoids repeat requests.
        /// </summary>
        private string currentUsernameText = "";
        private string validateUsernameText = "";
        private IUserManager userManager;
        /// <summary>
        /// Starts true, so the form can pass before any check has finished. It holds the result of
        /// the latest check and is also required by ValidateInputData.
        /// </summary>
        private bool usernameAvailability = true;
        private Task<bool> validationTask;
        private string selectedCountry;
        /// <summary>
        /// selectedCountry is the user's pick and serverCountry is the geo-IP result; both go to
        /// analytics after submission.
        /// </summary>
        private string serverCountry;
        private MiscApiManager miscApiManager;
        private INetworkCheckingManager networkCheckingManager;
        private CancellationTokenSource geoIpCancellationTokenSource;
        private ICountryCodeAnalytics countryCodeAnalytics;
        private ILoginAnalyticsEventManager loginAnalyticsEventManager;

        protected override void Awake()
        {
            base.Awake();
            userManager = IoC.Get<IUserManager>();
            miscApiManager = IoC.Get<MiscApiManager>();
            networkCheckingManager = IoC.Get<INetworkCheckingManager>();
            loginAnalyticsEventManager = IoC.Get<ILoginAnalyticsEventManager>();
            var countryCodeAnalyticsManager = IoC.Get<IAnalyticEventManager>();
            // Without a registered analytics manager this stays null, and the country report after
            // submission is skipped.
            if (countryCodeAnalyticsManager != null)
                countryCodeAnalytics = new CountryCodeAnalytics(countryCodeAnalyticsManager);
        }

        protected override void Start()
        {
            base.Start();
            screen = this.GetScreen<EditUserProfileScreenBase>();
            // Delegates rather than fixed values, so the weight range and its message follow the
            // units selected at validation time.
            EditProfileInputValidator = new EditProfileInputValidator(GetMinimumWeight, GetMaximumWeight, GetWeightErrorMessage);

            var user = userManager.GetUser();
            screen.Set(user.Gender);
        }

        public void Update()
        {
            // For example, after a keystroke at 60 fps the timer needs about 30 frames to fall
            // below zero. After that the check runs every frame until the next edit resets it.
            if (timeout >= 0)
            {
                timeout -= UnityEngine.Time.deltaTime;
                return;
            }

            UsernameValidationCheck();
        }

        private void UsernameValidationCheck()
        {
            if (currentUsernameText.Length < UsernameValidationMinimumLength)
                return;

            if (validationTask != null && !validationTask.IsCompleted)
                return;

            // Text already checked sends no new request, but a taken name re-shows its error, so
            // editing back to it brings the error back.
            if (currentUsernameText.Equals(validateUsernameText))
            {
                if (!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
                return;
            }

            ValidateUsername().AsyncCall();
        }

        private async Task ValidateUsername()
        {
            if (validationTask == null || validationTask.IsCompleted)
            {
                validateUsernameText = currentUsernameText;
                validationTask = new ApiOperationUsernameAvailability(validateUsernameText).SendAsync(false);
                usernameAvailability = await validationTask;
                // The screen may have been closed while the request was pending, so it is not
                // touched then.
                if (IsDestroyed)
                    return;

                if (!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
            }
        }

        public void UsernameTextChanged(string change)
        {
            currentUsernameText = change;
            timeout = TimeoutDuration;
        }

        public bool ValidateInputData()
        {
            var errors = new Dictionary<string, string>();
            var username = screen.GetUserName();
            errors.Add("nickname", username);
            // Turns "72,5" into "72.5" so both separators validate alike; ?. keeps a null text
            // null.
            var weight = screen.GetWeight()?.Replace(',', '.');
            errors.Add("weight", weight);
            var country = screen.CountrySelectionText;
            errors.Add("country", country);
            // A username reported as taken fails the form even when every field is valid.
            var success = EditProfileInputValidator.ValidateAll(errors) && usernameAvailability;
            var dateOfBirth = screen.GetDateOfBirth();
            // The birth date must be set and lie more than 15 years back, the counterpart of the
            // screen's minimum-age message.
            success &= dateOfBirth != DateTime.MinValue && dateOfBirth.AddYears(15) < DateTime.Now;

            // Called on success too, so errors from earlier attempts are cleared.
            screen.OnValidation(EditProfileInputValidator);
            if (!success)
            {
               loginAnalyticsEventManager.SendUserProfileSetFailedAsync(userManager.GetUser(), "The Input data is not valid").AsyncCall();
            }

            return success;
        }

        public async Task SendAndActivateUserProfile()
        {
            // Works on a deep copy, so the stored user stays unchanged if a request fails; the
            // local save happens only after both calls succeed.
            UserData newUserData = JSON.DeepCopy(userManager.GetUser());
            newUserData.Username = screen.GetUserName();
            newUserData.Gender = screen.GetGender();
            newUserData.UnitSystem = screen.GetUnits();
            newUserData.Weight = GetWeightInKilograms();
            newUserData.CountryCode = selectedCountry;
            newUserData.BirthDate = screen.GetDateOfBirth().FormatDateUtc();
            try
            {
                await new ApiOperationPutUser(newUserData).SendAsync();
                // AccountSet takes the value returned by the activation call.
                newUserData.AccountSet = await new ApiOperationActivateAccount().SendAsync();
                loginAnalyticsEventManager.SendUserProfileSetSucceededAsync(newUserData).AsyncCall();
            }
            catch (Exception ex)
            {
                log.Warn("SendAndActivateUserProfile fail: " + ex.Message);
                loginAnalyticsEventManager.SendUserProfileSetFailedAsync(newUserData, ex.ToAnalyticReasonMessage()).AsyncCall();
                // Rethrown so the screen's click handler shows the message and re-enables the
                // button.
                throw;
            }

            if (countryCodeAnalytics != null)
            {
                countryCodeAnalytics.SetCountryCodes(serverCountry, selectedCountry);
                countryCodeAnalytics.Send();
            }

            userManager.Save((userData) =>
            {
                userData.Username = newUserData.Username;
                userData.Gender = newUserData.Gender;
                userData.UnitSystem = newUserData.UnitSystem;
                userData.Weight = newUserData.Weight;
                userData.CountryCode = newUserData.CountryCode;
                userData.AccountSet = newUserData.AccountSet;
                userData.BirthDate = newUserData.BirthDate;
                userData.AccountSet = newUserData.AccountSet;
            });
            GetComponentInParent<UIController>().NavigateToStartupScreen(userManager.LoggedUserInfo());

            CleanGeoIpCancellationTokenSource();
        }

        public async Task<string> GetCountryCodeByIp()
        {
            // Cancels and drops any earlier lookup's token source before starting a new one.
            CleanGeoIpCancellationTokenSource();

            geoIpCancellationTokenSource = new CancellationTokenSource();
            try
            {
                var geoIpData = await miscApiManager.GetGeoIpData(geoIpCancellationTokenSource.Token);
                // A null response yields a null code, which the screen treats as no country.
                serverCountry = geoIpData?.CountryCode;

                return serverCountry;
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to retrieve GeoIpData - IP address was not retrieved");
                return null;
            }
            finally
            {
                CleanGeoIpCancellationTokenSource();
            }
        }

        public Unit GetWeightUnitByCountry(string countryCode)
        {
            try
            {
                // For example, "us" becomes "US", which RegionInfo marks non-metric, giving Pound.
                // A null or unknown code throws here, and the catch falls through to Kilogram.
                var regionInfo = new System.Globalization.RegionInfo(countryCode.ToUpper());
                if (regionInfo.IsMetric)
                {
                    return Unit.Kilogram;
                }

                return Unit.Pound;
            }
            catch (Exception e)
            {
                log.Warn(e,"Getting region info for country code " + countryCode + " failed");
            }
            return Unit.Kilogram;
        }

        private float ParseWeight(string weight)
        {
            return ParserUtils.ParseFloat(weight);
        }
        
        private float GetWeightInKilograms()
        {
            // With imperial units and "165" typed, 165 lb is converted to about 74.8 kg. Weight is
            // always sent in kilograms.
            return (float)UnitConverter.ConvertMass(ParseWeight(screen.GetWeight()), WeightUnit, Unit.Kilogram);
        }

        public Unit WeightUnit => screen.GetUnits() == UnitSystem.Metric ? Unit.Kilogram : Unit.Pound;

        private double GetMinimumWeight()
        {
            // Bounds come from UserData.MmdWeight for the current unit system, so they switch when
            // the units toggle changes.
            return UserData.MmdWeight.GetMin(screen.GetUnits());
        }

        private double GetMaximumWeight()
        {
            return UserData.MmdWeight.GetMax(screen.GetUnits());
        }

        private string GetWeightErrorMessage()
        {
            // Each bound is printed with one decimal, e.g. a minimum of 40 shows as "40.0".
            return I18n.Other.Get("PleaseEnterValueBetween") 
                + $" {GetMinimumWeight():0.0} - {GetMaximumWeight():0.0}";
        }

        public void OnCountrySelected(string twoLetterCode)
        {
            selectedCountry = twoLetterCode;
        }

        /// <summary>
        /// Does nothing when no source exists, so both the finally block and the submission path
        /// can call it.
        /// </summary>
        private void CleanGeoIpCancellationTokenSource()
        {
            if (geoIpCancellationTokenSource == null)
                return;

            geoIpCancellationTokenSource.Cancel();
            geoIpCancellationTokenSource.Dispose();
            geoIpCancellationTokenSource = null;
        }
    }
}
