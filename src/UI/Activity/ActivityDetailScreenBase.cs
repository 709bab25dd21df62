using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Activity.Career;
using Sydenor.UI.Activity.LiveSegments;
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Forms the shared activity summary screen. Subclasses supply the title, info, route, zones,
    /// rating and career views through the abstract factory methods, while this class adds the
    /// controller, the scroll view and a hidden live-segments view. Initialize creates the scroll
    /// view before calling the factories, so each factory can parent its view under
    /// ScrollViewTransform. The Set methods pass caller data straight to the matching child views.
    /// LayoutChildren sizes the scroll content and stacks the panels, and it reveals live segments
    /// only when they have something to show.
    /// </summary>
    public abstract class ActivityDetailScreenBase : BaseScreen
    {
        public ActivityDetailScreenController Controller { get; private set; }

        protected UIScrollView contentScrollView;

        protected ActivityInfoViewBase activityInfo;
        protected TitleViewBase title;
        protected ActivityZonesViewBase activityZones;
        protected ActivityRouteViewBase routeView;
        protected ActivityRatingViewBase ratingView;
        protected MultiLapResultViewBase multiLapResultView;
        protected ActivityCareerViewBase careerView;
        protected ActivityLiveSegmentsView liveSegmentsView;
        protected UIView resultView;

        protected abstract TitleViewBase CreateTitleView();
        protected abstract ActivityInfoViewBase CreateActivityInfoView();
        protected abstract ActivityRouteViewBase CreateRouteView();
        protected abstract ActivityZonesViewBase CreateZonesView();
        protected abstract ActivityRatingViewBase CreateRatingView();
        protected abstract ActivityCareerViewBase CreateCareerView();

        protected UnityEngine.Transform ScrollViewTransform => contentScrollView.Content.transform;

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake so the controller is there when SetRouteDetail asks it for route
            // progress.
            Controller = AddComponent<ActivityDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            // Scrolling starts off in both directions and the vertical scroll bar is removed;
            // LayoutChildren turns vertical scrolling on once live segments are shown.
            contentScrollView.Horizontal = false;
            contentScrollView.Vertical = false;
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            title = CreateTitleView();
            // The title's close button closes this screen.
            title.CloseButtonAction = Close;

            activityInfo = CreateActivityInfoView();

            activityZones = CreateZonesView();

            routeView = CreateRouteView();

            ratingView = CreateRatingView();

            careerView = CreateCareerView();

            // Not supplied by a subclass. It stays hidden until LayoutChildren finds segments to
            // show, and ParentScreen gives it a reference back to this screen.
            liveSegmentsView = Create<ActivityLiveSegmentsView>(ScrollViewTransform);
            liveSegmentsView.Hidden = true;
            liveSegmentsView.ParentScreen = this;

            CloseOnEscape = true;
            KeepActive = true;
        }

        public abstract void SetUploadState(ActivityUploadState state, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction);

        public virtual void SetCareer(int ridePoints, int bonusPoints, int coins)
        {
            careerView.Set(ridePoints, bonusPoints, coins);
        }

        public void SetActivityInfoCycling(DateTime startTimeUtc, double difficulty, double tss, double intensity, double averageHr, double averageCadence, double averagePower, double averageSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            activityInfo.Set(startTimeUtc, difficulty, tss, intensity, averageHr, averageCadence, averagePower, averageSpeed, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
        }

        public void SetTitle(string countryCode, string activityName)
        {
            //Title
            title.SetTitle(activityName);

            //Icon
            Sprite titleFlagSprite = CountryFlagImage.CreateSprite(countryCode);
            title.SetTitleIcon(titleFlagSprite, new Vector2(40, 27));
        }

        public virtual void SetRouteDetail(RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
        {
            // Waiting indicators are cleared before the null check, so a missing route still ends
            // the loading state of both panels, which are then left without data.
            ratingView.SetWaitingIndicator(false);
            routeView.SetWaitingIndicator(false);

            //Route
            if (route == null)
            {
                return;
            }

            var routeInfo = route.RouteInfo;

            // Takes the highest Quality value among the route's videos, for example 1080 for
            // videos of 720 and 1080; routes without video pass 0.
            int videoResolution = routeInfo.HasVideo ? routeInfo.Videos.Max(v => v.Quality) : 0;

            //Route
            float progress = Controller.GetRouteProgress(routeInfo);
            routeView.Set(routeInfo.Rating, routeInfo.Length, routeInfo.AvgSlope, routeInfo.MaxSlope, route.Record.TotalSeconds, routeInfo.IsFavourite, videoResolution, unitSystem, routeInfo.VideoScreen, routeInfo.Profile, progress, favouriteAction, routeInfo.Id == 93394);
        }

        public virtual void SetRatingView (Action<int> ratingChangedAction)
        {
            ratingView.Set(ratingChangedAction);
        }

        public virtual void SetMultiLapResult(MultiLapResultData resultData)
        {
            // Only acts when resultView holds a multi-lap result view; for any other view, or
            // none, the data is dropped.
            if(resultView is MultiLapResultViewBase multiLapResultViewBase)
            {
                multiLapResultViewBase.Set(resultData.BestLapTime, resultData.AverageLapTime);
                NeedsLayoutChildren = true;
            }
        }
        /// <summary>
        /// The title argument here is the text passed to the power-savings view, and it hides the
        /// title field inside this method.
        /// </summary>
        public virtual void SetPowerSavingsResult(PowerSavingsResultData resultData, string title)
        {
            if (resultView is PowerSavingsResultViewBase powerSavingsResultViewBase)
            {
                powerSavingsResultViewBase.Set(title, resultData.AveragePower, resultData.TotalPowerSavings);
                NeedsLayoutChildren = true;
            }
        }

        public virtual void SetLiveSegments(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute, UnitSystem unitSystem, Action showConnectedApps)
        {
            liveSegmentsView.SetData(liveSegmentsResults, segmentsOnRoute, unitSystem, showConnectedApps);
        }

        /// <summary>
        /// Heart-rate lists are optional and are passed on as null when omitted.
        /// </summary>
        public void SetZones(List<double> powerZonesTime, List<double> powerZonesPercent, List<double> hrZonesTime = null, List<double> hrZonesPercent = null)
        {
            activityZones.AddZoneValues(powerZonesTime, powerZonesPercent, hrZonesTime, hrZonesPercent);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            contentScrollView.Size = new Vector2(Width, Height);
            contentScrollView.Content.Width = Width;
            // Content height is the screen height plus the live-segments height plus 80, for
            // example 1080 + 400 + 80 = 1560, so the extra part can be scrolled into view once
            // vertical scrolling is on.
            contentScrollView.Content.Height = Height + liveSegmentsView.Height + 80;

            title.Width = Width;
            title.CenterX = Width / 2.0f;

            activityInfo.Layout(0.5f, 0.0f, 1.0f, 0f, 0, 0, 20, 0f);
            // The info panel sits directly under the title. The route panel then goes 20 to its
            // right at the same top, and the career panel 20 below the route.
            activityInfo.Top = title.Bottom;

            routeView.Left = activityInfo.Right + 20;
            routeView.Top = activityInfo.Top;

            careerView.Left = routeView.Left;
            careerView.Top = routeView.Bottom + 20;

            // Nothing here hides the view or turns scrolling off again, so once shown, live
            // segments stay visible on later layouts.
            if(liveSegmentsView.HasSegmentsToShow)
            {
                contentScrollView.Vertical = true;
                liveSegmentsView.Hidden = false;
            }
        }
    }
}
