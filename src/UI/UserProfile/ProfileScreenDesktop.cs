/*
 * Adds directional focus navigation to the desktop profile screen by wiring its buttons and fields
 * into a UINavigation graph. UpdateNavigation rebuilds the graph from scratch at start, whenever
 * the loading indicator, the achievements or the error view change, and whenever the number of
 * open dialogs changes, so the focus targets match the controls on screen. The screen also scrolls
 * its content to the top when the career details button gains focus.
 */
using Sydenor.UI.Common.Navigation;
using PeldaRia;
using System;
using System.Collections.Generic;
using UnityEngine;
using Node = Sydenor.UI.Common.Navigation.Node;

namespace Sydenor.UI.UserProfile
{
    public class ProfileScreenDesktop : ProfileScreenBase
    {
        private UINavigation navigation;
        /// <summary>
        /// Kept as a field so the focus callback can compare against it; it is null until the first
        /// full-content layout is built.
        /// </summary>
        private Node careerDetail;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
            navigation.FocusChanged = NavigationFocusChanged;

            // Assigning here replaces any earlier handler for dialog count changes with a rebuild
            // of the navigation.
            NumberOfDialogsChanged = UpdateNavigation;
        }

        private void NavigationFocusChanged()
        {
            if (careerDetail == null)
            {
                return;
            }

            // Focusing the career details button scrolls the content back to the top.
            if (navigation.Selected == careerDetail)
            {
                ContentScrollView.ScrollToTop(false);
            }
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateNavigation();
        }

        public override void SetAchievements(List<ProfileScreenController.AchievementBadgeData> completedChallenges)
        {
            base.SetAchievements(completedChallenges);
            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateNavigation();
        }

        protected override void ShowErrorView()
        {
            base.ShowErrorView();
            UpdateNavigation();
        }

        protected override void HideErrorView()
        {
            base.HideErrorView();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Old nodes and the current selection are dropped first, so no node from a previous
            // layout stays reachable.
            navigation.Clear();
            navigation.Deselect();

            // Only one layout is built: the loading indicator wins over the error view, and the
            // error view wins over the normal content.
            if (loadingIndicatorView != null)
            {
                navigation.Default = navigation.Add(loadingIndicatorView.GetCancelButton().ButtonComponent);
            }
            else if (ErrorView != null)
            {
                Node back = navigation.Add(BackButton.ButtonComponent);
                Node errorButton = navigation.Add(ErrorView.GetButton().ButtonComponent);
                // With only two nodes, moving down or right from back and up or left from the
                // error button just switches between them.
                back.Down(errorButton).Right(errorButton);
                errorButton.Up(back).Left(back);
                navigation.Default = errorButton;
            }
            else
            {
                Node back = navigation.Add(BackButton.ButtonComponent);
                // Optional nodes are null when their control is absent or hidden; the ?? fallbacks
                // below then link past them to careerDetail or ftp.
                Node activities = MyActivitiesButton != null ? navigation.Add(MyActivitiesButton.ButtonComponent) : null;
                Node avatarCustomization = navigation.Add(AvatarView.AvatarCustomizationButton.ButtonComponent);
                careerDetail = navigation.Add(CareerView.DetailsButton.ButtonComponent);
                Node allAchievements = AchievementsView.ShowAllButton.Hidden ? null : navigation.Add(AchievementsView.ShowAllButton.ButtonComponent);
                Node username = navigation.Add(SettingsView.UsernameItem.ButtonComponent);
                Node dateOfBirth = navigation.Add(SettingsView.DateOfBirthItem.ButtonComponent);
                Node gender = navigation.Add(SettingsView.GenderItem.ButtonComponent);
                Node weight = navigation.Add(SettingsView.WeightItem.ButtonComponent);
                Node height = navigation.Add(SettingsView.HeightItem.ButtonComponent);
                Node ftp = navigation.Add(SettingsView.FtpItem.ButtonComponent);
                Node weightEditField = navigation.Add(SettingsView.WeightItem.EditField.InputFieldComponent);
                Node weightSaveButton = navigation.Add(SettingsView.WeightItem.SaveButton.ButtonComponent);
                Node ftpEditField = navigation.Add(SettingsView.FtpItem.EditField.InputFieldComponent);
                Node ftpSaveButton = navigation.Add(SettingsView.FtpItem.SaveButton.ButtonComponent);
                Node genderDropdown = navigation.Add(SettingsView.GenderItem.Dropdown.ButtonComponent);
                Node genderSaveButton = navigation.Add(SettingsView.GenderItem.SaveButton.ButtonComponent);

                // Edit fields and save buttons sit beside their rows and copy the row's vertical
                // links, so focus can leave an open editor upward or downward.
                weightEditField.Down(gender).Up(ftp).Right(weightSaveButton);
                weightSaveButton.Down(gender).Up(ftp).Left(weightEditField);
                ftpEditField.Down(weight).Up(allAchievements ?? careerDetail).Right(ftpSaveButton);
                ftpSaveButton.Down(weight).Up(allAchievements ?? careerDetail).Left(ftpEditField);
                genderDropdown.Up(weight).Right(genderSaveButton).Down(dateOfBirth);
                genderSaveButton.Up(weight).Left(genderDropdown);


                // Main links: back, activities and careerDetail form the top row;
                // avatarCustomization sits below back; the settings rows below careerDetail form a
                // column whose rows all point left to avatarCustomization.
                back.Down(avatarCustomization).Right(activities ?? careerDetail);
                activities?.Down(careerDetail).Left(back);
                avatarCustomization.Up(back).Right(careerDetail);
                careerDetail.Up(activities).Left(back).Down(allAchievements ?? ftp);
                allAchievements?.Up(careerDetail)?.Left(avatarCustomization)?.Down(ftp);
                ftp.Left(avatarCustomization).Down(weight).Up(allAchievements ?? careerDetail);
                weight.Left(avatarCustomization).Down(gender).Up(ftp);
                gender.Left(avatarCustomization).Down(dateOfBirth).Up(weight);
                dateOfBirth.Left(avatarCustomization).Up(gender).Down(height);
                height.Left(avatarCustomization).Down(username).Up(dateOfBirth);
                username.Left(avatarCustomization).Up(height);

                navigation.Default = back;
            }

            // Called only after every node and link is set.
            navigation.UpdateTopology();
        }
    }
}
