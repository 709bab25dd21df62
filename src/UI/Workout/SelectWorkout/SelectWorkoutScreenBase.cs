/*
 * Builds and lays out a workout-browsing screen inside one vertical scroll view: a title row with
 * back and search buttons, a horizontal strip of promoted cards (recommended workouts or training
 * plans), a category tab bar and a grid of small workout cards. The controller added in Awake
 * supplies data through the public Set methods and receives clicks, tab selections and retry
 * requests. Each Set method either swaps in an error or no-data view for its section or fills that
 * section with cards. It then raises NeedsLayoutChildren, so LayoutChildren repositions everything
 * and recomputes the scroll content height. Initialize reads controller.ShowPromotedTrainingPlan,
 * so the controller must already exist when Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.Common.TabBar;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.TrainingPlan;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
    /// <summary>
    /// The Set methods are virtual and most views are protected, so subclasses can change how
    /// sections are filled while reusing this layout.
    /// </summary>
    public class SelectWorkoutScreenBase : BaseWorkoutScreen
    {
        private const string SearchIconPath = "Images/Workouts/Icons/icon-search";

        /// <summary>
        /// Gap between promoted cards; it is also used to compute the strip's content width, so the
        /// two stay in step.
        /// </summary>
        private const int RecommendedWorkoutsSpacing = 40;
        private const int WorkoutsGridVerticalSpacing = 48;
        private const int WorkoutsGridHorizontalSpacing = 48;
        /// <summary>
        /// Extra space added below the lowest visible element when the scroll content height is
        /// set.
        /// </summary>
        private const int BottomMargin = 96;
        
        /// <summary>
        /// Holds either WorkoutCardBig or TrainingPlanCard instances.
        /// RemovePromotedCardsPlaceholders empties it before every refill, so cards are never
        /// reused here.
        /// </summary>
        protected readonly List<CardBig> promotedCards = new List<CardBig>();
        /// <summary>
        /// Unlike the promoted cards, these cards are reused across category changes. Index i
        /// always shows workout i of the latest list.
        /// </summary>
        protected readonly List<WorkoutCardSmall> categorizedWorkoutsCards = new List<WorkoutCardSmall>();

        protected UIIconButton backButton;
        protected UIButton searchButton;

        protected TabBarView categoriesTabBarView;
        protected UIScrollView contentScrollView;
        protected UILabel titleLabel;
        private UIScrollView promotedCardsScrollView;
        private UILabel bigCardsTitleLabel;
        protected ErrorView promotedCardsErrorView;
        protected NoDataView promotedCardsNoDataView;
        protected ErrorView categoriesErrorView;

        protected ErrorView categorizedWorkoutsErrorView;
        private NoDataView categorizedWorkoutsNoDataView;
        private WorkoutFlashMessage trainingPeaksNotConnectedFlashMessage;

        protected SelectWorkoutScreenController controller;

        public override string DisplayName => I18n.Workout.Get("workoutsLabel").ToUpper();

        public override UIScrollView GetMainScrollView()
        {
            return contentScrollView;
        }

        protected override void Awake()
        {
            base.Awake();

            // Created here because Initialize and every button handler below call into this
            // controller.
            controller = AddComponent<SelectWorkoutScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // Only the scrollbar object is removed; the view still scrolls vertically.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Text = I18n.Workout.Get("workoutsLabel").ToUpper();
            titleLabel.TrimSize();
            titleLabel.Color = Colors.Workouts.White;

            // The training plans title is created only in this mode. LayoutChildren tests the
            // field to decide where the promoted strip goes.
            if (controller.ShowPromotedTrainingPlan)
            {
                bigCardsTitleLabel = LabelFactory.Create(contentScrollView.Content.transform, 32, Fonts.Workouts.BarlowCondensed600);
                bigCardsTitleLabel.name = "bigCardsTitleLabel";
                bigCardsTitleLabel.Text = I18n.Workout.Get("trainingPlansTitle").ToUpper();
                bigCardsTitleLabel.TrimSize();
                bigCardsTitleLabel.Color = Colors.Workouts.White;
            }

            backButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            backButton.name = "backButton";
            backButton.OnClick.AddListener(Close);

            searchButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform,
                I18n.General.Get("search"),
                Resources.Load<Sprite>(SearchIconPath));
            searchButton.name = "searchButton";
            // Shows the search icon at half its native sprite size.
            searchButton.Image.Size = searchButton.Image.NativeSize / 2f;
            searchButton.LeftInset = 16f;
            searchButton.Space = 8f;
            searchButton.SetPreferredWidth();
            searchButton.OnClick.AddListener(controller.ShowSearch);

            promotedCardsScrollView = ScrollViewFactory.Create(contentScrollView.Content.transform);
            promotedCardsScrollView.name = "promotedCardsScrollView";
            // Children are not masked, so cards may draw outside the strip's viewport; the strip
            // is linked to the outer scroll rect.
            promotedCardsScrollView.Viewport.MaskChildren = false;
            promotedCardsScrollView.Vertical = false;
            promotedCardsScrollView.ParentScrollRectComponent = contentScrollView.ScrollRectComponent;
            Destroy(promotedCardsScrollView.HorizontalScrollBar.gameObject);

            categoriesTabBarView = Create<TabBarView>(contentScrollView.Content.transform, null);
            categoriesTabBarView.name = "categoriesTabBarView";
            categoriesTabBarView.Viewport.MaskChildren = false;
            // Tab taps go to OnTabSelected, which only forwards the index to the controller.
            categoriesTabBarView.TabSelected = OnTabSelected;
            categoriesTabBarView.ParentScrollRectComponent = contentScrollView.ScrollRectComponent;
        }
        
        /// <summary>
        /// When the file picker is open, escape closes only the picker. CloseOnEscape is switched
        /// off around the base call so the screen itself stays open, and then it is restored to its
        /// earlier value.
        /// </summary>
        public override void OnEscape()
        {
            // File picker?
            if (controller.LoadWorkoutController.IsFilePickerOpen)
            {
                controller.LoadWorkoutController.CloseFilePicker();

                // Disable escape funcionality. We don't want to go back to previous screen.
                var closeOnEscape = CloseOnEscape;
                CloseOnEscape = false;
                base.OnEscape();
                CloseOnEscape = closeOnEscape;
            }
            else
            {
                base.OnEscape();
            }
        }

        /// <summary>
        /// A null or empty list shows the retry error view instead of tabs. selectedIndex is passed
        /// to SelectTab unchecked, so it must be a valid index into categories.
        /// </summary>
        public virtual void SetCategories(IReadOnlyList<CategoryData> categories, int selectedIndex)
        {
            if (categories.IsNullOrEmpty())
            {
                ShowCategoriesErrorView();
                return;
            }

            HideCategoriesErrorView();
            
            var items = categories.Select(c => c.Name.ToUpper());
            categoriesTabBarView.SetTabs(items.ToArray());
            categoriesTabBarView.SelectTab(selectedIndex);
        }
        
        /// <summary>
        /// Null means loading failed and shows an error; an empty list shows a no-data message. In
        /// every case the cards are synced afterwards, and a null list counts as empty, so all
        /// existing cards are removed.
        /// </summary>
        public virtual void SetWorkoutsFromCategory(IReadOnlyList<WorkoutData> workouts, bool trainingPeaksCategory = false, bool? trainingPeaksConnected = null)
        {
            if (workouts == null)
            {
                ShowCategorizedWorkoutsError();
            }
            else if (workouts.Count == 0)
            {
                ShowCategorizedWorkoutsNoData(trainingPeaksCategory, trainingPeaksConnected);
            }
            else
            {
                HideCategorizedWorkoutsEmptyState();
            }

            CreateOrReuseSmallWorkoutCards(workouts, categorizedWorkoutsCards, contentScrollView.Content.transform);
        }
        
        /// <summary>
        /// Syncs the card list to the workout list by trimming extra cards from the end, adding
        /// missing ones and rebinding every card.
        /// </summary>
        private void CreateOrReuseSmallWorkoutCards(IReadOnlyList<WorkoutData> workouts, List<WorkoutCardSmall> cards, Transform parent)
        {
            // Null entries are dropped first, so indexes refer to the filtered list. For example,
            // 5 cards and 3 workouts give countDelta 2, and the last two cards are destroyed; 3
            // cards and 5 workouts destroy nothing, and the loop creates cards 3 and 4.
            workouts = workouts?.Where(workout => workout != null).ToList() ?? new List<WorkoutData>();

            var countDelta = cards.Count - workouts.Count;
            if (countDelta > 0)
            {
                DestroyCards(countDelta, cards);
            }

            for (var i = 0; i < workouts.Count; i++)
            {
                if (i >= cards.Count)
                {
                    // New cards get a SelectableCard here, so the GetComponent call below finds
                    // one on reused and new cards alike.
                    var newCard = Create<WorkoutCardSmall>(parent, "workoutSmallCard_" + i);
                    newCard.AddComponent<SelectableCard>();
                    cards.Add(newCard);
                }
                var card = cards[i];

                var workout = workouts[i];
                card.Set(workout);
                // The index serves as the placeholder colour coefficient, so neighbouring cards
                // get different coefficients.
                card.PlaceholderColorCoefficient = i;

                var cardSelectable = card.GetComponent<SelectableCard>();
                // Reused cards still hold the handler for the workout they showed before; clearing
                // it first means a tap opens only the current workout.
                cardSelectable.OnClick.RemoveAllListeners();
                cardSelectable.OnClick.AddListener(() => controller.ShowWorkoutDetailScreen(workout));
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Null shows an error whose retry reloads recommended workouts; an empty list shows
        /// no-data. Otherwise every existing promoted card, placeholders included, is destroyed and
        /// one big card is created for each workout.
        /// </summary>
        public virtual void SetRecommendedWorkouts(IReadOnlyList<WorkoutData> workouts)
        {
            if (workouts == null)
            {
                ShowPromotedCardsError(controller.RetryLoadRecommendedWorkouts);
            }
            else if (workouts.Count == 0)
            {
                ShowPromotedCardsNoData();
            }
            else
            {
                HidePromotedCardsEmptyState();
                RemovePromotedCardsPlaceholders();
                for (var i = 0; i < workouts.Count; i++)
                {
                    var workout = workouts[i];

                    var card = Create<WorkoutCardBig>(promotedCardsScrollView.Content.transform, "promotedCard_" + i);
                    // IsPlaceholder is read right after creation and before Set, so only cards
                    // that are not placeholders at that point become clickable.
                    if (!card.IsPlaceholder)
                    {
                        card.AddComponent<SelectableCard>().OnClick.AddListener(() => controller.ShowWorkoutDetailScreen(workout));
                    }
                    card.Set(workout);
                    card.PlaceholderColorCoefficient = i;
                    promotedCards.Add(card);
                }
            }
        }

        /// <summary>
        /// Unlike SetRecommendedWorkouts, this method has no null branch, so trainingPlans must not
        /// be null. An empty list shows the no-data view; otherwise the strip is rebuilt with one
        /// training plan card for each plan.
        /// </summary>
        public virtual void SetTrainingPlans(IReadOnlyList<TrainingPlanItem> trainingPlans)
        {
            if (trainingPlans.Count == 0)
            {
                ShowPromotedCardsNoData();
            }
            else
            {
                HidePromotedCardsEmptyState();
                RemovePromotedCardsPlaceholders();

                for (var i = 0; i < trainingPlans.Count; i++)
                {
                    var plan = trainingPlans[i];

                    var card = Create<TrainingPlanCard>(promotedCardsScrollView.Content.transform, "promotedCard_" + i);
                    if (!card.IsPlaceholder)
                    {
                        card.AddComponent<SelectableCard>().OnClick.AddListener(() => controller.ShowTrainingPlanDetailScreen(plan));
                    }
                    card.Set(plan);
                    card.PlaceholderColorCoefficient = i;
                    promotedCards.Add(card);
                }
            }
        }

        /// <summary>
        /// Null data does nothing. Imported slope workouts are deleted right away and reported with
        /// an error flash message instead of opening a dialog.
        /// </summary>
        public void ShowWorkoutImportDialog(WorkoutImportResultData data)
        {
            if (data == null)
            {
                return;
            }

            // Slopes are not supported anymore.
            if (data.Workout.Type == WorkoutType.Slope)
            {
                controller.DeleteWorkout(data.Workout.Id);
                WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("workoutTypeNotSupported")).Show();
                return;
            }

            // Kept so that Upload can fall back to the imported name when the title field is left
            // empty.
            var originalName = data.Workout.Name;

            var dialog = Create<UploadWorkoutDialog>();

            // Cancel deletes the workout only when the import created it (IsNew); an existing
            // workout is left untouched.
            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel, () =>
            {
                // Cancel saving if this is a new workout. Otherwise we would have a leftover in the database.
                if (data.IsNew)
                {
                    controller.DeleteWorkout(data.Workout.Id);
                }

                HideDialog(dialog);
            });

            var uploadAction = new DialogAction(I18n.Workout.Get("upload"), DialogActionStyle.Default, () =>
            {
                // Saves the edited title or the original name, along with the description, then
                // closes the dialog and opens the workout's detail screen.
                controller.UpdateWorkout(data.Workout.Id, string.IsNullOrEmpty(dialog.WorkoutTitle) ? originalName : dialog.WorkoutTitle, dialog.WorkoutDescription);
                HideDialog(dialog);
                controller.ShowWorkoutDetailScreen(data.Workout);
            });

            dialog.AddAction(cancelAction);
            dialog.AddAction(uploadAction);

            dialog.Set(data.Workout);
            dialog.SetPreferredSize();
            ShowDialog(dialog);
        }

        /// <summary>
        /// Removes up to count cards from the end of the collection and destroys them. Asking for
        /// more cards than exist throws. If the last entry is null, that pass is skipped and the
        /// entry stays, so fewer than count cards may be removed.
        /// </summary>
        private static void DestroyCards<T>(int count, ICollection<T> cards) where T : CardBase
        {
            if (count > cards.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            for (var i = 0; i < count; i++)
            {
                var card = cards.Last();
                if (card == null)
                {
                    continue;
                }

                cards.Remove(card);
                Destroy(card.gameObject);
            }
        }

        /// <summary>
        /// 320 is the 160-unit margin on each side. The formula adds one spacing so that n cards
        /// plus n-1 gaps fit. For Width 1920: (1600 + 48) / (364 + 48) = 4 columns. The result is
        /// at least 1.
        /// </summary>
        public int GetCategorizedWorkoutsColumnCount()
        {
            var columns = Mathf.RoundToInt((Width - 320 + WorkoutsGridHorizontalSpacing) / (364 + WorkoutsGridHorizontalSpacing));
            return Mathf.Max(1, columns);
        }

        private float GetCategorizedWorkoutCardWidth(int columnCount)
        {
            // Splits the space between the margins evenly after the gaps. For Width 1920 with 4
            // columns: (1600 - 3 × 48) / 4 = 364.
            return (Width - 320 - (columnCount - 1) * WorkoutsGridHorizontalSpacing) / columnCount;
        }

        private float GetRecommendedWorkoutsContentWidth()
        {
            // Assumes each promoted card is 1024 wide. For example, 3 cards give 3 × 1024 + 2 × 40
            // = 3152.
            return promotedCards.Count * 1024f + (promotedCards.Count - 1) * RecommendedWorkoutsSpacing;
        }

        /// <summary>
        /// Places elements from top to bottom, each relative to the one above it. Every visible
        /// element's bottom is folded into contentHeight, which then sets how far the outer view
        /// can scroll.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var contentHeight = 0f;

            // Null or hidden rects are ignored, so removed or hidden sections do not stretch the
            // scroll area.
            void CheckContentHeight(UIRect rect)
            {
                if (rect != null && !rect.Hidden)
                {
                    contentHeight = Mathf.Max(rect.Bottom, contentHeight);
                }
            }

            // The scroll view fills the screen below the top bar and is anchored just under it.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom ,0, 0);

            titleLabel.Position = new Vector2(160, 80);

            CheckContentHeight(titleLabel);

            // bigCardsTitleLabel exists only in training plan mode.
            if (bigCardsTitleLabel)
            {
                bigCardsTitleLabel.Position = new Vector2(160f, titleLabel.Bottom + 56);

                CheckContentHeight(bigCardsTitleLabel);
            }

            backButton.CenterY = titleLabel.CenterY;
            // The back button sits 51 units left of the title, inside the 160-unit left margin.
            backButton.Right = titleLabel.Left - 51;

            CheckContentHeight(backButton);

            searchButton.Right = Width - 160;
            searchButton.CenterY = titleLabel.CenterY;

            CheckContentHeight(searchButton);

            if (categoriesErrorView != null)
            {
                // The categories error view is centred in the visible scroll area, not next to the
                // tab bar.
                categoriesErrorView.Center = contentScrollView.Size / 2f;

                CheckContentHeight(categoriesErrorView);
            }

            promotedCardsScrollView.Size = new Vector2(Width - 320, 432);
            promotedCardsScrollView.Content.Size = new Vector2(GetRecommendedWorkoutsContentWidth(), promotedCardsScrollView.Height);
            // The strip sits 8 below the training plans title when that title exists, or 56 below
            // the main title otherwise.
            promotedCardsScrollView.Position = new Vector2(160, bigCardsTitleLabel ? bigCardsTitleLabel.Bottom + 8f : titleLabel.Bottom + 56);

            // Cards start 16 below the strip's top, with RecommendedWorkoutsSpacing between them,
            // matching the content width set above.
            promotedCards.LayoutGroup(new Vector2(0, 16f), RecommendedWorkoutsSpacing);

            CheckContentHeight(promotedCardsScrollView);

            if (promotedCardsErrorView != null)
            {
                // These views are children of the strip itself, so centring on the strip's own
                // size places them in the middle of the strip.
                promotedCardsErrorView.Center = promotedCardsScrollView.Size / 2f;
                CheckContentHeight(promotedCardsErrorView);
            }

            if (promotedCardsNoDataView != null)
            {
                promotedCardsNoDataView.Center = promotedCardsScrollView.Size / 2f;
                CheckContentHeight(promotedCardsNoDataView);
            }

            categoriesTabBarView.Size = new Vector2(Width - 320, 48);
            // The tab bar always follows the strip, 80 below it, whether the strip shows cards, an
            // error or no data.
            categoriesTabBarView.Position = new Vector2(160, promotedCardsScrollView.Bottom + 80);
            CheckContentHeight(categoriesTabBarView);

            if (categorizedWorkoutsCards.Count > 0)
            {
                var columns = GetCategorizedWorkoutsColumnCount();

                var width = GetCategorizedWorkoutCardWidth(columns);
                foreach (var card in categorizedWorkoutsCards)
                {
                    card.Width = width;
                }

                // The grid starts 48 below the tab bar, with every card set to the width computed
                // for the column count.
                categorizedWorkoutsCards.LayoutGroup(new Vector2(160, categoriesTabBarView.Bottom + 48), WorkoutsGridHorizontalSpacing, WorkoutsGridVerticalSpacing, columns);

                // Only the last card is measured, on the basis that it sits in the lowest row of
                // the grid.
                CheckContentHeight(categorizedWorkoutsCards.LastOrDefault());
            }

            if (categorizedWorkoutsErrorView != null)
            {
                // The error view is centred horizontally and placed 64 below the tab bar, the same
                // place as the no-data view.
                categorizedWorkoutsErrorView.CenterX = contentScrollView.Width / 2f;
                categorizedWorkoutsErrorView.Top = categoriesTabBarView.Bottom + 64;

                CheckContentHeight(categorizedWorkoutsErrorView);
            }

            if (categorizedWorkoutsNoDataView != null)
            {
                categorizedWorkoutsNoDataView.CenterX = contentScrollView.Width / 2f;
                categorizedWorkoutsNoDataView.Top = categoriesTabBarView.Bottom + 64;

                CheckContentHeight(categorizedWorkoutsNoDataView);
            }
            
            contentScrollView.Content.Height = contentHeight + BottomMargin;
        }

        /// <summary>
        /// Returns early if the view is already shown, so repeated failures do not stack error
        /// views. Retry removes the view before asking the controller to reload.
        /// </summary>
        private void ShowCategoriesErrorView()
        {
            if (categoriesErrorView != null)
            {
                return;
            }

            categoriesErrorView = Create<ErrorView>(contentScrollView.Content.transform, "categoriesErrorView");
            categoriesErrorView.SetButtonAction(() =>
            {
                HideCategoriesErrorView();
                controller.RetryLoadCategories();
            });
            categoriesErrorView.TrimSize();

            NeedsLayoutChildren = true;
        }

        private void HideCategoriesErrorView()
        {
            if (categoriesErrorView != null)
            {
                Destroy(categoriesErrorView.gameObject);
                categoriesErrorView = null;
            }

            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Current promoted cards are cleared first so the error is not drawn over stale cards.
        /// Retry removes the empty state and then runs callback, which may be null.
        /// </summary>
        public void ShowPromotedCardsError(Action callback)
        {
            if (promotedCardsErrorView != null)
            {
                return;
            }
            
            RemovePromotedCardsPlaceholders();

            promotedCardsErrorView = Create<ErrorView>(promotedCardsScrollView.transform, "promotedCardsErrorView");
            promotedCardsErrorView.SetButtonAction(() =>
            {
                HidePromotedCardsEmptyState();
                callback?.Invoke();
            });
            promotedCardsErrorView.TrimSize();

            NeedsLayoutChildren = true;
        }

        private void ShowPromotedCardsNoData()
        {
            if (promotedCardsNoDataView != null)
            {
                return;
            }

            // Parented to the strip like the error view, so LayoutChildren centres it inside the
            // strip.
            promotedCardsNoDataView = Create<NoDataView>(promotedCardsScrollView.transform, "promotedCardsNoDataView");
            promotedCardsNoDataView.SetLabel(I18n.Workout.Get("NoPromotedCardsToDisplay"));
            promotedCardsNoDataView.TrimSize();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Removes whichever of the strip's error and no-data views exists; calling it when neither
        /// exists only requests a layout.
        /// </summary>
        private void HidePromotedCardsEmptyState()
        {
            if (promotedCardsErrorView != null)
            {
                Destroy(promotedCardsErrorView.gameObject);
                promotedCardsErrorView = null;
            }

            if (promotedCardsNoDataView != null)
            {
                Destroy(promotedCardsNoDataView.gameObject);
                promotedCardsNoDataView = null;
            }

            NeedsLayoutChildren = true;
        }

        private void ShowCategorizedWorkoutsError()
        {
            if (categorizedWorkoutsErrorView != null)
            {
                return;
            }

            categorizedWorkoutsErrorView = Create<ErrorView>(contentScrollView.Content.transform);
            categorizedWorkoutsErrorView.SetButtonAction(() =>
            {
                HideCategorizedWorkoutsEmptyState();
                controller.RetryLoadCategorizedWorkouts();
            });
            categorizedWorkoutsErrorView.TrimSize();

            NeedsLayoutChildren = true;
        }

        private void ShowCategorizedWorkoutsNoData(bool trainingPeaksCategory, bool? trainingPeaksConnected)
        {
            if (categorizedWorkoutsNoDataView != null)
            {
                return;
            }

            categorizedWorkoutsNoDataView = Create<NoDataView>(contentScrollView.Content.transform, "categorizedWorkoutsNoDataView");
            // The not-connected message appears only for the training peaks category when the
            // connection is known to be false. A null connection state gets the generic message.
            var noDataText = (trainingPeaksCategory && trainingPeaksConnected.HasValue && !trainingPeaksConnected.Value) 
                ? I18n.Workout.Get("trainingPeaksNotConnected")
                : I18n.Workout.Get("noWorkoutsToDisplay");

            categorizedWorkoutsNoDataView.SetLabel(noDataText);
            categorizedWorkoutsNoDataView.TrimSize();

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Clears both empty-state views of the grid, so it is safe to call when neither one
        /// exists.
        /// </summary>
        private void HideCategorizedWorkoutsEmptyState()
        {
            if (categorizedWorkoutsErrorView != null)
            {
                Destroy(categorizedWorkoutsErrorView.gameObject);
                categorizedWorkoutsErrorView = null;
            }

            if (categorizedWorkoutsNoDataView != null)
            {
                Destroy(categorizedWorkoutsNoDataView.gameObject);
                categorizedWorkoutsNoDataView = null;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Destroys every promoted card, not just placeholders. Unity carries out Destroy at the
        /// end of the frame, so clearing Parent first takes the card out of the strip at once.
        /// </summary>
        private void RemovePromotedCardsPlaceholders()
        {   
            promotedCards.ForEach(card =>
            {
                card.Parent = null;
                Destroy(card.gameObject);
            });

            promotedCards.Clear();
        }

        /// <summary>
        /// The tab index is passed on unchanged; the controller maps it to a category.
        /// </summary>
        private void OnTabSelected(int buttonIndex)
        {
            controller.SelectCategory(buttonIndex);
        }
    }
}
