/*
 * Drives the user profile screen: it resolves backend services, pushes the user name, career level
 * and progress, achievement badges and avatar into a ProfileScreenBase view, and opens detail
 * screens or the activities page on request. Start calls Load, which reads cached career data,
 * builds the badge list and starts the avatar load. Career data that is still null is marked
 * pending and filled in later by the refreshed-message handlers. Each step ends in UpdateLoading,
 * which keeps the loading indicator up while anything is pending and shows the error view if
 * loading ends without career info, career levels and a loaded avatar.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Career.Achievement;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.UI.Workout.FlashMessage;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class ProfileScreenController : AppScreenController,
        IHandle<CareerInfoRefreshedMessage>,
        IHandle<CareerLevelsRefreshedMessage>,
        IHandle<ChallengesRefreshedMessage>,
        IHandle<CareerAchievementsRefreshedMessage>,
        IHandle<UserAvatarSetupChangedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private ProfileScreenBase screen;
        private IUserManager userManager;
        private IChallengeManager challengeManager;
        private CareerManager careerManager;
        private SydenorComUrlProvider urlProvider;
        private IAvatarInfoManager avatarInfoManager;
        private IAssetInstanceManager assetInstanceManager;

        private Backend.User.UserData user;
        private CareerInfoData careerInfo;
        private IReadOnlyList<CareerLevelData> careerLevels;
        /// <summary>
        /// True only after the latest avatar load fetched the setup and loaded all its prefabs; any
        /// failure sets it back to false.
        /// </summary>
        private bool avatarLoaded;

        /// <summary>
        /// Held false while Load starts its three loads, so UpdateLoading calls made from inside
        /// them keep the indicator up instead of hiding it or showing an error for data not yet
        /// requested.
        /// </summary>
        private bool loadingStarted;
        private bool Loading => loadingCareerInfo || loadingCareerLevels || loadingAvatar;
        private bool loadingCareerLevels;
        private bool loadingCareerInfo;
        private bool loadingAvatar;
        /// <summary>
        /// Achievements are not part of this check, so an empty badge list never leads to the error
        /// view.
        /// </summary>
        private bool Loaded => careerInfo != null && careerLevels != null && avatarLoaded;

        public bool PersonalRecordsFeatureFlag { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<ProfileScreenBase>();
            
            userManager = IoC.Get<IUserManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            careerManager = IoC.Get<CareerManager>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
            FeatureManager featureManager = IoC.Get<FeatureManager>();
            // The flag is read once here and not updated later in this class.
            PersonalRecordsFeatureFlag = featureManager.HasFlag(FeatureFlag.PersonalRecords);

            user = userManager.GetUser();
        }

        protected override void Start()
        {
            base.Start();

            screen.SetUserName(user.Username);

            Load();
        }

        public void ShowCareerDetail()
        {
            var screen = UIScreen.CreateScreen<CareerDetailScreenBase, CareerDetailScreenDesktop, CareerDetailScreenMobile, CareerDetailScreenAppleTv>();
            ScreensController.Push(screen);
        }

        public void ShowAchievementsDetail()
        {
            // Unlike ShowCareerDetail, the third and fourth type arguments reuse
            // AchievementsScreenBase and AchievementsScreenDesktop instead of separate variants.
            var screen = UIScreen.CreateScreen<AchievementsScreenBase, AchievementsScreenDesktop, AchievementsScreenBase, AchievementsScreenDesktop>();
            ScreensController.Push(screen);
        }

        public void ShowAppearanceSettings()
        {
            var screen = UIScreen.CreateScreen<AvatarSetupMainScreenBase, AvatarSetupMainScreenDesktop, AvatarSetupMainScreenMobile, AvatarSetupMainScreenDesktop>();
            ScreensController.Push(screen);
        }

        public void RetryLoad()
        {
            // Reruns the whole Load; the avatar part returns at once if an earlier avatar load is
            // still running.
            Load();
        }

        public async Task RedirectToMyActivities()
        {
            // If getting the authenticated URL throws, or opening it throws, the public activities
            // URL is opened instead.
            try
            {
                Uri url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.Activities);
                // The controller may have been destroyed during the await; in that case nothing is
                // opened.
                if (IsDestroyed)
                {
                    return;
                }

                UIUtils.OpenUrl(url);
            }
            catch
            {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(SydenorComPublicUrl.Activities));
            }
        }

        private void Load()
        {
            loadingStarted = false;

            LoadCareer();
            LoadAchievements();
            LoadAvatarAsync();

            // From here on UpdateLoading may hide the indicator, and this last call decides
            // between indicator, content and error once all three loads have been started.
            loadingStarted = true;

            UpdateLoading();
        }

        private void LoadCareer()
        {
            careerInfo = careerManager.GetCareerInfo();
            // A null result marks the value as pending; the matching refreshed-message handler
            // clears the flag later.
            loadingCareerInfo = careerInfo == null;

            careerLevels = careerManager.GetCareerLevels();
            loadingCareerLevels = careerLevels == null;
            
            // Runs even with null data, so the view gets a progress of 0 while career data is
            // pending.
            UpdateCareer();
        }

        private void UpdateCareer()
        {
            CareerMainLevelData currentMainLevel = careerManager.GetCurrentMainLevel();
            CareerMainLevelData nextMainLevel = careerManager.GetNextMainLevel();
            CareerLevelData currentLevel = careerManager.GetCurrentLevel();
            CareerLevelData nextLevel = careerManager.GetNextLevel();

            float progress = GetCareerProgress();
            screen.SetCareer(careerInfo, currentLevel, nextLevel, currentMainLevel, nextMainLevel, progress);

            UpdateLoading();
        }

        private async void LoadAvatarAsync()
        {
            // Prevents overlapping avatar loads, for example a RetryLoad while the first load is
            // still awaiting.
            if (loadingAvatar)
            {
                return;
            }

            try
            {
                loadingAvatar = true;
                UpdateLoading();

                UserAvatarSetup avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();
                bool avatarSuccessfullyLoaded = await assetInstanceManager.LoadPrefabsAsync(avatarSetup);
                avatarLoaded = avatarSuccessfullyLoaded;

                if (!avatarLoaded)
                {
                    // Throwing sends a partial prefab load into the same catch as any other
                    // failure, which logs it and leaves avatarLoaded false.
                    throw new Exception("Unable to load all parts");
                }

                // Checked after the awaits and before touching the view, because the controller
                // may have been destroyed meanwhile.
                if (IsDestroyed)
                {
                    return;
                }

                await screen.SetAvatar(avatarSetup);
            }
            catch (Exception e)
            {
                Log.Error($"Avatar loading failed: {e.Message}");
                avatarLoaded = false;
            }

            // After destruction the loading flag is left set and the indicator is not updated.
            if (IsDestroyed)
            {
                return;
            }

            loadingAvatar = false;
            UpdateLoading();
        }

        private void LoadAchievements()
        {
            // Null career achievements count as none. Only completed, non-notification-only
            // achievements become badges. Distinct relies on the achievement type's equality to
            // drop duplicates, and each badge keeps the badge URL and unlock time.
            IEnumerable<AchievementBadgeData> achievements =
                (careerManager.GetCareerAchievements() ?? new List<CareerAchievementData>())
                .Where(a => !a.NotificationOnly && a.IsCompleted())
                .Distinct()
                .Select(a => new AchievementBadgeData(a.Badge.Url, a.UnlockedAt));

            // Completed challenges also become badges, dated by the challenge end date.
            IEnumerable<AchievementBadgeData> challenges = challengeManager
                .GetChallenges()
                .Where(c => c.IsCompleted)
                .Select(a => new AchievementBadgeData(a.LogoUrl, a.DateTo));

            // Career badges come first, followed by challenge badges; no sorting is done here.
            var allAchievements = achievements.Concat(challenges);
            
            screen.SetAchievements(allAchievements.ToList());
        }

        private void UpdateLoading()
        {
            if (!loadingStarted || Loading)
            {
                // Cancelling the indicator closes the whole profile screen.
                screen.ShowLoadingIndicator(I18n.Other.Get("profileLoading"), cancelAction: screen.Close);
                return;
            }

            screen.HideLoadingIndicator();

            // Nothing is pending anymore, so a missing piece means a failure, for example a
            // refresh message that arrived with null levels.
            if (!Loaded)
            {
                screen.SetError();
            }
        }

        /// <summary>
        /// Returns a fractional level index: the current level index plus how far the overall
        /// points lie between this level's threshold and the next one. Example: index 3, thresholds
        /// 1000 and 2000, and 1500 points give 3 + 0.5 = 3.5. InverseLerp clamps the fraction to
        /// 0..1. At the last level, where there is no next level, the plain index is returned.
        /// </summary>
        private float GetCareerProgress()
        {
            if (careerInfo == null || careerLevels == null)
            {
                return 0;
            }

            CareerLevelData currentLevel = careerManager.GetCurrentLevel(out int _, out int currentLevelIndex);

            // An index of -1 means the current level was not found in the list, so the progress
            // falls back to 0.
            if (currentLevel == null || currentLevelIndex == -1)
            {
                return 0;
            }

            CareerLevelData nextLevel = careerManager.GetNextLevel();

            if (nextLevel == null)
            {
                return currentLevelIndex;
            }

            int currentLevelPoints = currentLevel.CareerPoints;
            int careerPoints = careerInfo.CareerPointsOverall;

            float progress = Mathf.InverseLerp(currentLevelPoints, nextLevel.CareerPoints, careerPoints);
            return currentLevelIndex + progress;
        }

        void IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Cleared even if the message carries null; the earlier value is then kept, and if
            // that is still null UpdateLoading shows the error view.
            loadingCareerInfo = false;

            if (message.careerInfo != null)
            {
                careerInfo = message.careerInfo;
            }

            UpdateCareer();
        }

        void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Same rule as for career info: the pending flag ends even if the message has no
            // levels.
            loadingCareerLevels = false;

            if (message.Levels != null)
            {
                careerLevels = message.Levels;
            }

            UpdateCareer();
        }

        public void Handle(ChallengesRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // The full badge list is rebuilt from both managers whether challenges or career
            // achievements were refreshed.
            LoadAchievements();
        }

        public void Handle(CareerAchievementsRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            LoadAchievements();
        }

        public void Handle(UserAvatarSetupChangedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // A saved setup shows the new avatar. A skipped or failed save restores the initial
            // one, and a failed save also flashes an error message.
            switch (message.SavingStatus)
            {
                case UserAvatarSetupChangedMessage.Status.Done:
                    screen.SetAvatar(message.NewAvatarSetup);
                    break;

                case UserAvatarSetupChangedMessage.Status.Skipped:
                    screen.SetAvatar(message.InitialAvatarSetup);
                    break;

                case UserAvatarSetupChangedMessage.Status.Failed:
                    screen.SetAvatar(message.InitialAvatarSetup);
                    WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("anErrorHasOccured")).Show();
                    break;
            }
        }

        /// <summary>
        /// One badge in the achievements list: a logo URL plus a date, which is the unlock time for
        /// career achievements and the end date for challenges.
        /// </summary>
        public readonly struct AchievementBadgeData
        {
            public string LogoUrl { get; }
            public DateTime Date { get; }

            public AchievementBadgeData(string logoUrl, DateTime date)
            {
                LogoUrl = logoUrl;
                Date = date;
            }
        }
    }
}
