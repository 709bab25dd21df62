/*
 * Loads and applies the body-type choices of the avatar setup, showing only the body parts that
 * match the selected gender. A gender switch replaces the whole avatar with that gender's default
 * preset. LoadData fetches the genders, the user's gender, the body parts and the current head id,
 * and LoadDataSuccess then fills the screen's list and toggle bar. Colour edits to the body are
 * also applied to the head part, both in the live preview and in the saved setup. A completed
 * gender switch counts as a pending change in CheckChange.
 */
using Sydenor.UI.UserProfile.AvatarSetup.Part;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    using Backend.Avatar;
    using Backend.Avatar.Model;
    using Caliburn.Micro;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using UnityEngine;

    public class SelectBodyTypeScreenController : SelectPartScreenController
    {
        private SelectBodyTypeScreenBase screen;

        private AvatarGenderItem selectedGender;

        private List<AvatarGenderItem> allGenders;

        private List<AvatarPartItem> allItems;

        /// <summary>
        /// Head part id of the current setup, kept so that colour edits can be saved to the head as
        /// well.
        /// </summary>
        private string currentSelectedHeadId;

        /// <summary>
        /// Set once a gender switch has saved a new setup, so CheckChange reports a change even if
        /// no part was edited afterwards.
        /// </summary>
        private bool genderChanged;

        protected override void Awake()
        {
            base.Awake();

            this.screen = this.GetComponent<SelectBodyTypeScreenBase>();

            this.category = "body";
        }

        protected override async Task<bool> LoadData()
        {
            this.allGenders = await this.userAvatarManager.GetAllGendersAsync();
            this.selectedGender = await this.userAvatarManager.GetUserAvatarGenderAsync();

            this.allItems = await this.userAvatarManager.GetUserCategoryPartsAsync(this.category);

            var currentSetup = await this.userAvatarManager.GetCurrentUserAvatarSetupAsync();
            // First throws if the current setup has no head part.
            this.currentSelectedHeadId = currentSetup.Parts.First(p => p.Category == "head").Id;

            // Loading fails unless the base load succeeds and both the gender list and this user's
            // body parts are non-empty.
            return await base.LoadData() && this.allGenders.Any() && this.allItems.Any();
        }

        protected override void LoadDataSuccess()
        {
            this.Data = this.GetAvatarGenderParts(this.selectedGender);

            base.LoadDataSuccess();

            // IndexOf gives -1 when no entry equals the user's gender.
            this.screen.SetGenders(this.allGenders, this.allGenders.IndexOf(this.selectedGender));
            this.SetSelectedItemAndHideLoading();
        }

        /// <summary>
        /// Called by the toggle bar with the chosen index. Each await is followed by an IsDestroyed
        /// check because the screen can be closed while a request is pending, for instance through
        /// the loading indicator's cancel action, which calls Close.
        /// </summary>
        public async void SelectGender(int index)
        {
            var gender = this.allGenders[index];

            // Re-selecting the current gender does nothing, so no preset is reloaded and no
            // loading indicator appears.
            if (gender.Id == this.selectedGender.Id)
                return;

            this.screen.ShowLoadingIndicator(I18n.General.Get("loading"), this.screen.Close);
            var defaultPresetForGender = await this.userAvatarManager.GetDefaultPresetForGender(gender.Code);

            if (this.IsDestroyed)
                return;

            var newSetup = await this.userAvatarManager.SaveAndGetCurrentAvatarSetupAsync(builder =>
            {
                builder.WithPreset(defaultPresetForGender);
            });

            if (this.IsDestroyed)
                return;

            // The saved setup becomes the new baseline, so later part edits are compared against
            // the preset rather than against the setup from before the switch.
            this.initialAvatarSetup = newSetup.DeepCopy();

            this.genderChanged = true;
            this.currentSelectedHeadId = newSetup.Parts.First(p => p.Category == "head").Id;

            await this.screen.UpdateAvatar(newSetup);

            if (this.IsDestroyed)
                return;

            this.Data = this.GetAvatarGenderParts(gender);
            this.currentSelectedItemId = newSetup.Parts.First(p => p.Category == "body").Id;
            this.currentSelectedItemColor = newSetup.Parts.First(p => p.Category == "body").Color;

            // selectedGender changes only after the new setup has been saved and shown; an early
            // return leaves the previous gender in place.
            this.selectedGender = gender;

            this.messenger.PublishOnUIThread(
                new AvatarGenderChangedMessage());

            this.SetSelectedItemAndHideLoading();
        }

        protected override bool CheckChange()
        {
            if (this.genderChanged)
                return true;

            return base.CheckChange();
        }

        protected override UserAvatarSetupBuilder UpdateSetupModel(UserAvatarSetupBuilder builder)
        {
            builder = base.UpdateSetupModel(builder);

            if (this.partColorChanged)
            {
                // The head is written with the body's current colour, under the head id tracked
                // since loading or since the last gender switch.
                builder.WithChangedPart(
                    new UserAvatarPartItem
                    {
                        Category = "head",
                        Id = this.currentSelectedHeadId,
                        Color = this.currentSelectedItemColor
                    });
            }

            return builder;
        }
        
        /// <summary>
        /// Recolours the head in the preview together with the body part, matching what
        /// UpdateSetupModel saves.
        /// </summary>
        protected override void SetColorToModel(Color color)
        {
            base.SetColorToModel(color);

            this.screen.SetModelPartColor("head", color);
        }

        private void SetSelectedItemAndHideLoading()
        {
            this.screen.ReloadData(this.Data);

            this.screen.SetSelectedItem(this.GetSelectedItemIndex());
            this.screen.ScrollToSelectedItem();

            this.screen.HideLoadingIndicator();

            this.SelectedItemChanged(this.currentSelectedItemId);
        }

        private List<AvatarPartItem> GetAvatarGenderParts(AvatarGenderItem gender)
        {
            // Keeps the parts whose Gender equals the gender's Code; a null allItems gives an
            // empty list.
            return this.allItems?.Where(p => p.Gender == gender.Code).ToList() ?? new List<AvatarPartItem>();
        }
    }
}
