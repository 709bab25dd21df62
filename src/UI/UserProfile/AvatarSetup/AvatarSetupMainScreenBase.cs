/*
 * Builds the avatar customization main screen: a vertical scroll view of headed button groups,
 * with one group per category type and one button per category, shown beside the avatar view.
 * Awake attaches an AvatarSetupMainScreenController, which sends data back through Set (groups and
 * buttons), SetContent (each button's current item, color and lock state) and SetAvatar. Set must
 * run before SetContent, because SetContent does nothing until buttons exist and looks buttons up
 * by category Id. The content and the avatar are hidden whenever an error view or a loading
 * indicator is present.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class AvatarSetupMainScreenBase : BaseAvatarSetupScreen
    {
        private const float GroupTop = 192.0f;
        private const float GroupSpacing = 80.0f;

        /// <summary>
        /// Group views keyed by category type Id, used to put each category's button into its
        /// group.
        /// </summary>
        private Dictionary<string, AvatarSetupMainScreenButtonGroupView> buttonGroups;
        /// <summary>
        /// The same groups in the order the types arrived; LayoutChildren stacks them in this
        /// order.
        /// </summary>
        protected List<AvatarSetupMainScreenButtonGroupView> sortedButtonGroups;
        /// <summary>
        /// Buttons keyed by category Id; a repeated Id replaces the earlier entry here, while that
        /// earlier button stays in its group.
        /// </summary>
        private Dictionary<string, AvatarSetupMainScreenButton> buttons;
        private AvatarSetupMainScreenController controller;
        protected ErrorView ErrorView;

        public override string DisplayName => I18n.Other.Get("avatarCustomizationTitle").ToUpper();

        protected override void Awake()
        {
            base.Awake();

            buttonGroups = new Dictionary<string, AvatarSetupMainScreenButtonGroupView>();
            sortedButtonGroups = new List<AvatarSetupMainScreenButtonGroupView>();
            buttons = new Dictionary<string, AvatarSetupMainScreenButton>();

            // Unity runs the controller's Awake inside AddComponent, and there it finds this
            // screen with GetComponent, so the collections above must be created first.
            controller = this.AddComponent<AvatarSetupMainScreenController>();
        }

        protected override UIScrollView CreateContentView()
        {
            var scrollView = ScrollViewFactory.Create(transform);
            scrollView.name = "scrollView";
            scrollView.Horizontal = false;
            // Only vertical scrolling is used, and the vertical scroll bar object is removed
            // entirely.
            Destroy(scrollView.VerticalScrollBar.gameObject);

            return scrollView;
        }
        
        public virtual void Set(IEnumerable<AvatarCategoryTypeData> categoryTypes, IEnumerable<AvatarCategoryData> categories)
        {
            // A null or empty list of either kind counts as a failed load: the error view is shown
            // and any groups built earlier stay as they were.
            if (categoryTypes.IsNullOrEmpty() || categories.IsNullOrEmpty())
            {
                ShowErrorView();
                return;
            }

            HideErrorView();

            SetCategoryTypes(categoryTypes);
            SetCategories(categories);
        }

        /// <summary>
        /// This is async void, so callers continue at once and the model finishes setting up later.
        /// </summary>
        public async void SetAvatar(UserAvatarSetup avatarSetup)
        {
            await avatarView.SetupModel(avatarSetup);
        }
        
        public void SetContent(IEnumerable<UserAvatarPartItem> avatarParts, IEnumerable<string> colorableCategories, string currentPresetName)
        {
            SetCurrentSetup(avatarParts, colorableCategories, currentPresetName);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foreach (var button in buttons.Values)
            {
                button.Left = Left;
            }

            // groupHeight starts at GroupTop, so it ends one GroupSpacing below the last group;
            // for groups 200 and 300 high, the tops are 192 and 472, the last bottom is 772, and
            // the content height is 192 + 280 + 380 = 852.
            var groupHeight = GroupTop;
            var groupTop = GroupTop;

            foreach (var group in sortedButtonGroups)
            {
                // The width is forced to the scroll view's width, while the height comes from the
                // group's own button count.
                group.SetPreferredSize(contentScrollView.Width);
                group.Left = Left;
                group.Top = groupTop;

                groupHeight += group.Height + GroupSpacing;
                groupTop = group.Bottom + GroupSpacing;
            }

            if (ErrorView != null)
            {
                ErrorView.Center = Size / 2.0f;
            }

            contentScrollView.Content.Height = groupHeight;
        }

        private void SetCategoryTypes(IEnumerable<AvatarCategoryTypeData> categoryTypes)
        {
            // Rebuilding destroys every previous group, and their buttons with them, before any
            // new ones are created.
            foreach (var oldGroup in sortedButtonGroups)
            {
                Destroy(oldGroup.gameObject);
            }

            sortedButtonGroups.Clear();
            buttonGroups.Clear();
            buttons.Clear();

            foreach (var categoryType in categoryTypes)
            {
                var buttonGroup = UIRect.Create<AvatarSetupMainScreenButtonGroupView>(contentScrollView.Content.transform, $"{nameof(AvatarCategoryTypeData)}_{categoryType.Title}");
                buttonGroup.SetHeadline(categoryType.Title.ToUpper());
                buttonGroups[categoryType.Id] = buttonGroup;

                sortedButtonGroups.Add(buttonGroup);
            }
        }

        private void SetCategories(IEnumerable<AvatarCategoryData> categories)
        {
            foreach (var category in categories)
            {
                var action = controller.GetOpenSelectorAction(category);
                // Precondition: each category's CategoryType must equal the Id of a type passed to
                // SetCategoryTypes, otherwise this dictionary lookup throws KeyNotFoundException.
                var button = buttonGroups[category.CategoryType].CreateButton(action, category.Id, category.Title);
                buttons[category.Id] = button;

                buttons[category.Id].GetAnalytics().Init("AvatarSetup_ShowSetup", "AvatarSetupMainScreen_OpenSelectorScreen")
                    .WithContent(category.Id);
            }

            // Layout runs directly so the new groups get their positions and the content its
            // height right away.
            LayoutChildren();
        }

        private void SetCurrentSetup(IEnumerable<UserAvatarPartItem> parts, IEnumerable<string> colorableCategories, string currentPresetName)
        {
            if (buttons.IsNullOrEmpty())
            {
                return;
            }

            foreach (var part in parts)
            {
                // Parts whose category has no button, such as categories that were filtered out,
                // are skipped.
                if (buttons.ContainsKey(part.Category))
                {
                    // An empty or null color string maps to Colors.Clear.
                    var color = string.IsNullOrEmpty(part.Color)
                        ? Colors.Clear
                        : part.Color.ToUnityColor();

                    buttons[part.Category].SetContent(part.Title, colorableCategories.Contains(part.Category), color, part.Locked);
                }
            }

            // The preset row shows the preset name with no color swatch and is never locked; this
            // lookup expects a "preset" button, which the controller adds to the category list.
            buttons["preset"].SetContent(currentPresetName, false, Colors.Clear, false);
        }

        public void ShowErrorView()
        {
            if (ErrorView != null)
            {
                return;
            }

            ErrorView = UIRect.Create<ErrorView>(transform);
            // The retry button removes the error view and asks the controller to fetch the
            // categories again.
            ErrorView.SetButtonAction(() =>
            {
                HideErrorView();
                controller.LoadAvatarSetupCategories();
            });
            ErrorView.TrimSize();

            UpdateContentVisibility();

            // Layout is deferred, and the next layout pass centers the error view.
            NeedsLayoutChildren = true;
        }

        public void HideErrorView()
        {
            if (ErrorView != null)
            {
                Destroy(ErrorView.gameObject);
                ErrorView = null;
            }

            UpdateContentVisibility();

            NeedsLayoutChildren = true;
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);

            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();

            UpdateContentVisibility();
        }

        private void UpdateContentVisibility()
        {
            // Content is shown only when neither an error view nor a loading indicator exists.
            bool hiddenContent = ErrorView != null || loadingIndicatorView != null;
            contentScrollView.Hidden = hiddenContent;
            avatarView.Hidden = hiddenContent;
        }
    }
}
