/*
 * Builds and lays out a route card: a rounded background picture holding a profile strip with ride
 * progress, a vertical block of name, length and climb, estimated time and personal record, and a
 * video row with a download button, a no-video label and a progress bar. Awake attaches a
 * RouteDetailViewController, whose own Awake finds this view with GetComponent; that controller
 * then pushes route info, detail data, download status and progress into the UpdateView and
 * UpdateDownload methods here. Those methods change content and set NeedsLayoutChildren, and
 * LayoutChildren sizes and places everything from the card's Width and Height. Download button
 * clicks go back to the controller.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User;
using Sydenor.UI.Dashboard.Enums;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using HorizontalAlignment = PeldaRia.UI.HorizontalAlignment;

namespace Sydenor.UI.Common.Route
{
    [Obsolete("Use Dashboard/RouteDetail/RouteDetailView instead.")]
    public class RouteDetailRegularView : RouteDetailViewBase
    {
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string DistanceIconPath = "Images/Icons/icon-dist";
        private const string ClimbIconPath = "Images/Icons/icon-asc";
        private const string DownloadIconPath = "Images/Icons/b-icon-download";
        private const string StopWatchIconPath = "Images/Icons/icon-stopwatch";
        private const string PRIconPath = "Images/Icons/icon-pr";

        protected UICachedRawImageView backgroundImageView;
        protected RouteProfileRawImageView profileImageView;
        protected UIRect routeInfo;
        protected UIRect routeLengthClimb;
        protected UIRect routeVideo;
        protected UIProgressBar videoDownloadProgressBar;
        protected RouteSelectionType selectedRouteDuration;
        protected int[] recommendedRoutesIDs;
        protected UIImageLabel routePersonalRecordLabel;
        protected UIImageLabel estimatedRouteTimeLabel;

        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UIImageLabel routeClimbLabel;
        private UILabel noVideoLabel;
        private VerticalLayoutGroup layout;
        private HorizontalLayoutGroup routeLengthClimbLayout;
        /// <summary>
        /// Starts as Running so the first UpdateDownloadStatus call always updates, because Running
        /// is the only status that is never skipped when repeated.
        /// </summary>
        private RouteVideoDownloadStatus lastDownloadVideoStatus = RouteVideoDownloadStatus.Running;

        protected override void Awake()
        {
            base.Awake();

            Controller = gameObject.AddComponent<RouteDetailViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Every part below except the waiting indicator is parented to this background,
            // directly or through routeInfo and routeVideo; it is grayed to 75% and starts on the
            // placeholder texture.
            backgroundImageView = Create<UICachedRawImageView>(transform, "backgroundImageView");
            backgroundImageView.Color = new Color(0.75f, 0.75f, 0.75f);
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            backgroundImageView.SetCornerRadius(16.0f);
            backgroundImageView.MaskChildren = true;

            routeInfo = Create<UIRect>(backgroundImageView.transform, "routeInfo");
            routeInfo.Size = new Vector2(255.0f, 85.0f);
            // routeInfo's VerticalLayoutGroup stacks its children in creation order: name, the
            // length and climb row, estimated time, then personal record.
            layout = routeInfo.gameObject.AddComponent<VerticalLayoutGroup>();

            routeNameLabel = LabelFactory.Create(routeInfo.transform, 25);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.EnableAutoSizing = true;
            routeNameLabel.FontSizeMin = 14.0f;
            routeNameLabel.Color = Colors.White;
            routeNameLabel.Alignment = TextAnchor.MiddleLeft;
            routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            // The background is transparent so only the profile picture shows; its size and place
            // are set in LayoutChildren.
            profileImageView = Create<RouteProfileRawImageView>(backgroundImageView.transform, "profileImageView");
            profileImageView.BackgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            profileImageView.SetCornerRadius(16.0f);
            profileImageView.MaskChildren = true;

            routeLengthClimb = Create<UIRect>(routeInfo.transform, "routeLengthClimb");
            routeLengthClimbLayout = routeLengthClimb.AddComponent<HorizontalLayoutGroup>();

            routeLengthLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(DistanceIconPath));
            routeLengthLabel.name = "routeLengthLabel";
            routeLengthLabel.Label.Color = Colors.LightGray;
            routeLengthLabel.Label.Alignment = TextAnchor.MiddleLeft;
            // Both row icons are drawn at half their native size and are tinted light gray near
            // the end of Initialize.
            routeLengthLabel.Image.Size = routeLengthLabel.Image.NativeSize / 2.0f;

            routeClimbLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(ClimbIconPath));
            routeClimbLabel.name = "routeClimbLabel";
            routeClimbLabel.Label.Color = Colors.LightGray;
            routeClimbLabel.Label.Alignment = TextAnchor.MiddleLeft;
            routeClimbLabel.Image.Size = routeClimbLabel.Image.NativeSize / 2.0f;

            routeVideo = Create<UIRect>(backgroundImageView.transform, "routeVideo");
            routeVideo.Size = new Vector2(245.0f, 44.0f);

            // 35 / 4 = 8.75 is the same as CreateButton's default icon height; the empty label is
            // replaced by UpdateDownloadStatus.
            DownloadButton = CreateButton("DownloadButton", routeVideo.transform, "", DownloadIconPath, OnDownloadButtonClicked, 35.0f / 4);

            estimatedRouteTimeLabel = ImageLabelFactory.Create(routeInfo.transform, Resources.Load<Sprite>(StopWatchIconPath));
            estimatedRouteTimeLabel.Label.Color = Colors.LightGray;
            // 64 / 4 gives a 16 by 16 icon.
            estimatedRouteTimeLabel.Image.Size = new Vector2(64.0f / 4, 64.0f / 4);
			estimatedRouteTimeLabel.Image.Color = Colors.LightGray;
			estimatedRouteTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;

            routePersonalRecordLabel = ImageLabelFactory.Create(routeInfo.transform, Resources.Load<Sprite>(PRIconPath), null, 19);
            routePersonalRecordLabel.name = "routePersonalRecordLabel";
            routePersonalRecordLabel.Image.Size = routePersonalRecordLabel.Image.NativeSize / 2.0f;
            routePersonalRecordLabel.Label.Color = Colors.White;
            routePersonalRecordLabel.HorizontalAlignment = HorizontalAlignment.Left;

            noVideoLabel = LabelFactory.Create(routeVideo.transform,19);
            noVideoLabel.name = "noVideoLabel";
            noVideoLabel.Color = Colors.White;
            // The text is fixed; UpdateView shows this label only for routes without video.
            noVideoLabel.Text = I18n.Dashboard.Get("routeDetailNoVideoLabel");

            videoDownloadProgressBar = Create<UIProgressBar>(backgroundImageView.transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.Height = 10.0f;
            videoDownloadProgressBar.BackgroundColor = Colors.White20;
            videoDownloadProgressBar.FillView.BackgroundColor = Colors.Blue;
            // Starts hidden; UpdateDownloadStatus later sets Active only while the status is
            // Running, and UpdateDownloadProgress sets its fill.
            videoDownloadProgressBar.Hidden = true;

            routeClimbLabel.Image.Color = Colors.LightGray;
            routeLengthLabel.Image.Color = Colors.LightGray;
            // The waiting indicator is created on the view itself, not under the background, and
            // is given the background with SetTarget.
            waitingIndicator = Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(backgroundImageView);
        }

		public override void UpdateView(RouteInfoData route, UnitSystem unitSystem)
		{
			// Without a screen URL the placeholder texture is loaded again, so the previous
			// route's picture is not left in place.
			if (route.VideoScreen != null)
			{
				backgroundImageView.Url = route.VideoScreen;
			}
			else
			{
				backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
			}

			profileImageView.Url = route.Profile;
			// The controller's route progress is clamped to 0..1 by the profile view's Progress
			// setter.
			profileImageView.Progress = Controller.GetRouteProgress(route);

			routeNameLabel.Text = route.Name;

			if (!routeLengthLabel.IsDestroyed())
			{
				routeLengthLabel.Text = route.Length.FormatDistance(unitSystem);
				routeLengthLabel.TrimSize();
			}

			if (!routeClimbLabel.IsDestroyed())
			{
				routeClimbLabel.Text = route.Upclimb.FormatClimb(unitSystem);
				routeClimbLabel.TrimSize();
			}

            // The download and watch buttons show only for routes with video, and the no-video
            // label only for routes without; the watch button is left alone when none was created.
            DownloadButton.Active = route.HasVideo;
            if(WatchButton != null){
                WatchButton.Active = route.HasVideo;
            }

            noVideoLabel.Active = !route.HasVideo;

            // The time label is turned on here; the RouteDetailData overload may then turn it off
            // again when a personal record exists.
            estimatedRouteTimeLabel.Label.Text = TimeFormatter.Format(route.EstimatedTime, TimeFormat.Style1);
            estimatedRouteTimeLabel.TrimSize();
			estimatedRouteTimeLabel.Active = true;
			NeedsLayoutChildren = true;
		}

        public override void UpdateView(RouteDetailData route, UnitSystem unitSystem)
        {
            // Null clears the time and record labels while new detail data is loading. The
            // controller passes null when another route is set.
            if (route == null)
            {
                estimatedRouteTimeLabel.Active = false;
                routePersonalRecordLabel.Active = false;

                return;
            }

            // Info is applied first; its activation of the time label is then overridden by the
            // two Active lines below.
            UpdateView(route.RouteInfo, unitSystem);

            routePersonalRecordLabel.Text = TimeFormatter.Format(route.UserRecord.TotalSeconds, TimeFormat.Style1);
            routePersonalRecordLabel.TrimSize();

            // Exactly one of the two shows for zero or positive times: 0 s keeps the estimate,
            // while 1520 s shows the record as formatted time; a negative time would hide both.
            estimatedRouteTimeLabel.Active = route.UserRecord.TotalSeconds == 0.0;
            routePersonalRecordLabel.Active = route.UserRecord.TotalSeconds > 0.0;
            NeedsLayoutChildren = true;
        }

        public override void RefreshView()
        {
            // Needs the controller to hold a route already, since InfoData returns its stored
            // routeInfo; only the profile picture and progress are refreshed, not the labels.
            RouteInfoData route = Controller.InfoData();

            profileImageView.Url = route.Profile;
            profileImageView.Progress = Controller.GetRouteProgress(route);
        }

        public override void UpdateDownloadStatus(RouteVideoDownloadStatus status)
        {
            // Repeated statuses are skipped except Running, whose text shows changing byte counts:
            // Paused then Paused returns on the second call, while Running then Running rebuilds
            // the text both times.
            if (lastDownloadVideoStatus == status && lastDownloadVideoStatus != RouteVideoDownloadStatus.Running)
            {
                return;
            }

            DownloadButton.Text = GetDownloadStatusString(status);
            videoDownloadProgressBar.Active = status == RouteVideoDownloadStatus.Running;
            // The button is refitted to the new text, then the watch button is moved to stay
            // beside it.
            DownloadButton.SetPreferredWidth();
            lastDownloadVideoStatus = status;
            UpdateWatchButtonLayout();
        }

        public override void UpdateDownloadProgress(float value)
        {
            // Called by the controller on each 0.2 s poll, whatever the status; the bar is only
            // active while the status is Running.
            videoDownloadProgressBar.Value = value;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // routeInfo's stack keeps each child's own height, which is why the name label and the
            // length row get fixed heights below.
            layout.childControlHeight = false;
            layout.spacing = 10.0f;

            routeLengthClimbLayout.childForceExpandWidth = false;
            routeLengthClimbLayout.childControlWidth = false;
            routeLengthClimbLayout.spacing = 24.0f;

            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            profileImageView.Width = Width;
            // The profile spans the full width and half the height, e.g. a 300-high card gives a
            // 150-high strip.
            profileImageView.Height = Height / 2.0f;
            profileImageView.Layout(0.0f, 1.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f);

            videoDownloadProgressBar.Width = Width;
            videoDownloadProgressBar.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0.0f, 0.0f, 0.0f, 0.0f);

            noVideoLabel.TrimSize();
            noVideoLabel.Layout(0.0f, 0.5f, 0.0f, 0.5f, 0.0f, 0.0f, 0.0f, 0.0f);

            routeInfo.Layout(0.0f, 0.0f, 0.0f, 0.0f, 23.0f, 40.0f, 0.0f, 0.0f);
            // 46 is twice the 23 passed to Layout for routeInfo, e.g. a 400-wide card gives a
            // 354-wide block.
            routeInfo.Width = Width - 46.0f;

            routeVideo.Layout(0.0f, 1.0f, 0.0f, 1.0f, 23.0f, 0.0f, 0.0f, 18.0f);
            // Runs after routeVideo is placed so the watch button follows the download button's
            // current right edge.
            UpdateWatchButtonLayout();

            routeNameLabel.Height = 31.0f;

            if (routeLengthClimb != null)
            {
                routeLengthClimb.Height = 15.0f;
            }

            if (routeLengthLabel != null)
            {
                routeLengthLabel.TrimSize();
            }

            if (routeClimbLabel != null)
            {
                routeClimbLabel.TrimSize();
            }
        }

        /// <summary>
        /// Moves the watch button 12 units right of the download button; this class does not create
        /// a watch button, so it only moves when one was assigned.
        /// </summary>
        private void UpdateWatchButtonLayout(){
            if(WatchButton != null){
                WatchButton.Left = DownloadButton.Right + 12;
            }
        }

        private void OnDownloadButtonClicked()
        {
            // The controller's current status decides: None starts a download through the quality
            // screen, Paused resumes, and any other status, including Running and Done, opens the
            // video manager.
            switch (Controller.GetVideoDownloadStatus())
            {
                case RouteVideoDownloadStatus.None:
                    Controller.DownloadVideo();
                    break;

                case RouteVideoDownloadStatus.Paused:
                    Controller.ResumeVideoDownload();
                    break;

                default:
                    Controller.ShowVideoManager();
                    break;
            }
        }

        private string GetDownloadStatusString(RouteVideoDownloadStatus status)
        {
            // Running shows the downloaded and total size from the controller; the other listed
            // statuses map to localized text, and a status not listed returns null.
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return I18n.Dashboard.Get("downloadVideo");

                case RouteVideoDownloadStatus.Running:
                    return FormatDownloadProgress(Controller.GetVideoDownloadProgress());

                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");

                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");

                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");

                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");

                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");

                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");

                default:
                    return null;
            }
        }
    }
}
