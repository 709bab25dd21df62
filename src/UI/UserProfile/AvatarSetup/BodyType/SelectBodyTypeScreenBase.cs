/*
 * Builds the body-type step of the avatar setup: a gender toggle bar placed above the inherited
 * part list, wired to a SelectBodyTypeScreenController that this screen creates as its controller.
 * The controller calls SetGenders once the gender data has loaded and UpdateAvatar after a gender
 * switch. Toggle changes flow back to the controller through SelectGender.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    public class SelectBodyTypeScreenBase : SelectPartScreenBase
    {
        private const string MaleBodyTypeIconPath = "Images/Icons/face-man";
        private const string FemaleBodyTypeIconPath = "Images/Icons/face-woman";

        protected UIToggleBar genderToggleBar;

        protected override BaseAvatarPartSetupScreenController<AvatarPartItem> CreateController()
        {
            return this.AddComponent<SelectBodyTypeScreenController>();
        }

        protected override string SelectedItemText => I18n.Other.Get("avatarSetupLabelSelected").ToUpper();

        /// <summary>
        /// Casts the base controller, so it yields null whenever base.Controller is not a
        /// SelectBodyTypeScreenController.
        /// </summary>
        public SelectBodyTypeScreenController Controller => base.Controller as SelectBodyTypeScreenController;

        protected override void Initialize()
        {
            base.Initialize();

            this.genderToggleBar = ToggleBarFactory.Workouts.Create(this.contentScrollView.Content.transform);
            this.genderToggleBar.name = nameof(genderToggleBar);
            // Every selection change on the toggle goes to the controller's SelectGender, which
            // ignores the gender already selected.
            this.genderToggleBar.OnValueChanged.AddListener(this.Controller.SelectGender);

            this.InitListViewAnalytics();
        }

        protected override AnalyticsComponentButtonId GetListAnalyticsId()
        {
            return new AnalyticsComponentButtonId("SelectBody_SelectItem", "SelectBodyTypeScreenBase_ContentListView");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.genderToggleBar.SetPreferredWidth();
            this.genderToggleBar.Left = 0;
            // The toggle sits 112 units from the top. After the base layout has placed the scroll
            // view, its top is pushed down by the toggle's height plus 48 so the list starts below
            // the toggle.
            this.genderToggleBar.Top = 56 * 2;
            
            this.contentScrollView.Top += this.genderToggleBar.Height + 48;
        }

        public void SetGenders(List<AvatarGenderItem> genders, int userSelectedGenderIndex)
        {
            this.genderToggleBar.RemoveAllItems();

            foreach (var gender in genders)
            {
                // A Gender value of 0 gets the male icon, and every other value gets the female
                // icon.
                this.genderToggleBar.AddLabeledTemplateItem(gender.Gender == 0 ? Resources.Load<Sprite>(MaleBodyTypeIconPath) : Resources.Load<Sprite>(FemaleBodyTypeIconPath), gender.Title);
            }

            // The index comes from the controller's IndexOf and is -1 when the user's gender is
            // not in the list.
            this.genderToggleBar.SelectedIndex = userSelectedGenderIndex;
            this.genderToggleBar.SetPreferredWidth();
        }

        public async Task UpdateAvatar(UserAvatarSetup setup)
        {
            await this.avatarView.SetupModel(setup);
        }
    }
}
