/*
 * Implements the desktop dashboard screen, which slides a double-width Content rect between the
 * route dashboard (left half) and the online races dashboard (right half). It also builds the
 * focus graph of UINavigation that moves selection between buttons. Each Show method creates the
 * target view if needed, animates Content, and destroys the other view once the slide ends, then
 * asks for a navigation rebuild. UpdateNavigation picks one graph builder by priority: any shown
 * dialog first, then the tutorial, the start indicator, the route dashboard and finally the race
 * dashboard. Each builder clears the graph, adds nodes for the visible controls and links them
 * with Left/Right/Up/Down or Set, falling back through ?? chains when a control is absent. Dialogs
 * shown by the base class are handed the same Navigation, and closing them rebuilds the dashboard
 * graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Event;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.InstantRides;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Dashboard.Workout;
using Sydenor.UI.Dialog;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Subscription;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
    public class DashboardScreenDesktop : DashboardScreenBase
    {
        /// <summary>
        /// Assigned in Initialize, so it is null until then; every navigation builder and every
        /// marketing dialog below uses this one instance.
        /// </summary>
        public UINavigation Navigation { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            // The component is added only after base initialization has run.
            Navigation = this.AddComponent<UINavigation>();
        }

        protected virtual EventsDashboardViewDesktop CreateOnlineRacesDashboardView()
        {
            // Parented to Content, so the view slides with it and GetOnlineRacesDashboardView can
            // find it by searching Content's children.
            return UIRect.Create<EventsDashboardViewDesktop>(Content.transform);
        }
        
        public override EventsDashboardViewBase GetOnlineRacesDashboardView()
        {
            // Returns null when no races view exists; GetOrCreateEventDashboardView and
            // DestroyRaceDashboard rely on that null to decide whether to create or skip.
            return Content.GetComponentInChildren<EventsDashboardViewDesktop>();
        }

        protected override Tutorial.TutorialViewBase CreateTutorialView()
        {
            // The tutorial is parented to the screen itself rather than Content, so the dashboard
            // slide does not move it.
            return UIRect.Create<Tutorial.TutorialViewDesktop>(transform);
        }

        public override void ShowRouteDashboard(bool immediate = false)
        {
            base.ShowRouteDashboard(immediate);

            var routeDashboard = GetOrCreateRouteDashboardView();

            // The route dashboard sits at x = 0 of Content, so resetting x to 0 brings the left
            // half into view.
            var position = Content.Position;
            position.x = 0;

            // The immediate path skips the animation and does synchronously what the animated path
            // does in its completion callback.
            if (immediate)
            {
                Content.Position = position;
                CurrentView = routeDashboard.transform;
                // The races view is destroyed only after the slide, so it stays visible while
                // Content moves.
                DestroyRaceDashboard();
                NeedsNavigationUpdate();
            }
            else
            {
                // AnimateDashboardChange sets CurrentView at once, while the destroy and
                // navigation request wait for the animation to finish.
                AnimateDashboardChange(routeDashboard, position, () =>
                {
                    DestroyRaceDashboard();
                    NeedsNavigationUpdate();
                });
            }
        }

        private void DestroyRaceDashboard()
        {
            var onlineRacesDashboard = GetOnlineRacesDashboardView();
            if (onlineRacesDashboard != null)
            {
                // Unity only destroys the object at the end of the frame, so the view is
                // deactivated first.
                onlineRacesDashboard.Active = false;
                Destroy(onlineRacesDashboard.gameObject);
            }
        }

        public override void ShowEventDashboard()
        {
            base.ShowEventDashboard();

            var eventDashboard = GetOrCreateEventDashboardView();

            var position = Content.Position;
            // Content is twice the screen width (see LayoutChildren), so -Content.Width / 2 equals
            // minus one screen width: with a 1920-wide screen Content is 3840 wide and x becomes
            // -1920, showing the right half.
            position.x = -Content.Width / 2;

            AnimateDashboardChange(eventDashboard, position, () =>
            {
                // Mirrors DestroyRaceDashboard for the route side; the route view is found by its
                // base type, so any route view variant under Content is removed.
                var routeDashboardView = Content.GetComponentInChildren<RouteDashboardViewBase>();
                if (routeDashboardView != null)
                {
                    routeDashboardView.Active = false;
                    Destroy(routeDashboardView.gameObject);
                }

                // Unlike the route path, which calls NeedsNavigationUpdate, this completion calls
                // UpdateNavigation directly.
                UpdateNavigation();
            });
        }
        
        protected override void LayoutChildren()
        {
            // Content is sized to two screens wide before the base layout runs, giving each
            // dashboard one half.
            Content.Size = new Vector2(Width * 2, Height);
            base.LayoutChildren();
        }

        private RouteDashboardViewDesktop GetOrCreateRouteDashboardView()
        {
            // An existing route view is returned as is, so ConnectRouteDashboardController runs
            // only once per created instance.
            var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewDesktop>();
            if (routeDashboard != null)
            {
                return routeDashboard;
            }
            
            routeDashboard = UIRect.Create<RouteDashboardViewDesktop>(Content.transform);
            
            ConnectRouteDashboardController(routeDashboard);
            
            return routeDashboard;
        }

        protected override void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard)
        {
            base.ConnectRouteDashboardController(routeDashboard);
            ConnectChallengesToController(routeDashboard);
        }
        
        /// <summary>
        /// The cast throws InvalidCastException if a non-desktop route view is passed in.
        /// </summary>
        protected override void ConnectChallengesToController(RouteDashboardViewBase routeDashboard)
        {
            var challengesView = ((RouteDashboardViewDesktop)routeDashboard).ChallengesView;
            challengesView.StartTrialChallenge = Controller.StartTrialChallenge;

            // A challenges data change requests a rebuild only while the route dashboard is
            // current, or before any view has been made current (CurrentView still null).
            routeDashboard.ChallengesView.DataChanged = () =>
            {
                if (CurrentView == routeDashboard.transform || CurrentView == null)
                {
                    NeedsNavigationUpdate();
                }
            };

            challengesView.ButtonVisibilityChanged = UpdateNavigation;
            // Removing before adding keeps one registration of OnCurrentPageChanged even if this
            // method runs again for the same view.
            challengesView.PageView.OnCurrentPageChanged.RemoveListener(OnCurrentPageChanged);
            challengesView.PageView.OnCurrentPageChanged.AddListener(OnCurrentPageChanged);
        }

        /// <summary>
        /// The page index is not used; any page change makes the challenge buttons change, so the
        /// whole graph is rebuilt.
        /// </summary>
        private void OnCurrentPageChanged(int index)
        {
            NeedsNavigationUpdate();
        }

        protected EventsDashboardViewBase GetOrCreateEventDashboardView()
        {
            // Reuses an existing races view; only a newly created one gets its controllers wired
            // and its refresh time stamped.
            var onlineRacesDashboard = GetOnlineRacesDashboardView();
            if (onlineRacesDashboard != null)
            {
                return onlineRacesDashboard;
            }
            
            onlineRacesDashboard = CreateOnlineRacesDashboardView();
            // Links the races view controller and the dashboard controller in both directions.
            onlineRacesDashboard.Controller.DashboardController = Controller;
            Controller.OnlineRacesDashboardViewController = onlineRacesDashboard.Controller;
            onlineRacesDashboard.transform.localPosition = Vector3.zero;

            onlineRacesDashboard.EventDetailView.ShowStartList = Controller.ShowStartList;

            // Records the creation time as the last online-races refresh attempt.
            Controller.LastRefreshOnlineRacesAttempt = Clock.Now;
            
            return onlineRacesDashboard;
        }

        private void AnimateDashboardChange(Component component, Vector2 position, Action animationCompletedAction)
        {
            // CurrentView is assigned right after the animation starts, so checks of CurrentView
            // made during the slide already see the target view.
            Content.SetPositionAnimated(position, 0.5f, animationCompletedAction);
            CurrentView = component.transform;
        }

        public override void ShowProductNewsDialog(ProductNewsDialogViewModel viewModel)
        {
            base.ShowProductNewsDialog(viewModel);
            // The base call may leave the dialog null; when it exists, it gets this screen's
            // Navigation.
            if (productNewsDialog != null)
            {
                productNewsDialog.SetNavigation(Navigation);
            }
        }

        protected override void ProductNewsDialogOnClosed(MarketingDialogBase newsDialog)
        {
            base.ProductNewsDialogOnClosed(newsDialog);
            // Rebuilds the dashboard graph once the dialog's own navigation is no longer needed.
            UpdateNavigation();
        }

        public override void ShowLimitedAccessDialog()
        {
            base.ShowLimitedAccessDialog();
            if (limitedAccessDialog != null)
            {
                limitedAccessDialog.SetNavigation(Navigation);
            }
        }

        public override void ShowExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result)
        {
            base.ShowExtendedTrialDialog(result);
            if (extendedTrialDialog != null)
            {
                extendedTrialDialog.SetNavigation(Navigation);
            }
        }

        protected override void LimitedAccessDialogOnClosed(MarketingDialogBase newsDialog)
        {
            base.LimitedAccessDialogOnClosed(newsDialog);
            UpdateNavigation();
        }
    
        protected override MarketingDialogBase CreateMarketingDialog()
        {
            // Created without a parent transform, unlike the dashboard views.
            return UIRect.Create<MarketingDialogDesktop>();
        }

        protected override void ExtendedTrialDialogOnClosed(IconMarketingDialog dialog)
        {
            base.ExtendedTrialDialogOnClosed(dialog);
            UpdateNavigation();
        }

        public override void UpdateNavigation()
        {
            // Nothing is rebuilt while navigation is disabled, while this screen is not on top, or
            // while DialogCount is above zero; the existing graph is left untouched.
            if (!Navigation.enabled)
            {
                return;
            }
            
            if (!IsOnTop)
            {
                return;
            }
            
            if (DialogCount > 0)
            {
                return;
            }
            
            // Only the dialog at index 0 decides the graph; each type case builds its graph and
            // returns, so dashboard nodes are not added on top.
            if (dialogsView.IsAnyDialogDisplayed)
            {
                var dialog = dialogsView.GetDialog(0);
                switch (dialog)
                {
                    case SubscriptionDialog:
                        CreateSubscriptionDialogNavigation();
                        return;
                    case RacePasswordDialog:
                        CreateRacePasswordDialogNavigation();
                        return;
                    case TwoButtonDialog:
                        CreateTwoButtonDialogNavigation();
                        return;
                    case InfoDialog:
                        CreateInfoDialogNavigation();
                        return;
                    case NextRideDialog:
                        CreateNextRideDialogNavigation();
                        return;
                    default:
                        // Any dialog type without a case here throws, so a new dialog type shown
                        // on the dashboard needs its own builder.
                        throw new Exception($"Unexpected dialog type on dashboard - {dialog.GetType()}");
                }
            }

            // While the tutorial is active, UpdateTopology runs even when CreateTutorialNavigation
            // returns false.
            if (Tutorial != null && Tutorial.Active)
            {
                CreateTutorialNavigation();
                Navigation.UpdateTopology();
            }
            else if (CreateStartIndicatorNavigation()
                     || CreateTutorialNavigation()
                     || CreateRouteNavigation()
                     || CreateRaceNavigation())
            {
                Navigation.UpdateTopology();
            }
        }

        private bool CreateTutorialNavigation()
        {
            if (Tutorial == null || Tutorial.IsDestroyed() || !Tutorial.Active)
            {
                return false;
            }
            
            // Selection is dropped before the nodes are cleared, so it does not point at a removed
            // node.
            Navigation.Deselect();
            Navigation.Clear();
            if (Tutorial.InfoView.Active)
            {
                // Next and Skip sit in one row: Left from Next goes to Skip, Right from Skip goes
                // back to Next, and Next is selected first.
                var nextNode = Navigation.Add(Tutorial.InfoView.NextButton.ButtonComponent);
                var skipNode = Navigation.Add(Tutorial.InfoView.SkipButton.ButtonComponent);
                nextNode.Left(skipNode);
                skipNode.Right(nextNode);
                Navigation.Default = nextNode;
            }
            else if (Tutorial.FinalView.Active)
            {
                Navigation.Default = Navigation.Add(Tutorial.FinalView.NextButton.ButtonComponent);
            }
            else
            {
                // Returns false when neither tutorial page is active, even though the graph has
                // already been cleared.
                return false;
            }

            return true;
        }

        private void CreateNextRideDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();
            
            var dialog = dialogsView.GetDialog<NextRideDialog>();
            var doneNode = Navigation.Add(dialog.MainButton.ButtonComponent);
            // Each tile button becomes one node, in the order the dialog enumerates them.
            var tilesButtons = dialog.GetTilesButtonComponents().ToArray();
            var rideTilesNodes = new List<Node>();
            for (var i = 0; i < tilesButtons.Length; ++i)
            {
                var button = tilesButtons[i];
                var rideNode = Navigation.Add(button);
                rideTilesNodes.Add(rideNode);
            }
            
            NavigationNodesFactory.CreateHorizontalListNavigation(rideTilesNodes, null, doneNode);
            // First() throws InvalidOperationException if the dialog has no tiles; otherwise Down
            // from Done enters the first tile, which is also selected first.
            doneNode.Down(rideTilesNodes.First());
            Navigation.Default = rideTilesNodes.First();
            Navigation.UpdateTopology();
        }

        private void CreateInfoDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();
            var dialog = dialogsView.GetDialog<InfoDialog>();
            Navigation.Default = Navigation.Add(dialog.MainButton.ButtonComponent); 
            Navigation.UpdateTopology();
        }

        private void CreateRacePasswordDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();
            var dialog = dialogsView.GetDialog<RacePasswordDialog>();
            var passwordNode = Navigation.Add(dialog.PasswordInput.InputFieldComponent);
            var okNode = Navigation.Add(dialog.MainButton.ButtonComponent);
            var cancelNode = Navigation.Add(dialog.RightButton.ButtonComponent);
            // The password field sits above the OK and Cancel buttons, which sit side by side; Up
            // from either button returns to the field, where focus starts.
            passwordNode.Down(okNode);
            okNode.Up(passwordNode).Right(cancelNode);
            cancelNode.Up(passwordNode).Left(okNode);
            Navigation.Default = passwordNode;
            Navigation.UpdateTopology();
        }

        private void CreateSubscriptionDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();
            // The close node is added before the null check, so if no SubscriptionDialog is found
            // the graph holds only that node, with no default and no topology update.
            var closeNode = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
            var dialog = dialogsView.GetDialog<SubscriptionDialog>();

            if (dialog == null)
            {
                return;
            }

            var subscribeNode = Navigation.Add(dialog.MainButton.ButtonComponent);
            // The restore node is null when its button is inactive, and the ?? fallbacks below
            // then link around it.
            var restoreNode = dialog.RestorePurchaseButton.Active ? Navigation.Add(dialog.RestorePurchaseButton.ButtonComponent) : default;
            var termsOfUseNode = Navigation.Add(dialog.TermsOfUseButton.ButtonComponent);
            var privacyPolicyNode = Navigation.Add(dialog.PrivacyPolicyButton.ButtonComponent);

            closeNode.Down(subscribeNode);
            // Vertical layout stacks close, subscribe, restore and then the terms/privacy row; for
            // example, without restore, Down from subscribe and Up from both terms and privacy use
            // subscribe and terms directly.
            if (dialog.IsVerticalLayout)
            {
                subscribeNode.Up(closeNode).Down(restoreNode ?? termsOfUseNode);
                restoreNode?.Up(subscribeNode).Down(termsOfUseNode);
                termsOfUseNode.Up(restoreNode ?? subscribeNode).Right(privacyPolicyNode);
                privacyPolicyNode.Up(restoreNode ?? subscribeNode).Left(termsOfUseNode);   
            }
            else
            {
                // Horizontal layout puts restore to the right of privacy in the bottom row, and Up
                // from terms and privacy always returns to subscribe.
                subscribeNode.Up(closeNode).Down(restoreNode ?? termsOfUseNode);
                restoreNode?.Up(subscribeNode).Left(privacyPolicyNode);
                termsOfUseNode.Up(subscribeNode).Right(privacyPolicyNode);
                privacyPolicyNode.Up(subscribeNode).Right(restoreNode).Left(termsOfUseNode);   
            }
            // Focus starts on the close button.
            Navigation.Default = closeNode;
            Navigation.UpdateTopology();
        }
        
        private void CreateTwoButtonDialogNavigation()
        {
            Navigation.Deselect();
            Navigation.Clear();
            // The close node comes from dialogsView, not from the dialog, and sits above both
            // dialog buttons.
            var closeNode = Navigation.Add(dialogsView.CloseButton.ButtonComponent);
            var dialog = dialogsView.GetDialog<TwoButtonDialog>();
            var continueNode = Navigation.Add(dialog.MainButton.ButtonComponent);
            var closeButtonNode = Navigation.Add(dialog.RightButton.ButtonComponent);
            closeNode.Down(continueNode);
            continueNode.Right(closeButtonNode).Up(closeNode);
            closeButtonNode.Left(continueNode).Up(closeNode);
            Navigation.Default = continueNode;
            Navigation.UpdateTopology();
        }

        private bool CreateRouteNavigation()
        {
            // Searches the whole screen rather than only Content; a hidden route view counts as
            // absent.
            var routeDashboard= transform.GetComponentInChildren<RouteDashboardViewDesktop>();
            if (routeDashboard == null || routeDashboard.HiddenInHierarchy)
            {
                return false;
            }

            // Clearing happens only after the checks pass, so returning false keeps the previous
            // graph.
            Navigation.Clear();

            var routeDetail = routeDashboard.RouteDetailView;
            var challenges = routeDashboard.ChallengesView;
            var upcomingEvents = routeDashboard.UpcomingEventsView;
            var instantRides = routeDashboard.InstantRidesView;
            var workouts = routeDashboard.WorkoutsView;

            var (currentValuesNode,userNode,subscribeNode,menuNode,toggleBarNode) = GetBaseNodes();
            var workoutButtonNode = Navigation.Add(WorkoutButton.ButtonComponent);
            var startNode = Navigation.Add(routeDashboard.StartButton.ButtonComponent);
            Navigation.Default = startNode;
            toggleBarNode.PushToEnd();
            var routeDetailNavBox = routeDetail.GetNavBox(Navigation);
            // The workouts view and the instant rides view share one tile slot, chosen by
            // ShowWorkoutTile; the same choice is repeated when wiring, linking and assigning
            // callbacks below, so these branches must stay in step.
            var nextWorkoutTrainingsNavBox = routeDashboard.Controller.ShowWorkoutTile ? 
                workouts.GetNavBox(Navigation) :
                instantRides.GetNavBox(Navigation);
            var upcomingEventsNavBox = upcomingEvents.GetNavBox(Navigation);
            // A missing or empty challenges view yields a NavBox whose edges are all null.
            var challengeNavBox = GetChallengeNavBox(challenges);

            // Each surrounding lists the outside neighbours of one panel, taken from the edges of
            // the adjacent panels' NavBoxes, with ?? fallbacks to header, start or toggle-bar
            // nodes when a panel has no nodes.
            var routeDetailSurrounding = new Node.NavBox(
                userNode,
                challengeNavBox?.Left
                ?? routeDetailNavBox?.Left,
                nextWorkoutTrainingsNavBox?.Top
                ?? startNode,
                currentValuesNode
            );
            var nextWorkoutTrainingsSurrounding = new Node.NavBox(
                routeDetailNavBox?.Bottom
                ?? userNode,
                upcomingEventsNavBox?.Left
                ?? nextWorkoutTrainingsNavBox?.Left,
                startNode,
                nextWorkoutTrainingsNavBox?.Top
            );
            var upcomingEventsSurrounding = new Node.NavBox(
                challengeNavBox?.Bottom
                ?? menuNode,
                workoutButtonNode ?? toggleBarNode,
                startNode,
                nextWorkoutTrainingsNavBox?.Right
                ?? upcomingEventsNavBox?.Right
            );
            var challengeSurrounding = new Node.NavBox(
                menuNode,
                routeDetailNavBox?.Left
                ?? challengeNavBox?.Left,
                upcomingEventsNavBox?.Top
                ?? startNode,
                routeDetailNavBox?.Right
                ?? challengeNavBox?.Right
            );

            // Each panel links its own edge nodes to the surrounding it is given.
            upcomingEvents.UpdateNavigation(Navigation, upcomingEventsSurrounding);
            
            if (routeDashboard.Controller.ShowWorkoutTile)
            {
                workouts.UpdateNavigation(Navigation, nextWorkoutTrainingsSurrounding);
            }
            else
            {
                instantRides.UpdateNavigation(Navigation, nextWorkoutTrainingsSurrounding);
            }
            
            routeDetail.UpdateNavigation(Navigation, routeDetailSurrounding);
            ChallengeNavigation(challengeSurrounding, challenges);

            // Links the right edge of the tile panel and the left edge of upcoming events directly
            // in both directions; either side may be null, and the ?. skips that link.
            var (_, _, _, _, nextWorkoutTrainingsRightNode, _)
                = routeDashboard.Controller.ShowWorkoutTile ?
                    workouts.GetBaseNodes(Navigation) :
                    instantRides.GetBaseNodes(Navigation);
            var (_, _, _, upcomingEventsLeftNode, _, _) = upcomingEvents.GetBaseNodes(Navigation); 
            nextWorkoutTrainingsRightNode?.Right(upcomingEventsLeftNode);
            upcomingEventsLeftNode?.Left(nextWorkoutTrainingsRightNode);

            if (routeDashboard.Controller.ShowWorkoutTile)
            {
                // Panels get this screen's NeedsNavigationUpdate so they can request a rebuild
                // when their contents change.
                workouts.NeedsNavigationUpdate = NeedsNavigationUpdate;
            }
            else
            {
                instantRides.NeedsNavigationUpdate = NeedsNavigationUpdate;
            }
            upcomingEvents.NeedsNavigationUpdate = NeedsNavigationUpdate;
            routeDetail.NeedsNavigationUpdate = NeedsNavigationUpdate;
            
            // The header, start, workout and toggle-bar nodes are wired by hand. Each neighbour
            // falls back along a ?? chain to a node that is always added, except the null first
            // argument here and the final fallbacks that end in a NavBox edge.
            currentValuesNode.Set(null, userNode, routeDetailNavBox?.Top ?? nextWorkoutTrainingsNavBox?.Top ?? startNode, menuNode);
            
            userNode.Set(startNode, subscribeNode ?? menuNode, routeDetailNavBox?.Top ?? nextWorkoutTrainingsNavBox?.Top ?? startNode, currentValuesNode);
            
            // The subscribe node only exists while SubscriptionButton is active; otherwise
            // neighbours skip it via subscribeNode ?? menuNode.
            if (subscribeNode != null)
            {
                subscribeNode.Set(workoutButtonNode ?? toggleBarNode, 
                    menuNode, 
                    challengeNavBox?.Top ?? upcomingEventsNavBox?.Top ?? workoutButtonNode ?? toggleBarNode, 
                    userNode);
            }
            
            menuNode.Set(toggleBarNode, 
                currentValuesNode, 
                challengeNavBox?.Top ?? upcomingEventsNavBox?.Top ?? toggleBarNode, 
                subscribeNode ?? userNode);
            
            startNode.Set( 
                nextWorkoutTrainingsNavBox?.Bottom ?? routeDetailNavBox?.Bottom ?? userNode, 
                workoutButtonNode ?? toggleBarNode, 
                userNode, 
                nextWorkoutTrainingsNavBox?.Right);

            if (workoutButtonNode != null)
            {
                workoutButtonNode.Set(
                    upcomingEventsNavBox?.Bottom ?? challengeNavBox?.Bottom ?? subscribeNode ?? menuNode, 
                    toggleBarNode, 
                    subscribeNode ?? menuNode, 
                    startNode);
            }

            toggleBarNode.Set(
                upcomingEventsNavBox?.Bottom ?? challengeNavBox?.Bottom ?? menuNode, 
                null, 
                menuNode, 
                workoutButtonNode ?? startNode);
            // Once a visible route dashboard is found, a graph is always built and true is
            // returned.
            return true;
        }

        private bool CreateRaceNavigation()
        {
            var onlineRaces = (EventsDashboardViewDesktop)GetOnlineRacesDashboardView();
            if (onlineRaces == null || onlineRaces.HiddenInHierarchy)
            {
                return false;
            }

            Navigation.Clear();

            // The current list page is cast to OnlineRacesListView;
            // NavigationNodesFactory.GetListNodes takes its event and paging nodes from it.
            var listView = (OnlineRacesListView)onlineRaces.ListsPageView.GetCurrentPage();

            var (currentValuesNode,userNode,subscribeNode,menuNode,toggleBarNode) = GetBaseNodes();
            var (startListNode,watchNode) = GetRaceDetailNodes(onlineRaces);
            var routeDetailNode = GetRouteDetailNode(onlineRaces);
            var titleNode = Navigation.Add(onlineRaces.TitleInvisibleButton.ButtonComponent);
            var (startSortNode, lengthSortNode, ascendingNode, descendingNode, searchButtonNode, searchNode) =
                GetFilterNodes(onlineRaces);
            var createRaceNode = GetCreateRaceNode(onlineRaces);
            var (eventNodes, prevPageNode, nextPageNode) = NavigationNodesFactory.GetListNodes(Navigation, listView);
            var startNode = GetStartNode(onlineRaces);
            var workoutButtonNode = Navigation.Add(WorkoutButton.ButtonComponent);

            toggleBarNode.PushToEnd();

            // Target when moving down from the header: start list, then download, then start, then
            // the title node, which is always added, so this is never null.
            var upperActionNode = startListNode ?? routeDetailNode ?? startNode ?? titleNode;
            var workoutStartNode = startNode ?? toggleBarNode;
            // Header nodes form a row; Up from current values and user wraps to the start node or
            // the toggle bar.
            currentValuesNode.Left(menuNode).Right(userNode).Down(upperActionNode).Up(workoutStartNode);
            userNode.Left(currentValuesNode).Right(subscribeNode ?? menuNode).Down(upperActionNode).Up(workoutStartNode);
            subscribeNode?.Left(userNode).Right(menuNode).Down(titleNode).Up(toggleBarNode);
            menuNode.Left(subscribeNode ?? userNode).Right(currentValuesNode).Down(titleNode).Up(toggleBarNode);

            toggleBarNode.Left(workoutButtonNode ?? startNode).Right(startNode).Down(menuNode).Up
                (createRaceNode ?? nextPageNode ?? searchNode);
            
            workoutButtonNode?.Left(startNode).Right(toggleBarNode).Down(menuNode).Up
                (createRaceNode ?? nextPageNode ?? searchNode);
            
            // The list's action target prefers create-race, then start, then the toggle bar; the
            // results area is entered at the previous-page node when it exists.
            var listActionNode = createRaceNode ?? startNode ?? toggleBarNode;
            var resultsTopNode = prevPageNode ?? listActionNode;
            
            // The title node has no horizontal neighbours; Down leads to the search field and Up
            // to subscribe or menu.
            titleNode.Left(null).Right(null).Down(searchNode).Up(subscribeNode ?? menuNode);
            // The filter row runs start sort, length sort, ascending, descending, search field and
            // search button from left to right; Down from all of them enters the results.
            startSortNode.Left(startListNode).Right(lengthSortNode).Down(resultsTopNode).Up(titleNode);
            lengthSortNode.Left(startSortNode).Right(ascendingNode).Down(resultsTopNode).Up(titleNode);
            ascendingNode.Left(lengthSortNode).Right(descendingNode).Down(resultsTopNode).Up(titleNode);
            descendingNode.Left(ascendingNode).Right(searchNode).Down(resultsTopNode).Up(titleNode);
            searchButtonNode.Left(searchNode).Right(subscribeNode ?? menuNode).Down(resultsTopNode).Up(titleNode);
            searchNode.Left(descendingNode).Right(searchButtonNode).Down(resultsTopNode).Up(titleNode);
            
            NavigationNodesFactory.CreateListNavigation(eventNodes, startListNode, subscribeNode ?? menuNode,
                listActionNode, searchNode);
            
            // The create-race node is skipped when its button has been destroyed (see
            // GetCreateRaceNode).
            createRaceNode?.Left(startNode ?? toggleBarNode).Right(toggleBarNode).Down(startNode ?? toggleBarNode)
                .Up(nextPageNode ?? searchNode);

            // Below the start list and watch buttons comes the download node, then start, then the
            // toggle bar, whichever exists first.
            var nextTopNode = routeDetailNode ?? startNode ?? toggleBarNode;
            startListNode?.Left(watchNode).Right(prevPageNode ?? startSortNode).Down(nextTopNode).Up(userNode);
            watchNode?.Left(currentValuesNode).Right(startListNode).Down(nextTopNode).Up(userNode);
            routeDetailNode?.Left(currentValuesNode).Right(nextPageNode ?? startSortNode).Down(startNode ?? toggleBarNode)
                .Up(startListNode ?? userNode);
            // Up from start tries create-race, next page, download, start list and finally the
            // search field.
            startNode?.Left(toggleBarNode).Right(workoutButtonNode ?? toggleBarNode).Down(userNode).Up(createRaceNode ?? nextPageNode ?? routeDetailNode ?? startListNode ?? searchNode);

            // Focus starts on the previous-page node when the list has one, otherwise on the
            // title.
            Navigation.Default = prevPageNode ?? titleNode;
            return true;
        }

        private bool CreateStartIndicatorNavigation()
        {
            // A hidden start indicator lets the route and race builders run; a visible one reduces
            // the graph to its cancel button.
            if (startIndicator.HiddenInHierarchy)
            {
                return false;
            }
            
            Navigation.Clear();
            Navigation.Default = Navigation.Add(startIndicator.cancelButton.ButtonComponent);
            return true;
        }

        private (Node currentValuesNode, Node userNode, Node subscribeNode, Node menuNode, Node toggleBarNode) GetBaseNodes()
        {
            var currentValuesNode = Navigation.Add(currentValuesView.ButtonComponent);
            var userNode = Navigation.Add(userView.ButtonComponent, "HighlightParent");
            // The subscribe node is null whenever SubscriptionButton is inactive; the other four
            // nodes are always added.
            var subscribeNode = SubscriptionButton.Active ? Navigation.Add(SubscriptionButton.ButtonComponent) : null;
            var menuNode = Navigation.Add(menuButton.ButtonComponent);
            var toggleBarNode = Navigation.Add(TrainingTypeToggleBar.SelectableComponent);
            return (currentValuesNode, userNode, subscribeNode, menuNode, toggleBarNode);
        }
        
        private (Node prevChallengeNode, Node nextChallengeNode, Node showChallengeNode, Node actionNode, Node nextRideNode) GetChallengesNodes(ChallengesViewDesktop challengesView)
        {
            // Returns a tuple of five nulls when there is no view, no page or the view is
            // inactive; otherwise each node is null unless its button is active in the hierarchy.
            if (challengesView == null || challengesView.PageView.PageCount <= 0 || !challengesView.Active)
            {
                return default;
            }
            
            var prevChallengeNode =
                challengesView.PreviousButton.ActiveInHierarchy ? Navigation.Add(challengesView.PreviousButton.ButtonComponent) : null;
            var nextChallengeNode = challengesView.NextButton.ActiveInHierarchy ? Navigation.Add(challengesView.NextButton.ButtonComponent) : null;
            var challengeView = (ChallengeView)challengesView.PageView.GetCurrentPage();
            var showChallengeNodeNode = challengeView.JoinButton.ActiveInHierarchy ? Navigation.Add(challengeView.JoinButton.ButtonComponent) : null;
            var actionNode = challengeView.DetailButton.ActiveInHierarchy ? Navigation.Add(challengeView.DetailButton.ButtonComponent) : null;
            var nextRideNode = challengeView.NextRideButton.ActiveInHierarchy ? Navigation.Add(challengeView.NextRideButton.ButtonComponent) : null;

            return (prevChallengeNode, nextChallengeNode, showChallengeNodeNode, actionNode, nextRideNode);
        }
        
        /// <summary>
        /// Picks edge nodes of the challenge panel from whichever buttons exist. For example, with
        /// only next and join active, prev, action and nextRide are null, so the four edges become
        /// next, next, show and show.
        /// </summary>
        private Node.NavBox GetChallengeNavBox(ChallengesViewDesktop challengesView)
        {
            var (prev, next, show, action, nextRide) = GetChallengesNodes(challengesView);
            return new Node.NavBox(
                prev ?? next ?? action ?? show ?? nextRide,
                next ?? prev,
                action ?? show ?? nextRide ?? prev ?? next,
                prev ?? action ?? show ?? nextRide ?? next);
        }

        /// <summary>
        /// The buttons form a grid: previous and next on top, the detail action below previous, and
        /// join or next-ride below next; join and next-ride share that slot and get identical
        /// links.
        /// </summary>
        private void ChallengeNavigation(Node.NavBox surrounding, ChallengesViewDesktop challengesView)
        {
            var (prevChallengeNode, nextChallengeNode, showChallengeNodeNode, actionNode, nextRideNode ) = GetChallengesNodes(challengesView);
                
            // Every link falls back to the matching side of the surrounding when the neighbouring
            // challenge button is absent.
            prevChallengeNode?.Left(surrounding.Left).Up(surrounding.Top).Down(actionNode ?? surrounding.Bottom)
                .Right(nextChallengeNode ?? surrounding.Right);
            nextChallengeNode?.Left(prevChallengeNode ?? surrounding.Left).Up(surrounding.Top).Down(showChallengeNodeNode ?? nextRideNode ?? surrounding.Bottom)
                .Right(surrounding.Right);
            actionNode?.Left(surrounding.Left).Up(prevChallengeNode ?? surrounding.Top).Down(surrounding.Bottom)
                .Right(showChallengeNodeNode ?? nextRideNode ?? surrounding.Right);
            showChallengeNodeNode?.Left(actionNode ?? prevChallengeNode ?? surrounding.Left).Up(nextChallengeNode ?? surrounding.Top).Down(surrounding.Bottom)
                .Right(surrounding.Right);;
            nextRideNode?.Left(actionNode ?? prevChallengeNode ?? surrounding.Left).Up(nextChallengeNode ?? surrounding.Top).Down(surrounding.Bottom)
                .Right(surrounding.Right);;
        }
        
        private Node GetStartNode(EventsDashboardViewDesktop view)
        {
            // Returns null when the action button is inactive in the hierarchy, and race wiring
            // then falls back to the toggle bar.
            if (!view.ActionButton.ActiveInHierarchy)
            {
                return null;
            }
            
            return Navigation.Add(view.ActionButton.ButtonComponent);
        }

        private Node GetCreateRaceNode(EventsDashboardViewDesktop view)
        {
            // Unlike the other getters, this checks only that the button is not destroyed, not
            // whether it is active.
            return !view.CreateEventButton.IsDestroyed() ? Navigation.Add(view.CreateEventButton.ButtonComponent) : null;
        }

        /// <summary>
        /// All six filter controls are always added, so the filter-row nodes are never null in
        /// CreateRaceNavigation.
        /// </summary>
        private (Node startSortNode, Node lengthSortNode, Node ascendingNode, Node descendingNode, Node searchButtonNode, Node searchNode) GetFilterNodes(EventsDashboardViewDesktop view)
        {
            var startSortNode = Navigation.Add(view.FilterView.StartSortButton.ButtonComponent);
            var lengthSortNode = Navigation.Add(view.FilterView.LengthSortButton.ButtonComponent);
            var ascendingNode = Navigation.Add(view.FilterView.AscendingButton.ButtonComponent);
            var descendingNode = Navigation.Add(view.FilterView.DescendingButton.ButtonComponent);
            var searchButtonNode = Navigation.Add(view.FilterView.SearchButton.ButtonComponent);
            var searchNode = Navigation.Add(view.FilterView.SearchInput.InputFieldComponent);
            return (startSortNode,lengthSortNode,ascendingNode,descendingNode,searchButtonNode, searchNode);
        }
        
        private Node GetRouteDetailNode(EventsDashboardViewDesktop view)
        {
            // Returns null while the download button is inactive in the hierarchy, so race wiring
            // falls back to start or the toggle bar.
            if (!view.RouteDetailView.DownloadButton.ActiveInHierarchy)
            {
                return null;
            }
            return Navigation.Add(view.RouteDetailView.DownloadButton.ButtonComponent);
        }

        private (Node startListNode, Node watchNode) GetRaceDetailNodes(EventsDashboardViewBase view)
        {
            // Either node is null when its button is inactive in the hierarchy.
            var startListNode = view.EventDetailView.StartListButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.StartListButton.ButtonComponent) : null;
            var watchNode = view.EventDetailView.WatchButton.ActiveInHierarchy ? Navigation.Add(view.EventDetailView.WatchButton.ButtonComponent) : null;
            return (startListNode,watchNode);
        }
    }
}
