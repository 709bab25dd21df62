/*
 * A controller ties SettingsView to the current user. Awake resolves the view, the user manager
 * (through IoC), the user and the platform, and Start then fills the view and decides which rows
 * can be edited. Edits come back through SetFtp, SetWeight and SetGender, which update the view
 * and hand SaveIf a callback that reports whether the stored value changed. User-changed and
 * user-refreshed messages repopulate every row. On desktop and tvOS, Update polls the static tvOS
 * deselect check each frame.
 */
using Caliburn.Micro;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsViewController : ViewController, IHandle<UserDataChangedMessage>, IHandle<UserRefreshedMessage>
    {
        SettingsView view;
        IUserManager userManager;
        UserData user;
        PeldaRia.UI.PlatformType platform;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<SettingsView>();
            userManager = IoC.Get<IUserManager>();
            user = userManager.GetUser();
            platform = UIScreenUtil.Platform();
        }

        protected override void Start()
        {
            base.Start();

            UpdateUserData(user);

            int min = UserData.MmdFtp.Min;
            int max = UserData.MmdFtp.Max;
            // The error message is formatted with the same min and max that bound the input.
            view.FtpItem.SetEditable(min, max, I18n.Other.Get("userProfileFtpErrorMessageFormat", min, max), SetFtp);

            // When BuildConfig.IsLorvavoApp is set, weight is read-only, and the message shown
            // depends on TgManager.IsB2BGuest().
            if (BuildConfig.IsLorvavoApp)
            {
                if (TgManager.IsB2BGuest())
                {
                    view.WeightItem.SetEditDisabledWithError(I18n.Other.Get("yourWeightCannotBeChangedInLorvavoGuestAccountLabel"));
                }
                else
                {
                    view.WeightItem.SetEditDisabledWithError(I18n.Other.Get("yourWeightCanBeChangedInLorvavoAccountLabel"));
                }
   
            }
            else
            {
                // The weight bounds come from the user's unit system and are cast to int, matching
                // input typed in that unit; SetWeight converts it to kilograms.
                min = (int)UserData.MmdWeight.GetMin(user.UnitSystem);
                max = (int)UserData.MmdWeight.GetMax(user.UnitSystem);
                view.WeightItem.SetEditable(min, max, 
                    I18n.Other.Get("userProfileWeightErrorMessageFormat", min, max), SetWeight);
            }

            // Gender is edited as the number 0 or 1, which SetGender casts to UserGender. The
            // error text is empty.
            view.GenderItem.SetEditable(0, 1, "", SetGender);
        }

        protected void Update()
        {
            if (platform == PlatformType.Desktop || platform == PlatformType.TvOS)
            {
                SettingsItem.UpdateNavigationForTvOS();
            }
        }

        /// <summary>
        /// Input is treated as pounds under the English unit system and converted to kilograms, so
        /// 150 becomes about 68.04. The callback compares as float and returns false when the
        /// weight is unchanged.
        /// </summary>
        public void SetWeight(double newValue)
        {
            if (user.UnitSystem == UnitSystem.English)
            {
                newValue = UnitConverter.ConvertMass(newValue, Unit.Pound, Unit.Kilogram);
            }

            view.SetWeight(newValue, user.UnitSystem);
            userManager.SaveIf(u =>
            {
                if ((float) newValue == u.Weight) return false;
                
                u.Weight = (float) newValue;
                return true;
            });
        }

        /// <summary>
        /// The typed number is cast straight to UserGender, so 1.0 becomes (UserGender)1.
        /// </summary>
        public void SetGender(double newValue)
        {
            view.SetGender((UserGender)newValue);
            userManager.SaveIf(u =>
            {
                if ((int) newValue == (int) u.Gender) return false;
                
                u.Gender = (UserGender) newValue;
                return true;
            });
        }

        /// <summary>
        /// The cast to int truncates, so a typed 250.7 is shown and stored as 250.
        /// </summary>
        public void SetFtp(double newValue)
        {
            view.SetFtp((int) newValue);
            userManager.SaveIf(u =>
            {
                if ((int) newValue == u.Ftp) return false;
                
                u.Ftp = (int) newValue;
                return true;
            });
        }

        /// <summary>
        /// A null user is ignored. If the birth date fails to parse, that row keeps whatever text
        /// it showed before.
        /// </summary>
        void UpdateUserData(UserData user)
        {
            if (user == null) return;
            
            view.SetUserName(user.Username);

            if (TryParseDateOfBirth(out var dateOfBirth))
            {
                view.SetDateOfBirth(dateOfBirth);
            }
            
            view.SetGender(user.Gender);
            view.SetWeight(user.Weight, user.UnitSystem);
            view.SetHeight(user.Height, user.UnitSystem);
            view.SetFtp(user.Ftp);
        }
        
        /// <summary>
        /// Any exception thrown while parsing is logged as a warning and turned into false with a
        /// default date.
        /// </summary>
        bool TryParseDateOfBirth(out System.DateTime dateTime)
        {
            try
            {
                dateTime = Backend.Utils.DateTimeUtils.ParseDate(user.BirthDate);
                return true;
            }
            catch (System.Exception ex)
            {
                log.Warn(ex, $"Failed to parse date of birth for user {user.Id}, {ex.Message}");
                dateTime = default;
                return false;
            }
        }

        /// <summary>
        /// The IsDestroyed check skips updates once this controller has been destroyed.
        /// </summary>
        void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            if (IsDestroyed) return;
            
            UpdateUserData(message.Data);
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed) return;
            
            UpdateUserData(message.User);
        }
    }
}
