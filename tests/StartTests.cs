using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using Sydenor.Backend;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Login;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Platform.Windows;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Workout;
using Sydenor.UI;
using Sydenor.UI.ChangeRoute.Categories;
using Sydenor.UI.ChangeRoute.Routes;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.Cards;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TabBar;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.UI.Workout.TrainingPlan;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests : IHandle<CategoriesRefreshedMessage>
    {
        private const BindingFlags Hidden = BindingFlags.Static | BindingFlags.NonPublic;

        private Thread categoriesThread;

        void IHandle<CategoriesRefreshedMessage>.Handle(CategoriesRefreshedMessage message) => categoriesThread = Thread.CurrentThread;

        /// <summary>
        /// The start as the example plays it: every load stage in the player's order (the first
        /// takes the single-instance hold, so a second copy is refused) and the start scene, whose
        /// preloader starts the backend and adds the UIController, which with nobody remembered
        /// shows the login screen.
        /// </summary>
        [Fact]
        public void TheStartRunsEveryLoadStageAndEndsOnTheLoginScreenWhenNobodyIsRemembered()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-start-test-" + Guid.NewGuid().ToString("N")));
            var program = typeof(UIControllerPreloader).Assembly;
            foreach (var stage in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
            {
                EngineHost.RunRuntimeInitializeMethods(program, stage);
            }

            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<MyCanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            var preloaderObject = new GameObject("UIControllerPreloader");
            preloaderObject.SetActive(false);
            var preloader = preloaderObject.AddComponent<UIControllerPreloader>();
            Set(preloader, "gameObjectToPlaceUIController", canvas);
            Set(preloader, "background", new GameObject("Background", typeof(RectTransform)).AddComponent<Image>());
            Set(preloader, "logo", new GameObject("Logo", typeof(RectTransform)).AddComponent<Image>());
            Set(preloader, "text", new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Set(preloader, "fadeDuration", 0.1f);
            preloaderObject.SetActive(true);
            EngineHost.RunRuntimeInitializeMethods(program, RuntimeInitializeLoadType.AfterSceneLoad);

            ScreensController screens = null;
            TestEngine.RunUntil(() => (screens = canvas.GetComponentInChildren<ScreensController>(true))?.Top != null);
            var quitAtStart = EngineHost.QuitRequested;
            var secondCopyStarts = WindowsAppSingleton.StartAsSingletonApp();
            Application.Quit();
            // Releases the hold should the quit handlers not have run (when the start had quit).
            WindowsAppSingleton.StopAsSingletonApp();

            Assert.False(quitAtStart);
            Assert.False(secondCopyStarts);
            Assert.NotNull(screens);
            Assert.Equal("LoginScreenDesktop", screens.Top.GetType().Name);
            // Laid out for 768 units high, as the program sets the scaler.
            Assert.Equal(Screen.height / 768f, canvas.GetComponent<Canvas>().scaleFactor, 4);
        }

        /// <summary>
        /// The running program holds the pipe that a second copy hands its deep link to (a link
        /// longer than one 256-byte read); the program's receiver gets it on the main thread.
        /// </summary>
        [Fact]
        public void ADeepLinkHandedOnThroughThePipeReachesTheRunningProgram()
        {
            TestEngine.Configure(Path.Combine(Path.GetTempPath(), "program-pipe-test-" + Guid.NewGuid().ToString("N")));
            var link = "com.sydenor://show-training-plan?training-plan-id=1&uuid=" + new string('7', 250);
            Assert.True(WindowsAppSingleton.StartAsSingletonApp());
            var receiver = new WindowsDeepLinkReceiver();
            var received = new List<string>();
            receiver.DeepLinkReceived += received.Add;
            try
            {
                // What a second copy started with the link sends.
                WindowsAppPipeClient.SendMessageToServer((string)typeof(WindowsAppSingleton).GetField("pipeName", Hidden).GetValue(null), link);

                Assert.True(TestEngine.RunUntil(() => received.Count > 0));
                Assert.Equal(new[] { link }, received);
            }
            finally
            {
                receiver.Dispose();
                WindowsAppSingleton.StopAsSingletonApp();
            }
        }

        /// <summary>
        /// The set-event link on a signed-in rider's dashboard, on its routes tab, switches the tab
        /// bar to the events tab and shows the events view, which then selects the event, also when
        /// the dashboard is covered as it shows the event's page.
        /// </summary>
        [Fact]
        public void TheSetEventLinkSwitchesTheDashboardToTheEventsTab()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-dashboard-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var dashboard = UIRect.Create<DashboardScreenDesktop>(null, "DashboardScreenDesktop");

                ((IHandle<BaseSydenorDeepLinkMessage>)dashboard.GetComponent<DashboardScreenController>()).Handle(new SetEventDeepLinkMessage(new Uri("com.sydenor://set-event?event-id=3")));

                Assert.Equal(1, dashboard.TrainingTypeToggleBar.SelectedIndex);
                var events = dashboard.GetOnlineRacesDashboardView();
                Assert.NotNull(events);

                // A registered rider's link puts the ride's screen over the dashboard before it shows
                // the rider's events: the title of that page is marked once the dashboard is back.
                dashboard.gameObject.SetActive(false);
                events.ShowPage(EventsListFilter.My);
                dashboard.gameObject.SetActive(true);
                EngineHost.Frame();
                Assert.Equal(Colors.Yellow, events.TitlesPageView.Content.transform.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().color);
                UnityEngine.Object.Destroy(dashboard.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A signed-in rider's jersey screen: the jersey for sale opens its full-screen preview, and
        /// the club jersey, picked again while the rider's setup is on its way (the avatar caches
        /// cleared, as a purchase clears them), is picked with no colour to reapply yet.
        /// </summary>
        [Fact]
        public void APartIsPickedWhileTheRidersAvatarSetupIsOnItsWay()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-avatar-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("new.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var events = new GameObject("EventSystem").AddComponent<EventSystem>();
                // The profile shows the rider's avatar before its setup screens.
                TestEngine.Run(RenderedRiderModelView.SharedInstance.Setup(TestEngine.Run(IoC.Get<IAvatarInfoManager>().GetCurrentUserAvatarSetupAsync())));
                var screen = UIRect.Create<SelectPartScreenDesktop>(null, "SelectPartScreenDesktop");
                screen.Set("jersey", "Jersey");
                Assert.True(TestEngine.RunUntil(() => screen.GetRowCount(screen.ListView, 0) == 2));

                screen.OnItemSelected(0, 1);
                Assert.True(screen.ListView.Hidden);
                screen.Close();
                TestEngine.Run(IoC.Get<IAvatarInfoManager>().ClearAsync());
                screen.OnItemSelected(0, 0);
                Assert.True(screen.ListView.IsItemSelected(new ListViewPath(0, 0)));
                UnityEngine.Object.Destroy(screen.gameObject);
                UnityEngine.Object.Destroy(events.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A signed-in rider's avatar screen hands on its part categories on the main thread, where
        /// its handlers lay out a group for each category type and clear the loading indicator.
        /// </summary>
        [Fact]
        public void TheAvatarScreensCategoriesArriveOnTheMainThread()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-avatar-main-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("avatar.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                IoC.Get<IEventAggregator>().Subscribe(this);
                var events = new GameObject("EventSystem").AddComponent<EventSystem>();
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                var avatar = UIRect.Create<AvatarSetupMainScreenDesktop>(null, "AvatarSetupMainScreenDesktop");
                screens.Push(avatar);

                Assert.True(TestEngine.RunUntil(() => categoriesThread != null && avatar.GetComponentsInChildren<AvatarSetupMainScreenButtonGroupView>().Any()
                    && !avatar.GetComponentsInChildren<FullScreenLoadingIndicatorView>().Any()));
                Assert.Same(Thread.CurrentThread, categoriesThread);
                IoC.Get<IEventAggregator>().Unsubscribe(this);
                UnityEngine.Object.Destroy(screens.gameObject);
                UnityEngine.Object.Destroy(events.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A new rider's workouts screen, once its categories and the first one's workouts are in,
        /// shows the training plans in its promoted row, and a plan's card opens the plan's detail.
        /// </summary>
        [Fact]
        public void TheWorkoutsScreenShowsTheTrainingPlansAndAPlansCardOpensItsDetail()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-workouts-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("plans.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                Assert.True(TestEngine.RunUntil(() => IoC.Get<FeatureManager>().HasFlag(FeatureFlag.WorkoutTrainingPlans)));
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                var workouts = UIRect.Create<SelectWorkoutScreenDesktop>(null, "SelectWorkoutScreenDesktop");
                screens.Push(workouts);

                // Waits for the selected category's workouts (or its empty view) and a row with no placeholders.
                CardBig[] row = null;
                Assert.True(TestEngine.RunUntil(() => (workouts.GetComponentsInChildren<NoDataView>().Any() || workouts.GetComponentsInChildren<WorkoutCardSmall>().Any(c => !c.IsPlaceholder))
                    && (row = workouts.GetComponentsInChildren<CardBig>()).All(c => !c.IsPlaceholder)));
                Assert.All(row, card => Assert.IsType<TrainingPlanCard>(card));
                row[0].GetComponent<SelectableCard>().OnClick.Invoke();
                Assert.IsType<TrainingPlanDetailScreenDesktop>(screens.Top);
                UnityEngine.Object.Destroy(screens.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// The route categories' row keeps the chosen category when a refresh brings the
        /// categories in another order.
        /// </summary>
        [Fact]
        public void TheChosenRouteCategoryStaysChosenWhenARefreshReordersTheCategories()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-route-categories-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("categories.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var view = UIRect.Create<CategoriesView>(null, "CategoriesView");
                Assert.True(TestEngine.RunUntil(() => view.Controller.SelectFirstCategory() != -1));
                var categories = IoC.Get<RouteManager>().GetCategories(out _);
                view.SelectedIndex = 1;
                var chosen = view.Controller.SelectedCategoryId;

                IoC.Get<IEventAggregator>().PublishOnCurrentThread(new RouteCategoriesRefreshedMessage(categories.Reverse().ToList()));
                EngineHost.Frame();

                Assert.Equal(chosen, view.Controller.SelectedCategoryId);
                UnityEngine.Object.Destroy(view.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// The route list of the change-route screen: a category picked while a name search is on its
        /// way keeps the category's routes once the search's answer comes.
        /// </summary>
        [Fact]
        public void ACategoryPickedWhileANameSearchIsOnItsWayKeepsItsRoutes()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-routes-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("routes.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var list = UIRect.Create<RoutesListViewDesktop>(null, "RouteListView");
                var routes = list.Controller;
                // Category 1 holds three routes; the search for "Ridge" finds one route of category 2.
                routes.LoadRoutes(1);
                Assert.True(TestEngine.RunUntil(() => routes.RoutesCount == 3 && !IoC.Get<RouteManager>().IsCategoryExpired(1)));

                routes.SearchRoutes("Ridge");
                routes.LoadRoutes(1);
                TestEngine.Run((Task)typeof(RoutesListViewController).GetField("searchTask", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(routes));
                EngineHost.Frame();

                Assert.Equal(3, routes.RoutesCount);
                UnityEngine.Object.Destroy(list.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// The route list of a workout's route choice: Try again on its error view, once the routes
        /// are loaded with none to show, shows that there are none.
        /// </summary>
        [Fact]
        public void TryAgainOnTheWorkoutRouteListsErrorShowsThatThereAreNoRoutes()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-route-choice-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("route.choice@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var list = UIRect.Create<Sydenor.UI.Workout.SelectRoute.Routes.RoutesListView>(null, "routeListView");
                list.Size = new Vector2(1920, 1080);
                // The choice's category (36) holds no route of this server.
                list.Controller.LoadRoutes();
                Assert.True(TestEngine.RunUntil(() => list.FilterHeader.GetComponentInChildren<NoDataView>() != null && !IoC.Get<RouteManager>().IsCategoryExpired(36)));

                // A refresh that brings no list shows the error view.
                IoC.Get<IEventAggregator>().PublishOnCurrentThread(new RoutesInfoRefreshedMessage(36, null));
                list.ErrorView.GetButton().OnClick.Invoke();
                EngineHost.Frame();

                Assert.NotNull(list.FilterHeader.GetComponentInChildren<NoDataView>());
                UnityEngine.Object.Destroy(list.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A workout category picked on the workouts screen stays picked when the categories are
        /// refreshed, past the FTP tests tab the screen puts second.
        /// </summary>
        [Fact]
        public void APickedWorkoutCategoryStaysPickedWhenTheCategoriesAreRefreshed()
        {
            var server = new TestServer();
            try
            {
                server.StartProgram("program-workout-categories-test");
                TestEngine.Run(IoC.Get<ILoginManager>().SignUpAsync("categories.rider@example.com", "secret1", false));
                TestEngine.Run(IoC.Get<UserContainer>().MandatoryDataInit(CancellationToken.None));
                var screens = new GameObject("Screens", typeof(RectTransform)).AddComponent<ScreensController>();
                var workouts = UIRect.Create<SelectWorkoutScreenDesktop>(null, "SelectWorkoutScreenDesktop");
                screens.Push(workouts);
                var tabs = workouts.GetComponentsInChildren<TabBarView>().Single(bar => bar.name == "categoriesTabBarView");
                Assert.True(TestEngine.RunUntil(() => tabs.GetTabs().Count == 5));

                // My workouts, FTP tests, Endurance, Intervals, Training log: Intervals is picked.
                tabs.GetTabs()[3].OnClick.Invoke();
                var categories = IoC.Get<WorkoutManager>().GetCategories(out _);
                IoC.Get<IEventAggregator>().PublishOnCurrentThread(new WorkoutCategoriesRefreshedMessage(categories));

                Assert.Equal(3, tabs.SelectedIndex);
                UnityEngine.Object.Destroy(screens.gameObject);
                EngineHost.Frame();
            }
            finally
            {
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        /// <summary>
        /// A development build reads sydenor_debug.ini instead of sydenor.ini: the same servers of
        /// this machine, and the debug bar on.
        /// </summary>
        [Fact]
        public void TheDevelopmentBuildsSettingsNameTheSameServersAndShowTheDebugBar()
        {
            var streamingAssets = Path.Combine(TestEngine.RepositoryRoot, "src", "StreamingAssets");
            var release = new ConfigParser();
            release.ParseFile(Path.Combine(streamingAssets, "sydenor.ini"));
            var development = new ConfigParser();
            development.ParseFile(Path.Combine(streamingAssets, "sydenor_debug.ini"));

            foreach (var key in new[] { "ApiUrl", "ApiGatewayUrl", "TranslationDataUrl", "AppControlCompAppHubUrl", "CdnUrl", "GraphQLEndpoint", "SnowplowEndpoint", "GaUrl", "NtpServer" })
            {
                Assert.Equal(release.GetValue(key), development.GetValue(key));
            }
            Assert.True(development.GetBoolValue("ShowDebugBar"));
        }

        /// <summary>
        /// A development build (the build's debug flag set) whose settings list no feature flags
        /// takes the server's flags, as a release build does.
        /// </summary>
        [Fact]
        public void ADevelopmentBuildWithNoFlagsInItsSettingsTakesTheServersFlags()
        {
            var server = new TestServer();
            var wasDebug = BuildConfig.GetInstance().IsDebug;
            try
            {
                server.StartProgram("program-flags-test");
                Set(BuildConfig.GetInstance(), "isDebug", true);
                Assert.True(TestEngine.RunUntil(() => IoC.Get<FeatureManager>().HasFlag(FeatureFlag.SydenorVideoPlayerV2)));
            }
            finally
            {
                Set(BuildConfig.GetInstance(), "isDebug", wasDebug);
                TestEngine.Run(Task.Run(() => { server.Dispose(); return true; }));
            }
        }

        private static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
