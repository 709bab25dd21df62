/*
 * Drives a screen where the user picks one avatar part for a category and its color, previews it
 * on a model, buys it with coins and saves it. Awake resolves the services and the screen
 * component, and Start reads the coin balance and loads the list. Loading copies the user's
 * current setup twice, then lets the subclass fill Data and refreshes the screen. Selection and
 * color changes update currentSelectedItemId and currentSelectedItemColor, and SetPartToModel
 * swaps incompatible parts for defaults collected in compatibleParts. SaveChangesAsync builds a
 * setup from the initial copy plus these changes and publishes Started, then Done, Failed or
 * NotReady.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using Sydenor.Utils;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Subclasses supply LoadData, which fills Data with items of type T that the list shows and
    /// selection looks up by Id.
    /// </summary>
    public abstract class BaseAvatarPartSetupScreenController<T> : AppScreenController,
        Caliburn.Micro.IHandle<UserAvatarSetupChangedMessage>,
        Caliburn.Micro.IHandle<CoinsUpdatedMessage>
        where T : IAvatarSetupListData
    {
        #region Members

        /// <summary>
        /// Starts true and is updated only when the selected item is an AvatarPartItem. When false,
        /// SaveChangesAsync skips the backend call unless forced and reports NotReady.
        /// </summary>
        bool selectedPartOwned = true;
        protected List<T> Data { get; set; }
        private BaseAvatarPartSetupScreen<T> screen;
        /// <summary>
        /// Set by SelectedColorChanged and read by CheckChange, where it makes a recolor of the
        /// initial part count as a change; nothing in this class resets it.
        /// </summary>
        protected bool partColorChanged = false;
        /// <summary>
        /// Default parts that replaced incompatible ones, kept to one per category by
        /// ResolveCompatibility and sent with every save through UpdateSetupModel.
        /// </summary>
        protected List<UserAvatarPartItem> compatibleParts = new List<UserAvatarPartItem>();

        // backend
        protected IUserAvatarManager userAvatarManager;
        protected IAssetInstanceManager assetInstanceManager;
        protected IAvatarPartsManager avatarPartsManager;
        protected IAvatarInfoManager avatarInfoManager;
        protected DeviceSetManager deviceSetManager;
        protected IUserManager userManager;
        ICoinsManager coinsManager;

        protected string category;
        /// <summary>
        /// Read once in Start and then kept current from CoinsUpdatedMessage; InitPurchasePart
        /// compares prices against it.
        /// </summary>
        int userCoinsBalance;

        /// <summary>
        /// Working copy whose part ids SetPartToModel rewrites so later compatibility checks see
        /// the parts already swapped in.
        /// </summary>
        protected UserAvatarSetup localAvatarSetup;
        /// <summary>
        /// Baseline that each save builds on and that every published message carries as the
        /// previous setup.
        /// </summary>
        protected UserAvatarSetup initialAvatarSetup;
        /// <summary>
        /// Never assigned here; CheckChange returns false while it is null, so nothing is saved
        /// until a subclass sets it.
        /// </summary>
        protected UserAvatarPartItem initialPart;
        protected string currentSelectedItemId;
        protected string currentSelectedItemColor;

        #endregion

        #region Methods

        /// <summary>
        /// Called after both setup copies exist, so implementations can read them; the returned
        /// flag decides whether selection and colors are restored.
        /// </summary>
        protected abstract Task<bool> LoadData();

        public string CategoryId => category;

        /// <summary>
        /// A null color set makes the comparison false, so only parts with two or more colors allow
        /// change.
        /// </summary>
        public bool AllowsColorChange
        {
            get
            {
                if (Data == null) { return false; }
                var selectedItem = Data.FirstOrDefault(d => d.Id == currentSelectedItemId);
                if (selectedItem == null) { return false; }
                return selectedItem.AvailableColors?.Colors.Count > 1;
            }
        }

        public Color[] AvailableColors
        {
            get
            {
                // Returns an empty array with no data, but null when the selected item or its
                // color set is missing; callers check both.
                if (Data == null) { return new Color[0]; }
                var selectedItem = Data.FirstOrDefault(d => d.Id == currentSelectedItemId);
                if (selectedItem == null) { return null; }
                var backendColors = selectedItem.AvailableColors;
                return backendColors?.Colors.Select(ColorUtils.FromHex).ToArray();
            }
        }

        public bool AllowsColorGradient
        {
            get
            {
                if (Data == null) { return false; }
                var selectedItem = Data.FirstOrDefault(d => d.Id == currentSelectedItemId);
                return selectedItem?.AvailableColors?.IsGradient ?? false;
            }
        }

        /// <summary>
        /// Services come from the Caliburn.Micro IoC container and are ready before Start runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("model_setup");
            screen = GetComponent<BaseAvatarPartSetupScreen<T>>();

            userAvatarManager = Caliburn.Micro.IoC.Get<IUserAvatarManager>();
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            avatarPartsManager = Caliburn.Micro.IoC.Get<IAvatarPartsManager>();
            avatarInfoManager = Caliburn.Micro.IoC.Get<IAvatarInfoManager>();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            coinsManager = Caliburn.Micro.IoC.Get<ICoinsManager>();
        }

        protected override void Start()
        {
            base.Start();
            // The balance is read before the list loads, so purchase checks have a value from the
            // start.
            userCoinsBalance = coinsManager.GetBalance();
            InitializePartList();
        }

        public override void OnClose()
        {
            // SaveChangesAsync is async void, so the screen closes without waiting for the save to
            // finish.
            SaveChangesAsync();
            base.OnClose();
        }

        protected int GetSelectedItemIndex()
        {
            // Returns -1 when no item matches, including when nothing is selected yet.
            return Data.FindIndex(d => d.Id == currentSelectedItemId);
        }

        public void RetryLoadData()
        {
            InitializePartList();
        }

        /// <summary>
        /// Async void, so errors are not returned to callers. The IsDestroyed checks after each
        /// await keep it from touching a screen that was destroyed in the meantime.
        /// </summary>
        private async void InitializePartList()
        {
            LoadDataStarted();

            var avatarSetup = await userAvatarManager.GetCurrentUserAvatarSetupAsync();
            localAvatarSetup = avatarSetup.DeepCopy();
            initialAvatarSetup = avatarSetup.DeepCopy();

            if (IsDestroyed) { return; }
            var loadSuccess = await LoadData();
            if (IsDestroyed) { return; }
            LoadDataFinished(loadSuccess);
        }

        protected virtual void ReloadData()
        {
            screen.ReloadData(Data);
        }

        protected virtual void LoadDataStarted()
        {
            // The loading indicator's cancel action closes the whole screen.
            screen.ShowLoadingIndicator(I18n.General.Get("loading"), screen.Close);
        }

        protected virtual void LoadDataFinished(bool success)
        {
            screen.HideLoadingIndicator();
            // The list is reloaded even after a failed load; selection, scrolling and colors are
            // restored only on success.
            ReloadData();

            if (success)
            {
                LoadDataSuccess();
            }
        }

        protected virtual void LoadDataSuccess()
        {
            screen.SetSelectedItem(GetSelectedItemIndex());
            screen.ScrollToSelectedItem();
            SetColors();
        }

        /// <summary>
        /// Owned or unpriced parts do nothing. With a balance of 40 and a price of 50 the
        /// coins-needed dialog shows; with 50 and 50 the confirm dialog shows, but only for an
        /// AvatarPartItem.
        /// </summary>
        public void InitPurchasePart(IAvatarSetupListData part)
        {
            if (part.Owned || part.Price == null) { return; }

            if (userCoinsBalance < part.Price)
            {
                screen.ShowCoinsNeededDialog();
            }
            else if (part is AvatarPartItem avatarPartItem)
            {
                screen.ShowConfirmPurchaseDialog(avatarPartItem);
            }
        }

        /// <summary>
        /// A null second item in the charge result means the charge succeeded. If the controller
        /// was destroyed during the charge, only that outcome is returned and the screen is not
        /// touched.
        /// </summary>
        public async virtual Task<bool> ConfirmPurchasePart(AvatarPartItem part)
        {
            screen.ShowActivityIndicator();

            var result = await coinsManager.ChargePartAsync(part.Id);
            if (IsDestroyed) { return result.Item2 == null; }

            if (result.Item2 != null)
            {
                screen.HideActivityIndicator();
                return false;
            }

            await avatarInfoManager.ClearAsync();
            if (IsDestroyed) { return true; }

            // Set before saving because UpdateSetupModel reads it. The part just bought is now
            // owned, so later saves of this selection are not held back.
            currentSelectedItemId = part.Id;
            selectedPartOwned = true;
            // Saving is forced for the bought part, then the list reloads so ownership shows, then
            // the part is put on the model.
            SaveChangesAsync(true);
            RetryLoadData();
            SetPartToModel(part);

            screen.HideActivityIndicator();
            return true;
        }

        public void SelectedColorChanged(Color color)
        {
            var colorString = color.ToUnityColorString();
            // Colors are compared as Unity color strings, so choosing the current color again does
            // not mark the part as recolored.
            if (colorString == currentSelectedItemColor) { return; }

            currentSelectedItemColor = colorString;
            partColorChanged = true;

            SetColorToModel(color);
        }

        protected Color GetDefaultPartColor()
        {
            // Falls back to white with a warning when the part has no colors to choose from.
            if (AvailableColors != null && AvailableColors.Length > 0)
            {
                return AvailableColors.First();
            }
            log.Warn($"Part id {currentSelectedItemId} doesn't have any available color set");
            return Color.white;
        }

        protected virtual UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder)
        {
            // The selected part is written with its current color, followed by all compatible
            // default parts gathered while equipping.
            builder.WithChangedPart(new UserAvatarPartItem
            {
                Category = category,
                Id = currentSelectedItemId,
                Color = currentSelectedItemColor
            });
            builder.WithChangedParts(compatibleParts);
            return builder;
        }

        protected async virtual void SetColors()
        {
            // Parts with one color or none skip the slider and just store their default color, so
            // saves still carry a color.
            if (!AllowsColorChange)
            {
                currentSelectedItemColor = GetDefaultPartColor().ToUnityColorString();
                return;
            }
            screen.SetColorSliderColors(AvailableColors, AllowsColorGradient);

            // A color already chosen in this session wins; otherwise the color stored in the
            // user's saved setup for this id is used, and if the id is not there the part's first
            // color is used.
            if (!string.IsNullOrEmpty(currentSelectedItemColor))
            {
                SetSelectedColor(currentSelectedItemColor);
                return;
            }

            var avatarParts = await userAvatarManager.GetCurrentUserAvatarSetupPartsAsync();
            // Stops when the parts list is null or the controller was destroyed during the await.
            if (avatarParts == null || IsDestroyed) { return; }

            var currentPart = avatarParts.FirstOrDefault(p => p.Id == currentSelectedItemId);
            if (currentPart != null)
            {
                SetSelectedColor(currentPart.Color);
            }
            else
            {
                SetSelectedColor(GetDefaultPartColor().ToUnityColorString());
            }
        }

        protected void SetSelectedColor(string color)
        {
            currentSelectedItemColor = color;
            screen.SetColorSliderSelectedColor(currentSelectedItemColor.ToUnityColor());
        }

        public virtual void SelectedItemChanged(string itemId)
        {
            // Empty ids are ignored. Switching to a different id clears the color so SetColors
            // picks the stored or default color for the new part.
            if (String.IsNullOrEmpty(itemId)) { return; }

            if (itemId != currentSelectedItemId)
            {
                currentSelectedItemColor = string.Empty;
            }

            // An id not found in Data leaves the selection unchanged, but the slider and colors
            // are still refreshed.
            var selectedPart = Data.FirstOrDefault(d => d.Id == itemId);
            if (selectedPart != null)
            {
                if (selectedPart is AvatarPartItem avatarPartItem)
                {
                    selectedPartOwned = avatarPartItem.Owned;
                }

                currentSelectedItemId = itemId;
                screen.SetSelectedItem(Data.IndexOf(selectedPart));
            }

            screen.SetColorSliderVisibility();
            SetColors();
        }

        protected virtual void SetColorToModel(Color color)
        {
            screen.SetModelPartColor(category, color);
        }

        /// <summary>
        /// A part in another category is incompatible when its compatible-parent map has an entry
        /// for the new part's category that does not list the new part's id. For example, new part
        /// X in category A and an existing part whose map is A to {Y}: it is replaced by X's
        /// default child for that category, or else by the first available part allowed with X.
        /// </summary>
        public virtual async void SetPartToModel(AvatarPartItem part)
        {
            screen.ShowActivityIndicator();

            var parts = localAvatarSetup.Parts
                .Where(x => x.Category != part.Category)
                .Select((x) => assetInstanceManager.GetPartData(x.Category, x.Id));

            PartDetailData newPartData = assetInstanceManager.GetPartData(part.Category, part.Id);

            var incompatibleParts = new List<PartDetailData>();
            foreach (var incompatible in parts.Where((x) =>
            {
                return
                        x.CompatibleParentParts.TryGetValue(part.Category, out var compatibleParent) &&
                        !compatibleParent.Contains(part.Id);
            }))
            {
                PartDetailData defaultPart = null;
                if (newPartData.DefaultChildParts.TryGetValue(incompatible.Category, out var partId))
                {
                    defaultPart = assetInstanceManager.GetPartData(incompatible.Category, partId);
                }
                else
                {
                    log.Warn($"While equipping part {newPartData.PartAssetId}, there was incompatible part {incompatible.PartAssetId} in category {part.Category}, but the new part doesn't define any default!");
                    var storedPartsList = await avatarPartsManager.GetAllAvailablePartsAsync();
                    // The fallback takes the first part in the incompatible category that either
                    // has no rule for the new part's category or lists the new part's id.
                    defaultPart = storedPartsList.Parts.Where(x => x.Category == incompatible.Category).FirstOrDefault(x => !x.CompatibleParentParts.ContainsKey(part.Category) || x.CompatibleParentParts[part.Category].Contains(part.Id));
                }
                UpdateLocalSetup(defaultPart.Category, defaultPart.Id);

                // Inside the loop, so the road-bike setting is stored once for each replaced part
                // and not at all when nothing is replaced.
                if (newPartData.Subcategory == "road")
                {
                    userManager.GetLocalSettings().SetLastSelectedRoadBike(localAvatarSetup);
                }
                ResolveCompatibility(new UserAvatarPartItem()
                {
                    Id = defaultPart.Id,
                    Title = defaultPart.Title,
                    Category = defaultPart.Category,
                    Color = defaultPart.AvailableColors?.Colors?.FirstOrDefault()
                });
                incompatibleParts.Add(defaultPart);
            }

            // The new part is written to the local setup after the replacements, so the working
            // copy ends with the full new combination.
            UpdateLocalSetup(part.Category, part.Id);

            // ToList starts loading all default parts at once; the new part is then awaited and
            // all defaults are awaited together before the indicator hides.
            var loadDefaultsForCompatiblePartsTask = incompatibleParts.Select(async (pdd) =>
            {
                await SetModelPart(pdd.Category, pdd.Id, pdd.AvailableColors?.Colors?.First().ToUnityColor() ?? Color.white);
            }).ToList();
            await SetModelPart(part.Category, part.Id, part.AvailableColors?.Colors?.FirstOrDefault()?.ToUnityColor() ?? Color.white);
            await Task.WhenAll(loadDefaultsForCompatiblePartsTask);
            screen.HideActivityIndicator();
        }

        protected async Task SetModelPart(string category, string id, Color color)
        {
            await screen.SetModelPart(category, id, color);
        }

        /// <summary>
        /// Replaces any entry of the same category, so when entries are added only here the list
        /// holds at most one part per category.
        /// </summary>
        protected void ResolveCompatibility(UserAvatarPartItem avatarPartItem)
        {
            UserAvatarPartItem existingCompatible = compatibleParts.FirstOrDefault(d => d.Category == avatarPartItem.Category);
            if (existingCompatible != null)
            {
                compatibleParts.Remove(existingCompatible);
            }
            compatibleParts.Add(avatarPartItem);
        }

        /// <summary>
        /// No initial part or no selection means no change. The same id with no color change means
        /// no change. A different id, or any recolor, counts as a change.
        /// </summary>
        protected virtual bool CheckChange()
        {
            if (initialPart == null || String.IsNullOrEmpty(currentSelectedItemId)) return false;

            if (initialPart.Id.Equals(currentSelectedItemId) && (!partColorChanged)) return false;

            return true;
        }

        /// <summary>
        /// Once CheckChange passes, a Started message is always published. Any exception from the
        /// backend is swallowed and treated as not saved.
        /// </summary>
        public async void SaveChangesAsync(bool forceSave = false)
        {
            if (!CheckChange()) return;

            var builder = new UserAvatarSetupBuilder(initialAvatarSetup);
            UpdateSetupModel(builder);
            var newAvatarSetup = builder.Build();

            UserAvatarSetupChangedMessage message = new UserAvatarSetupChangedMessage(newAvatarSetup, initialAvatarSetup, UserAvatarSetupChangedMessage.Status.Started);
            messenger.PublishOnUIThread(message);
            bool changesSaved = false;
            try
            {
                if (selectedPartOwned || forceSave)
                {
                    // The setup returned by the backend replaces the built one, so the Done
                    // message carries it.
                    newAvatarSetup = await avatarInfoManager.SetCurrentAvatarSetupAsync(newAvatarSetup);
                    changesSaved = true;
                }
            }
            catch { }
            if (changesSaved)
            {
                message = new UserAvatarSetupChangedMessage(newAvatarSetup, initialAvatarSetup, UserAvatarSetupChangedMessage.Status.Done);
                messenger.PublishOnUIThread(message);
            }
            else
            {
                // When nothing was saved, an owned part reports Failed and an unowned part reports
                // NotReady, even if the save was forced.
                message = new UserAvatarSetupChangedMessage(newAvatarSetup, initialAvatarSetup, selectedPartOwned ? UserAvatarSetupChangedMessage.Status.Failed : UserAvatarSetupChangedMessage.Status.NotReady);
                messenger.PublishOnUIThread(message);
            }
        }

        private void UpdateLocalSetup(string category, string id)
        {
            // First throws when the local setup has no part in the category.
            localAvatarSetup.Parts.First(p => p.Category == category).Id = id;
        }

        public void Handle(UserAvatarSetupChangedMessage message)
        {
            // Any setup change reloads the list and rebuilds both setup copies from the current
            // setup.
            InitializePartList();
        }

        public void Handle(CoinsUpdatedMessage message)
        {
            // Keeps the cached balance current so later purchase checks use the new amount.
            userCoinsBalance = message.NewAmount;
        }

        #endregion
    }
}
