/*
 * Dashboard tile page for a single workout: its name, its formatted duration, a small workout plot
 * along the bottom and a background taken from the recommended route's video screen.
 * WorkoutPageViewController holds the data, resolves the background through RouteManager, updates
 * it when a RouteDetailRefreshedMessage for the same route comes in, and opens the workout detail
 * screen. Set stores the data, fills the labels, requests the background and marks layout dirty,
 * so the next LayoutChildren regenerates the plot at the current width.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.WorkoutDetail;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Formatters;
using System;

namespace Sydenor.UI.Dashboard.Workout
{
    public class WorkoutPageView : ActionTilePageDetailView
    {
        const string DurationIconPath = "Images/Icons/icon-stopwatch";

        /// <summary>
        /// Gap between stacked labels, also used by TrainingPlanWorkoutPageView.
        /// </summary>
        protected const float VerticalSpace = 8;

        float maxMainTitleHeight;
        protected UIImageLabel DurationLabel;
        WorkoutPlotSmall plot;

        WorkoutPageViewController controller;
        public WorkoutData Data => controller.Data;

        protected override void Awake()
        {
            base.Awake();

            // The controller's Awake finds this view with GetComponent, which works because both
            // sit on the same game object.
            controller = gameObject.AddComponent<WorkoutPageViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ActionButton.Text = I18n.Dashboard.Get("workoutTileGoToWorkout");
            ActionButton.SetPreferredWidth();
            ActionButton.OnClick.AddListener(controller.ShowWorkoutDetailScreen);
            ActionButton.Active = true;

            DurationLabel = AddStat(DurationIconPath, 17);

            plot = UIRect.Create<WorkoutPlotSmall>(transform, nameof(plot));
            plot.Height = 36;
            // The background is moved to first sibling after the plot, so it ends up before it and
            // is drawn behind it.
            plot.SetAsFirstSibling();

            BackgroundImageView.SetAsFirstSibling();

            // The title's starting height after base initialization becomes the cap used by
            // LayoutChildren.
            maxMainTitleHeight = MainTitleLabel.Height;

            // Hidden by default; subclasses that use the small title switch it back on.
            SmallTitleLabel.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            plot.Width = Width;
            // The plot is regenerated on every layout pass at the new width, then pinned to the
            // bottom edge.
            GeneratePlot();
            plot.Bottom = Height;

            MainTitleLabel.Height = Math.Min(maxMainTitleHeight, MainTitleLabel.GetTrimmedSize(MainTitleLabel.Width).y);
            // Centres title plus duration: Height 230, title 40 and duration 20 give a title top
            // of (230-68)/2 = 81 and a duration top of 129.
            MainTitleLabel.Top = (Height - (MainTitleLabel.Height + DurationLabel.Height + VerticalSpace)) * .5f;
            DurationLabel.Top    = MainTitleLabel.Bottom + VerticalSpace;
        }

        public void Set(WorkoutData workoutData)
        {
            controller.Set(workoutData);

            MainTitleLabel.Text = workoutData.Name;
            DurationLabel.Text = TimeFormatter.Format(workoutData.Duration, TimeFormat.Style1);
            DurationLabel.TrimSize();
            InitBackgroundImage();

            // Requests a layout pass so the plot and title height are rebuilt for the new workout.
            NeedsLayoutChildren = true;
        }

        protected virtual void InitBackgroundImage()
        {
            controller.InitBackgroundImage();
        }

        public void SetBackgroundImage(string url)
        {
            BackgroundImageView.Url = url;
        }

        void GeneratePlot()
        {
            if (controller.Data == null)
            {
                return;
            }

            // Sizes are truncated to whole units; before the first layout either may be 0, and
            // then no plot is generated.
            int w = (int)Width;
            int h = (int)plot.Height;
            if (w > 0 && h > 0)
            {
                plot.Generate(controller.Data, w, h);
            }
        }
    }

    public class WorkoutPageViewController : ViewController, IHandle<RouteDetailRefreshedMessage>
    {
        RouteManager routeManager;
        WorkoutPageView view;

        public WorkoutData Data { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // RouteManager is resolved from the Caliburn.Micro IoC container.
            routeManager = IoC.Get<RouteManager>();
            view         = GetComponent<WorkoutPageView>();
        }

        public void Set(WorkoutData data)
        {
            Data = data;
        }

        public void InitBackgroundImage()
        {
            if (Data == null)
            {
                return;
            }

            // The route detail may not be available yet; then the background stays unchanged until
            // a refresh message for that route arrives.
            var routeDetail = routeManager.GetRouteDetail(Data.RecommendedRouteId);
            if (routeDetail == null)
            {
                return;
            }

            view.SetBackgroundImage(routeDetail.RouteInfo.VideoScreen);
        }

        public void ShowWorkoutDetailScreen()
        {
            if (Data == null)
            {
                return;
            }

            var workoutDetailScreen = UIScreen.CreateScreen<WorkoutDetailScreenBase, WorkoutDetailScreenDesktop,
                                                            WorkoutDetailScreenMobile, WorkoutDetailScreenDesktop>();
            workoutDetailScreen.Controller.Set(Data, -1, default(int?), default(TrainingPlanState?));

            GetComponentInParent<ScreensController>().Push(workoutDetailScreen);
        }

        /// <summary>
        /// Falls back to 0 when no workout is set.
        /// </summary>
        int RouteId => Data?.RecommendedRouteId ?? 0;

        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            // Ignores messages once this component is destroyed, null messages, and refreshes for
            // any route other than the current workout's.
            if (IsDestroyed || message == null || message.RouteId != RouteId)
            {
                return;
            }

            view.SetBackgroundImage(message.RouteDetail?.RouteInfo?.VideoScreen);
        }
    }
}
