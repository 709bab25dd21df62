/*
 * Full-screen achievements page. Awake adds the controller component, and Initialize builds the
 * list and wires its back, detail and support callbacks. The controller pushes data in through
 * SetData, and LayoutChildren fits the list below the top bar. Both ShowAchievementDetail
 * overloads build an AchievementDetailDialog, show it, then pass its close button to the virtual
 * ChangeNavigationToAchievementDetail hook, which does nothing here.
 */
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge.Models;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsScreenBase : BaseWorkoutScreen
    {
        protected AchievementsListView achievementsList;

        private AchievementsScreenController controller;

        public override string DisplayName => I18n.Other.Get("profileAchievementsTitle");

        protected override void Awake()
        {
            base.Awake();

            // The controller must already exist when Initialize reads
            // controller.RedirectToSupport.
            controller = AddComponent<AchievementsScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            achievementsList = Create<AchievementsListView>(transform);

            achievementsList.name = "achievementsList";
            ScrollViewFactory.SetStyle(achievementsList);
            // Only vertical scrolling remains, and both scroll bar objects end up destroyed: this
            // one here and the vertical one in the list's own Initialize.
            achievementsList.Horizontal = false;
            Destroy(achievementsList.HorizontalScrollBar.gameObject);

            achievementsList.HeaderView.BackButtonAction = Close;

            // The method group binds by delegate type, so Action<CareerAchievementData> gets the
            // CareerAchievementData overload and Action<ChallengeItem> gets the ChallengeItem
            // overload.
            achievementsList.DisplayDetailedAchievement = ShowAchievementDetail;
            achievementsList.DisplayDetailedChallenge = ShowAchievementDetail;

            achievementsList.SupportLinkButtonAction = controller.RedirectToSupport;
        }

        public void ShowAchievementDetail(CareerAchievementData data)
        {
            // Null data opens no dialog.
            if (data == null)
            {
                return;
            }

            var dialog = Create<AchievementDetailDialog>();

            // The dialog closes through the screen's HideDialog.
            dialog.HideDialogAction = (shownDialog) => { HideDialog(shownDialog); };

            dialog.Set(data);
            dialog.SetPreferredSize();

            ShowDialog(dialog, true);

            ChangeNavigationToAchievementDetail(dialog.CloseButton);
        }

        public void ShowAchievementDetail(ChallengeItem data)
        {
            if (data == null)
            {
                return;
            }

            var dialog = Create<AchievementDetailDialog>();

            dialog.HideDialogAction = (shownDialog) => { HideDialog(shownDialog); };

            dialog.Set(data);
            dialog.SetPreferredSize();

            ShowDialog(dialog, true);

            ChangeNavigationToAchievementDetail(dialog.CloseButton);
        }

        protected virtual void ChangeNavigationToAchievementDetail(UIButton closeButton)
        {
        }

        public void SetData(IEnumerable<ChallengeItem> completedChallenges,
            IEnumerable<CareerAchievementData> lifetimeAchievements,
            IEnumerable<CareerAchievementData> outdoorAchievements)
        {
            achievementsList.SetData(completedChallenges, lifetimeAchievements, outdoorAchievements);
        }

        public override UIScrollView GetMainScrollView() => achievementsList;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The list fills the full width and all the height below the top bar.
            achievementsList.Size = new Vector2(Width, Height - topBar.Bottom);
            achievementsList.CenterX = Width / 2f;
            achievementsList.Top = topBar.Bottom;
        }
    }
}
