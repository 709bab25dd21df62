/*
 * Pairs a user's stored data with its remote settings, both of which are required, and reports
 * onboarding and tutorial progress from them.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Login
{
    public class LoggedUserInfo
    {
        public UserData Data { get; }
        public UserSettingsDataRemote Settings { get; }

        public LoggedUserInfo(UserData data, UserSettingsDataRemote settings)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// True if either source records the step as done.
        /// </summary>
        public bool OnBoardingDone => Data.SegmentationDone || Settings.SegmentationDone;

        public bool DashboardTutorialCompleted => Data.DashboardTutorialCompleted || Settings.DashboardTutorialCompleted;
    }
}
