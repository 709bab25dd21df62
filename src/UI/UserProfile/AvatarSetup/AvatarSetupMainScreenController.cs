/*
 * Drives the avatar setup main screen. On Start it requests category types and categories in
 * parallel and, unless a profile screen is already on the stack, loads the current avatar and its
 * prefabs. The category results come back through the messenger as a CategoriesRefreshedMessage,
 * whose handler adjusts the list, hands it to the screen and then fills the buttons with the
 * user's current parts and preset. A UserAvatarSetupChangedMessage refreshes the button contents
 * when a setup is saved. Two flags decide whether the loading indicator or the error view shows,
 * and after each await the code stops if the component was destroyed.
 */
using Caliburn.Micro;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UserProfile.AvatarSetup.BodyType;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using Sydenor.UI.UserProfile.AvatarSetup.Preset;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenController : AppScreenController,
        IHandle<CategoriesRefreshedMessage>,
        IHandle<UserAvatarSetupChangedMessage>
    {
        private AvatarSetupMainScreenBase screen;
        private IAvatarInfoManager avatarInfoManager;
        private IUserAvatarManager userAvatarManager;
        private IAssetInstanceManager assetInstanceManager;

        private List<AvatarCategoryTypeData> categoryTypes;
        private List<AvatarCategoryData> categories;

        /// <summary>
        /// True while LoadAvatarAsync runs; it blocks a second, concurrent load.
        /// </summary>
        private bool loadingAvatar;
        /// <summary>
        /// False after a failed load, which makes UpdateLoading show the error view.
        /// </summary>
        private bool avatarLoaded;

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("model_setup");

            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();

            // The screen is the component on the same object that added this controller in its own
            // Awake.
            screen = GetComponent<AvatarSetupMainScreenBase>();
        }

        protected override void Start()
        {
            base.Start();
            Load();
        }

        private void Load()
        {
            LoadAvatarSetupCategories();

            // don't load the avatar if we're entering Avatar Screen from Profile
            if (!ScreensController.Screens.Any(s => s is ProfileScreenBase))
            {
                LoadAvatarAsync();
            }
            else
            {
                // treat the avatar as if it was already loaded for showing the correct screen state
                avatarLoaded = true;
            }
        }

        private async void LoadAvatarAsync()
        {
            if (loadingAvatar)
            {
                return;
            }

            try
            {
                // Set before the first await, so the indicator shows at once and a repeated call
                // returns early.
                loadingAvatar = true;
                UpdateLoading();

                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync();

                // A false result is turned into an exception, so both ways of failing end in the
                // catch below.
                avatarLoaded = await assetInstanceManager.LoadPrefabsAsync(avatarSetup);

                if (!avatarLoaded)
                {
                    throw new Exception("Unable to load all parts");
                }

                if (IsDestroyed)
                {
                    return;
                }

                screen.SetAvatar(avatarSetup);
            }
            catch (Exception e)
            {
                log.Error($"Avatar loading failed: {e.Message}");
                avatarLoaded = false;
            }

            // After destruction the flag and the indicator are left untouched; otherwise the
            // indicator is hidden and, if loading failed, the error view is shown.
            if (IsDestroyed)
            {
                return;
            }

            loadingAvatar = false;
            UpdateLoading();
        }

        private void UpdateLoading()
        {
            if (loadingAvatar)
            {
                // The indicator's cancel action closes the screen.
                screen.ShowLoadingIndicator(I18n.Other.Get("profileLoading"), screen.Close);
            }
            else
            {
                screen.HideLoadingIndicator();

                // Without a loaded avatar, the error view shows even when the categories loaded
                // without problems.
                if (!avatarLoaded)
                {
                    screen.ShowErrorView();
                }
            }
        }

        public void LoadAvatarSetupCategories()
        {
            screen.ShowLoadingIndicator(I18n.Other.Get("avatarMainScreenLoadingInfo"), screen.Close);

            var getTypesTask = avatarInfoManager.GetAvatarCategoryTypesAsync();
            var getCategoriesTask = avatarInfoManager.GetAllAvatarCategoryAsync();

            // The continuation may run off the UI thread, so results go back through
            // PublishOnUIThread; a fault or cancellation in either task sends nulls, which the
            // screen turns into its error view.
            Task.WhenAll(getTypesTask, getCategoriesTask).ContinueWith(t =>
            {
                if (getTypesTask.IsFaulted || getCategoriesTask.IsFaulted || getTypesTask.IsCanceled || getCategoriesTask.IsCanceled)
                {
                    messenger.PublishOnUIThread(new CategoriesRefreshedMessage(null, null));
                }
                else
                {
                    messenger.PublishOnUIThread(new CategoriesRefreshedMessage(getTypesTask.Result, getCategoriesTask.Result));
                }
            });
        }

        private void SetCategories(List<AvatarCategoryTypeData> categoryTypes, List<AvatarCategoryData> categories)
        {
            screen.Set(categoryTypes, categories);

            // With the categories in place, this shows the avatar loading indicator again if the
            // avatar is still loading, or hides the indicator.
            UpdateLoading();
        }

        private async void SetContent(UserAvatarSetup currentSetup = null)
        {
            // Content needs buttons, so nothing happens until the categories have loaded.
            if (categoryTypes.IsNullOrEmpty() || categories.IsNullOrEmpty())
            {
                return;
            }

            // A setup passed in by a change message is used as is; otherwise the current one is
            // fetched.
            currentSetup ??= await avatarInfoManager.GetCurrentUserAvatarSetupAsync();

            if (IsDestroyed)
            {
                return;
            }

            List<UserAvatarPartItem> currentSetupParts = await userAvatarManager.GetCurrentUserAvatarSetupPartsAsync();
            if (currentSetupParts == null || IsDestroyed)
            {
                return;
            }

            List<AvatarPresetData> presets = await avatarInfoManager.GetAvatarPresetsAsync(true);
            AvatarPresetData currentPreset = presets?.FirstOrDefault(p => p.Id == currentSetup.PresetId);
            // If no preset matches the setup's PresetId, the buttons keep their old contents.
            if (IsDestroyed || currentPreset == null)
            {
                return;
            }

            List<string> colorableCategories = await userAvatarManager.GetColorableCategoriesInCurrentUserSetup();
            if (IsDestroyed)
            {
                return;
            }

            screen.SetContent(currentSetupParts, colorableCategories, currentPreset.Title);
        }

        public Action<string, string> GetOpenSelectorAction(AvatarCategoryData category)
        {
            // "body" and "preset" open their own screens; every other Id opens the general part
            // selector.
            return category.Id switch
            {
                "body" => OpenBodyTypeSelectorScreen,
                "preset" => OpenPresetSelectorScreen,
                _ => OpenBasicSelectorScreen
            };
        }

        private void OpenBasicSelectorScreen(string id, string title)
        {
            SelectPartScreenBase screen =
                UIScreen.CreateScreen<SelectPartScreenBase, SelectPartScreenDesktop, SelectPartScreenBase,
                    SelectPartScreenDesktop>();
            screen.Set(id, title);

            OpenSelectorScreen(screen);
        }

        private void OpenPresetSelectorScreen(string id, string title)
        {
            SelectPresetScreenBase screen =
                UIScreen.CreateScreen<SelectPresetScreenBase, SelectPresetScreenDesktop, SelectPresetScreenBase,
                    SelectPresetScreenDesktop>();

            // The preset screen is not given the id or the title.
            OpenSelectorScreen(screen);
        }

        private void OpenBodyTypeSelectorScreen(string id, string title)
        {
            SelectBodyTypeScreenBase screen =
                UIScreen.CreateScreen<SelectBodyTypeScreenBase, SelectBodyTypeScreenDesktop,
                    SelectBodyTypeScreenBase, SelectBodyTypeScreenDesktop>();
            screen.Set(id, title);

            OpenSelectorScreen(screen);
        }

        private void OpenSelectorScreen(BaseAvatarSetupScreen screen)
        {
            if (screen == null)
            {
                return;
            }

            ScreensController.Push(screen);
        }

        void IHandle<CategoriesRefreshedMessage>.Handle(CategoriesRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            categoryTypes = message?.CategoryTypes?.ToList();
            categories = message?.Categories?.ToList();

            if (categories != null)
            {
                if (!categories.Any(c => c.Id == "preset"))
                {
                    // A preset row is added under the "avatar" type when the loaded list lacks
                    // one, so that SetCurrentSetup finds its "preset" button.
                    categories?.Add(new AvatarCategoryData { CategoryType = "avatar", Id = "preset", Title = I18n.Other.Get("avatarSetupButtonPreset") });
                }
            }

            // "head" and "hair" never get buttons, and their parts are skipped when content is
            // set.
            categories = categories?.Where(c => c.Id != "head" && c.Id != "hair")?.ToList();

            // A null message or a null list passes through as null and makes the screen show its
            // error view.
            SetCategories(categoryTypes, categories);
            SetContent();
        }

        void IHandle<UserAvatarSetupChangedMessage>.Handle(UserAvatarSetupChangedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // While a save runs and once it is done, the buttons show the new setup; a failed or
            // skipped save puts them back to the initial setup.
            UserAvatarSetup avatarSetup = message.SavingStatus switch
            {
                UserAvatarSetupChangedMessage.Status.Started => message.NewAvatarSetup,
                UserAvatarSetupChangedMessage.Status.Done => message.NewAvatarSetup,
                UserAvatarSetupChangedMessage.Status.Failed => message.InitialAvatarSetup,
                UserAvatarSetupChangedMessage.Status.Skipped => message.InitialAvatarSetup,
                _ => message.NewAvatarSetup,
            };

            SetContent(avatarSetup);
        }
    }
}
