/*
 * Desktop version of the workout selection screen. It adds an optional add-workout button and
 * builds a focus navigation graph over the screen's selectable elements. Initialize creates the
 * button, only when the controller supports adding, and a UINavigation component. Start and each
 * overridden setter or loading-indicator method then call UpdateNavigation, which clears the graph
 * and rebuilds it from the views that exist at that moment. The rebuild links the top bar and a
 * header row of back, add and search buttons, then the category tabs, the promoted cards or their
 * error view, and a grid of workout cards. It stops early with a smaller graph while a loading
 * indicator or a category error is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SelectWorkoutScreenDesktop : SelectWorkoutScreenBase
    {
        private const string AddIconPath = "Images/Workouts/Icons/icon-add";

        /// <summary>
        /// Created in Initialize and rebuilt from scratch by UpdateNavigation, so UpdateNavigation
        /// must not run before Initialize.
        /// </summary>
        private UINavigation navigation;

        /// <summary>
        /// Stays null when the controller does not support adding workouts; LayoutChildren and
        /// UpdateNavigation both check for that.
        /// </summary>
        protected UIButton addWorkoutButton;

        protected override void Initialize()
        {
            base.Initialize();

            if (controller.SupportAddWorkout)
            {
                addWorkoutButton = ButtonFactory.Workouts.CreateMalachite(
                    contentScrollView.Content.transform, I18n.Workout.Get("addWorkout"), Resources.Load<Sprite>(AddIconPath),
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
                addWorkoutButton.name = nameof(addWorkoutButton);
                // Draws the icon at half its sprite's native size, so a 48x48 sprite shows as
                // 24x24.
                addWorkoutButton.Image.Size = addWorkoutButton.Image.NativeSize / 2;
                addWorkoutButton.LeftInset = 16;
                addWorkoutButton.Space = 8;
                addWorkoutButton.SetPreferredWidth();
                addWorkoutButton.OnClick.AddListener(controller.AddWorkout);
            }

            navigation = this.AddComponent<UINavigation>();

            // This is an assignment, not a subscription, so it replaces any handler already stored
            // in NumberOfDialogsChanged.
            NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();

            // Builds the first graph once base Start has run.
            UpdateNavigation();
        }

        public override void SetRecommendedWorkouts(IReadOnlyList<WorkoutData> workouts)
        {
            base.SetRecommendedWorkouts(workouts);

            // Each override rebuilds navigation after the base has updated its views, because the
            // set of nodes depends on which cards, tabs and error views currently exist.
            UpdateNavigation();
        }

        public override void SetTrainingPlans(IReadOnlyList<TrainingPlanItem> trainingPlans)
        {
            base.SetTrainingPlans(trainingPlans);

            UpdateNavigation();
        }

        public override void SetCategories(IReadOnlyList<CategoryData> categories, int selectedIndex)
        {
            base.SetCategories(categories, selectedIndex);

            UpdateNavigation();
        }

        public override void SetWorkoutsFromCategory(IReadOnlyList<WorkoutData> workouts, bool trainingPeaksCategory = false, bool? trainingPeaksConnected = null)
        {
            base.SetWorkoutsFromCategory(workouts, trainingPeaksCategory, trainingPeaksConnected);

            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);

            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();

            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (addWorkoutButton != null)
            {
                // Places the button 24 units left of the search button, vertically centred on the
                // title.
                addWorkoutButton.Right = searchButton.Left - 24;
                addWorkoutButton.CenterY = titleLabel.CenterY;
            }
        }

        public void UpdateNavigation()
        {
            // Starting from an empty graph keeps nodes from the previous build out of this one.
            navigation.Clear();

            var topBarResult = topBar.UpdateNavigation(navigation);
            // When the fourth item of the top bar's result is true, the method stops here and
            // leaves only what the top bar registered.
            if (topBarResult.Item4)
            {
                return;
            }

            // While loading, only the indicator's cancel button is registered, and it becomes the
            // default focus.
            if (loadingIndicatorView != null)
            {
                navigation.Default = navigation.Add(loadingIndicatorView.GetCancelButton().ButtonComponent);
                navigation.UpdateTopology();
                return;
            }

            var leftNode = navigation.Add(backButton.ButtonComponent);
            // A null add node is skipped in every link below through ?. and ?? fallbacks, so back
            // and search then link to each other directly.
            var addWorkoutNode = addWorkoutButton == null ? null : navigation.Add(addWorkoutButton.ButtonComponent);
            var searchNode = navigation.Add(searchButton.ButtonComponent);

            // When the top bar supplies a node, it leads down to search, and each header button
            // leads up to it.
            if (topBarResult.Item1)
            {
                topBarResult.Item1.Down(searchNode);
                leftNode.Up(topBarResult.Item1);
                addWorkoutNode?.Up(topBarResult.Item1);
                searchNode.Up(topBarResult.Item1);
            }

            var tabNodes = GetWorkoutCategoriesNodes();
            var firstTabNode = tabNodes.FirstOrDefault();

            // A category error replaces everything below the header: each header button leads down
            // to the error button, that button leads back up to the back button, and focus starts
            // on the back button.
            if (categoriesErrorView != null)
            {
                var categoriesErrorNode = navigation.Add(categoriesErrorView.GetButton().ButtonComponent);
                leftNode
                    .Down(categoriesErrorNode)
                    .Right(addWorkoutNode ?? searchNode);
                addWorkoutNode?.Down(categoriesErrorNode)?.Right(searchNode)?.Left(leftNode);
                searchNode.Down(categoriesErrorNode).Left(addWorkoutNode ?? leftNode);

                categoriesErrorNode.Up(leftNode);

                navigation.Default = leftNode;
                navigation.UpdateTopology();
                return;
            }

            // With no category tabs there is nothing below the header to link.
            if (firstTabNode == null)
            {
                navigation.Default = leftNode;
                navigation.UpdateTopology();
                return;
            }

            var recommendedNodes = GetRecommendedWorkoutsNodes();
            var firstRecommendedNode = recommendedNodes.FirstOrDefault();

            var workoutNodes = GetWorkoutsNodes();
            var firstWorkoutNode = workoutNodes.FirstOrDefault();

            // The error button for categorised workouts takes the place of the first workout card,
            // so tabs lead down to it.
            if (categorizedWorkoutsErrorView != null)
            {
                firstWorkoutNode = navigation.Add(categorizedWorkoutsErrorView.GetButton().ButtonComponent);
            }

            // Promoted cards are linked as a horizontal row only when neither the error view nor
            // the no-data view is shown; with the no-data view alone, they get no links here.
            if (promotedCardsErrorView == null && promotedCardsNoDataView == null)
            {
                NavigationNodesFactory.CreateHorizontalListNavigation(recommendedNodes, firstTabNode, leftNode);
            }
            else if (promotedCardsErrorView != null)
            {
                firstRecommendedNode = navigation.Add(promotedCardsErrorView.GetButton().ButtonComponent);

                firstRecommendedNode.Down(firstTabNode).Up(leftNode);
            }

            // In the header row, back, add and search link left and right, and each leads down to
            // the first promoted card or its error button, or to the first tab when neither
            // exists.
            leftNode
                .Right(addWorkoutNode ?? searchNode)
                .Down(firstRecommendedNode ?? firstTabNode);
            addWorkoutNode?.Down(firstRecommendedNode ?? firstTabNode)?.Right(searchNode)?.Left(leftNode);
            searchNode
                .Left(addWorkoutNode ?? leftNode)
                .Down(firstRecommendedNode ?? firstTabNode);

            // Tabs form a horizontal row next to the first workout node and the promoted row, or
            // the back button when there is no promoted node.
            NavigationNodesFactory.CreateHorizontalListNavigation(tabNodes, firstWorkoutNode, firstRecommendedNode ?? leftNode);

            if (!workoutNodes.IsNullOrEmpty())
            {
                var columnCount = GetCategorizedWorkoutsColumnCount();
                // This is a ceiling division: 5 cards in 3 columns give 5/3 + 1 = 2 rows.
                var rowCount = categorizedWorkoutsCards.Count / columnCount + (categorizedWorkoutsCards.Count % columnCount > 0 ? 1 : 0);

                for (var i = 0; i < workoutNodes.Count; i++)
                {
                    var heightIndex = i / columnCount;
                    var widthIndex = i % columnCount;

                    var leftMember = widthIndex > 0 ? workoutNodes[i - 1] : null;
                    var rightMember = widthIndex < columnCount - 1 && i + 1 < workoutNodes.Count ? workoutNodes[i + 1] : null;
                    // Cards in the first row lead up to the first tab.
                    var upperMember = heightIndex > 0 ? workoutNodes[i - columnCount] : firstTabNode;
                    // A card with no card directly below it, but in a row above the last, leads
                    // down to the last card. With 5 cards in 3 columns, card 2 (row 0) finds no
                    // card at index 5 and leads to card 4.
                    var lowerMember = heightIndex < rowCount - 1 ? i + columnCount < workoutNodes.Count ? workoutNodes[i + columnCount] : workoutNodes.LastOrDefault() : null;

                    workoutNodes[i].Left(leftMember).Right(rightMember).Up(upperMember).Down(lowerMember);
                }
            }
            else if (firstWorkoutNode != null)
            {
                // With no workout cards, the only node in that area is the error button, and it
                // links up to the first tab.
                firstWorkoutNode.Up(firstTabNode);
            }

            // Outside the loading and top-bar cases, focus starts on the back button.
            navigation.Default = leftNode;
            navigation.UpdateTopology();
        }

        private List<Node> GetRecommendedWorkoutsNodes()
        {
            var nodes = new List<Node>();

            promotedCards.ForEach(card =>
            {
                nodes.Add(navigation.Add(card.GetComponent<Selectable>()));
            });

            return nodes;
        }

        private List<Node> GetWorkoutCategoriesNodes()
        {
            var nodes = new List<Node>();

            foreach (var tab in categoriesTabBarView.GetTabs())
            {
                nodes.Add(navigation.Add(tab.ButtonComponent));
            }

            return nodes;
        }

        private List<Node> GetWorkoutsNodes()
        {
            // Placeholder cards are left out, so empty grid slots never receive focus.
            return
                categorizedWorkoutsCards.Where(card => !card.IsPlaceholder)
                    .Select(workoutCard => navigation.Add(workoutCard.GetComponent<Selectable>())).ToList();
        }
    }
}
