/*
 * Shows one route's details on a dashboard tile page: name, background picture, elevation profile,
 * distance, climb and estimated-time stats, a video download button with a radial progress ring
 * and, where it is created, a button to watch online riders. UpdateData pushes a RouteInfoData
 * into the attached RouteDetailViewController and refreshes every label, then asks listeners for a
 * rider count, which comes back through SetRiderCount. Download state arrives through
 * OnDownloadUpdate, which swaps the button's icon and text and drives the progress ring.
 * Navigation and SetSurrounding wire whichever buttons are visible into directional UI navigation.
 */
using System;
using Sydenor.ABTesting.Variations;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Configurations;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class RouteDetailView : TilePageDetailView
    {
        /// <summary>
        /// Resource paths passed to Resources.Load&lt;Sprite&gt;; the download button's icon
        /// switches among several of these as the download status changes.
        /// </summary>
        const string DistanceIconPath = "Images/Icons/icon-dist";
        const string ClimbIconPath =  "Images/Icons/icon-asc";
        const string StopWatchIconPath = "Images/Icons/icon-stopwatch";
        const string EyeIconPath = "Images/Icons/icon-eye";
        const string DownloadIconPath = "Images/Icons/b-icon-download";
        const string DoneIconPath = "Images/Icons/Downloaded";
        const string PauseIconPath = "Images/Icons/Pause";
        const string FailedIconPath = "Images/Icons/Alert-octagon";
        const string CancelIconPath = "Images/Icons/Close-circle";
        const string ProgressOutlineIconPath = "Images/Icons/DownloadProgressOutline";
        const string ProgressFillIconPath = "Images/Icons/DownloadProgressFill";


        /// <summary>
        /// Reads through to the controller, which holds the route last passed to UpdateData.
        /// </summary>
        public RouteInfoData RouteInfo => controller.RouteInfo;

        protected UIRadialProgressBar videoDownloadProgressBar;
        public DialogsView DialogsView { get; set; }

        /// <summary>
        /// Raised with the current route's Id when the watch button is clicked.
        /// </summary>
        public UnityEvent<int> WatchButtonClicked = new UnityEvent<int>();
        /// <summary>
        /// Invoked at the end of UpdateData so a listener can fetch the rider count for the new
        /// route and feed it back through SetRiderCount.
        /// </summary>
        public Action NeedsRidersCountRefresh;
        /// <summary>
        /// Right edge, in layout units, beyond which the watch button's counted label is replaced
        /// by a shorter one.
        /// </summary>
        protected const int OverflowThreshold = 200;

        UIImageLabel lenghtLabel;
        UIImageLabel climbLabel;
        UIImageLabel durationLabel;
        UIButton downloadButton;
        UIButton watchButton;

        RouteProfileRawImageView profileImageView;
        RouteDetailViewController controller;

        protected override void Awake()
        {
            base.Awake();
            // Initialize binds controller.OnDownloadButtonClicked and a lambda that reads
            // controller.RouteInfo, so the controller has to be attached before then.
            controller = AddComponent<RouteDetailViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            lenghtLabel = AddStat(DistanceIconPath, 12f);
            climbLabel = AddStat(ClimbIconPath, 11.5f);
            durationLabel = AddStat(StopWatchIconPath, 14f);
            downloadButton = CreateButton("downloadButton", transform, I18n.Dashboard.Get("downloadVideo"), DownloadIconPath, controller.OnDownloadButtonClicked, 16f);
            // Stays hidden until UpdateData shows it for a route that has a video; LayoutChildren
            // and GetNodes both key off this flag.
            downloadButton.Active = false;
            downloadButton.AddComponent<ButtonVariation>();

            // The ring is a child of the download button and is sized and placed over the button's
            // icon in LayoutChildren; it is shown only while a download is running.
            videoDownloadProgressBar = Create<UIRadialProgressBar>(downloadButton.transform, "videoDownloadProgressBar");
            videoDownloadProgressBar.SetGraphics(Resources.Load<Sprite>(ProgressFillIconPath), null, Colors.White, Colors.White);
            videoDownloadProgressBar.Hidden = true;

            // Not supported on mobile.
            if (UIScreenUtil.Platform() != PlatformType.Mobile && !BuildConfig.GetInstance().IsLorvavoApp)
            {
                watchButton = CreateButton("watchButton", transform, I18n.Dashboard.Get("watchOnlineRiders"), EyeIconPath, () => WatchButtonClicked.Invoke(controller.RouteInfo.Id), 8.75f);
                watchButton.Active = false;
                watchButton.AddComponent<ButtonVariation>();
            }

            // Parented to the background image, so its size and position are set in the
            // background's space.
            profileImageView = Create<RouteProfileRawImageView>(BackgroundImageView.transform, "profileImageView");
        }

        protected override void StatsLayout(float bottom)
        {
            // Uses a fixed bottom of Height - 83 rather than the passed value, which keeps the
            // stats above the button row, whose bottom sits at Height - 43.
            base.StatsLayout(Height - 83);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Buttons are positioned only when the route has a video; the watch button sits 12
            // units right of the download button on the same bottom line, so it is not placed
            // while the download button is hidden.
            if (downloadButton.Active)
            {
                downloadButton.Left = 60;
                downloadButton.Bottom = Height - 43;

                // Matches the ring to the icon's size and top-right corner so it draws exactly
                // over the icon.
                videoDownloadProgressBar.Size = downloadButton.Image.Size;
                videoDownloadProgressBar.Top = downloadButton.Image.Top;
                videoDownloadProgressBar.Right = downloadButton.Image.Right;

                if (watchButton != null)
                {
                    watchButton.Left = downloadButton.Right + 12;
                    watchButton.Bottom = downloadButton.Bottom;
                }
            }

            profileImageView.Width = Width;
            // The profile covers the lower half of the background image.
            profileImageView.Height = BackgroundImageView.Height / 2;
            profileImageView.Bottom = BackgroundImageView.Height;

            MainTitleLabel.Top = 61f;
        }

        public override void SetInteractable(bool value)
        {
            base.SetInteractable(value);
            if (watchButton != null)
                watchButton.Interactable = downloadButton.Interactable = value;
        }

        public void UpdateData(RouteInfoData info)
        {
            // Set first because SetRouteProfile, SetRiderCount and the watch button's click all
            // read the route back from the controller.
            controller.RouteInfo = info;
            MainTitleLabel.Text = info.Name;
            // Requests a larger variant of the screenshot by replacing the size part of the file
            // name; a null VideoScreen passes null through.
            SetBackgroundImageUrl(info.VideoScreen?.Replace("thumbnail_313x147.png", "thumbnail_645x300.png"), true);
            // Length and climb are formatted in the controller's unit system; TrimSize after each
            // text change fits the label to its new text.
            lenghtLabel.Text = Units.FormatDistance(info.Length, controller.UnitSystem);
            lenghtLabel.TrimSize();
            climbLabel.Text = Units.FormatDistance(info.Upclimb, controller.UnitSystem);
            climbLabel.TrimSize();
            durationLabel.Text = TimeFormatter.Format(info.EstimatedTime, TimeFormat.Style1);
            durationLabel.TrimSize();
            // Showing or hiding the button changes the layout, which is why NeedsLayoutChildren is
            // set below.
            downloadButton.Active = info.HasVideo;
            SetRouteProfile(info);
            NeedsLayoutChildren = true;
            NeedsRidersCountRefresh?.Invoke();
        }

        public void RefreshRidersCount()
        {
            controller.RefreshRidersCount();
        }

        public void SetRiderCount(int count)
        {
            // Only a route with video shows a watch button; for any other route the count is
            // ignored.
            if (controller.RouteInfo.HasVideo && watchButton != null)
            {
                // The set of focusable buttons changes only when the button's visibility flips, so
                // navigation is rebuilt only then and not on every count update.
                if (watchButton.Active != count > 0)
                {
                    NeedsNavigationUpdate?.Invoke();
                }

                watchButton.Active = count > 0;
                // The label is first sized to the counted text; if its right edge then passes
                // OverflowThreshold, say ending at 230 for a long translation, the shorter
                // fallback text replaces it before the button width is recomputed.
                watchButton.Text = I18n.Dashboard.Get("watchNOnlineRiders", count);
                watchButton.Label.TrimWidth();

                if (watchButton.Label.Right > OverflowThreshold)
                {
                    watchButton.Text = I18n.Dashboard.Get("watchButton");
                }

                watchButton.SetPreferredWidth();
            }
        }

        public void OnDownloadUpdate(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress, bool statusChanged)
        {
            // Icon and fixed text change only on a status transition, while the progress values
            // below update on every call.
            if (statusChanged) SetDownloadButtonVisual(status);

            if (status == RouteVideoDownloadStatus.Running)
            {
                // A missing progress is treated as RouteVideoDownloadProgress.None so the
                // formatting below has an object to read.
                progress ??= RouteVideoDownloadProgress.None;

                if (statusChanged)
                {
                    // On entering Running, the button width is computed once from the total size
                    // shown on both sides, the text the label has when the download finishes, and
                    // is not recomputed while bytes arrive.
                    downloadButton.Text = Units.FormatMemory(progress.TotalBytes) + " / " + Units.FormatMemory(progress.TotalBytes);
                    downloadButton.SetPreferredWidth();
                    NeedsLayoutChildren = true;
                }
                downloadButton.Label.Text = FormatDownloadProgress(progress);
                // The ring's fill follows progress.Value, cast to float.
                videoDownloadProgressBar.Value = (float)progress.Value;
            }
            else
            {
                if (statusChanged)
                {
                    downloadButton.SetPreferredWidth();
                    NeedsLayoutChildren = true;
                }
            }

            // The ring is visible only while the status is Running, whichever status arrived.
            videoDownloadProgressBar.Active = status == RouteVideoDownloadStatus.Running;
        }

        // Helpers
        static UIButton CreateButton(string name, Transform transform, string label, string iconPath, UnityAction action, float iconHeight)
        {
            // Builds a small, round, white button and sets its icon height. MinWidth is zeroed so
            // SetPreferredWidth can shrink the button to fit its label and icon, and the action is
            // attached as a click listener.
            var button = ButtonFactory.CreateWhite25(transform, label, Resources.Load<Sprite>(iconPath), ButtonSize.Small, ButtonStyle.Round);
            button.Image.Height = iconHeight;
            button.name = name;
            button.MinWidth = 0f;
            button.SetPreferredWidth();
            button.OnClick.AddListener(action);

            return button;
        }

        void SetDownloadButtonVisual(RouteVideoDownloadStatus status)
        {
            // A status not listed leaves the button unchanged. Running changes only the icon,
            // because OnDownloadUpdate writes the byte counts into the label.
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    downloadButton.Label.Text = I18n.Dashboard.Get("downloadVideo");
                    downloadButton.Icon = Resources.Load<Sprite>(DownloadIconPath);
                    return;
                case RouteVideoDownloadStatus.Running:
                    downloadButton.Icon = Resources.Load<Sprite>(ProgressOutlineIconPath);
                    return;
                case RouteVideoDownloadStatus.Pausing:
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerPausing");
                    downloadButton.Icon = Resources.Load<Sprite>(PauseIconPath);
                    return;
                case RouteVideoDownloadStatus.Paused:
                    // Paused shows the last known byte counts, fetched from the controller, after
                    // the paused text, as in "Paused" followed by downloaded / total.
                    var progress = controller.GetVideoDownloadProgress();
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerPaused") + " " + FormatDownloadProgress(progress);
                    downloadButton.Icon = Resources.Load<Sprite>(PauseIconPath);
                    return;
                case RouteVideoDownloadStatus.Cancelling:
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerCancelling");
                    downloadButton.Icon = Resources.Load<Sprite>(CancelIconPath);
                    return;
                case RouteVideoDownloadStatus.Cancelled:
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerCancelled");
                    downloadButton.Icon = Resources.Load<Sprite>(CancelIconPath);
                    return;
                case RouteVideoDownloadStatus.Failed:
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerFailed");
                    downloadButton.Icon = Resources.Load<Sprite>(FailedIconPath);
                    return;
                case RouteVideoDownloadStatus.Done:
                    downloadButton.Label.Text = I18n.Other.Get("videoManagerDownloaded");
                    downloadButton.Icon = Resources.Load<Sprite>(DoneIconPath);
                    return;
            }
        }

        static string FormatDownloadProgress(RouteVideoDownloadProgress progress)
        {
            // Formats as downloaded / total, both through Units.FormatMemory.
            return Units.FormatMemory(progress.DownloadedBytes) + " / " + Units.FormatMemory(progress.TotalBytes);
        }

        private void SetRouteProfile(RouteInfoData route)
        {
            // A null route leaves the previous profile in place.
            if (route == null)
            {
                return;
            }
            // Swaps the size part of the file name to load a wider profile image, then marks how
            // far along the route the profile goes, using the controller's progress for that route
            // Id.
            profileImageView.Url =  route.Profile.Replace("profile_313x147_transparent.png", "profile_645x150_transparent.png");
            profileImageView.Progress = controller.GetRouteProgress(route.Id);
        }

        (Node, Node) GetNodes(UINavigation navigation)
        {
            // A button becomes a navigation node only while it is active; a missing or hidden
            // button yields null.
            var downloadNode = downloadButton.Active ? navigation.Add(downloadButton.ButtonComponent) : null;
            var liveNode = watchButton != null && watchButton.Active ? navigation.Add(watchButton.ButtonComponent) : null;
            return (downloadNode, liveNode);
        }

        public override Node.NavBox Navigation(UINavigation navigation)
        {
            var (download, live) = GetNodes(navigation);

            // With neither button available, the tile falls back to the base navigation box.
            if (!download && !live)
                return base.Navigation(navigation);

            // The box points at the download node on every side except top, which uses the watch
            // node when it exists.
            return new Node.NavBox(left: download, top: live ?? download, bottom: download, right: download);
        }

        public override void SetSurrounding(UINavigation navigation, Node.NavBox surrounding)
        {
            var (download, live) = GetNodes(navigation);

            // The download node links to the surrounding nodes, except on the right, where it goes
            // to the watch node when present; the watch node links left back to download and
            // otherwise to the surroundings.
            download?.Left(surrounding.Left);
            download?.Up(surrounding.Top);
            download?.Down(surrounding.Bottom);
            download?.Right(live ? live : surrounding.Right);

            live?.Left(download);
            live?.Up(surrounding.Top);
            live?.Right(surrounding.Right);
            live?.Down(surrounding.Bottom);
        }
    }
}
