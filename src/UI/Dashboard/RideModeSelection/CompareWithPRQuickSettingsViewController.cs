/*
 * Keeps the personal-best comparison flag in a nullable cache. The cache is filled from the user
 * manager's remote settings on first read and written back through the user manager's Save when
 * the value changes.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class CompareWithPRQuickSettingsViewController : ViewController
    {
        private IUserManager userManager;
        /// <summary>
        /// Null until the first get or set; afterwards it holds the last known value.
        /// </summary>
        private bool? personalBestEnabled;

        protected override void Awake()
        {
            base.Awake();

            userManager = IoC.Get<IUserManager>();
        }

        public bool PersonalBestEnabled
        {
            get
            {
                // If it's null, get value from user manager.
                if (personalBestEnabled.HasValue)
                {
                    return personalBestEnabled.Value;
                }

                personalBestEnabled = userManager.GetRemoteSettings().PersonalBestVirtualRider;

                return personalBestEnabled.Value;
            }
            set
            {
                // An unchanged value is not saved again, but with an empty cache a set always
                // saves, even if it matches the stored setting.
                if (personalBestEnabled.HasValue && personalBestEnabled.Value == value)
                    return;

                userManager.Save((userSettingsData) => 
                {
                    userSettingsData.PersonalBestVirtualRider = value;
                });

                // Save value into cache.
                personalBestEnabled = value;
            }
        }
    }
}
