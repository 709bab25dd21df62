/*
 * Keeps the selected route and turns view actions into calls on the route video manager and the
 * screen stack: download through a quality screen, resume with a free-space check, pause, cancel,
 * delete and opening the video manager. Awake finds the view with GetComponent, so both must sit
 * on the same GameObject. While enabled, Unity calls UpdateVideoDownload by name every 0.2
 * seconds, starting at once. Subclasses decide how info and detail data reach the view.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dialog;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using System;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.Route;

namespace Sydenor.UI.Common.Route
{
    [Obsolete("Use Dashboard/RouteDetail/RouteDetailView instead.")]
    public abstract class RouteDetailViewControllerBase : ViewController
    {
        protected RouteVideoManager videoManager;
        protected RouteManager routeManager;
        protected RouteInfoData routeInfo;
        protected RouteDetailViewBase view;

        public abstract void SetInfoData(RouteInfoData routeInfo);

        public abstract void SetDetailData(RouteDetailData routeDetail);

        public Action ChangeRouteAction { private get; set; }
        public DialogsView DialogsView { private get; set; }
        public bool RouteLoaded { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            videoManager = IoC.Get<RouteVideoManager>();
            routeManager = IoC.Get<RouteManager>();
            view = GetComponent<RouteDetailViewBase>();
        }

        private void OnEnable()
        {
            // InvokeRepeating finds the method by its string name, so renaming UpdateVideoDownload
            // stops the polling without a compile error.
            InvokeRepeating("UpdateVideoDownload", 0.0f, 0.2f);
        }

        private void OnDisable()
        {
            CancelInvoke("UpdateVideoDownload");
        }

        protected abstract void UpdateVideoDownload();

        public RouteInfoData InfoData()
        {
            return routeInfo;
        }

        public void ChangeRoute()
        {
            ChangeRouteAction?.Invoke();
        }

        public void ShowVideoManager()
        {
			var screen = VideoManagerScreenBase.CreateScreen();
			// The ScreensController is looked up among the parents on each call, so the view must
			// sit inside a screen stack.
			GetComponentInParent<ScreensController>().Push(screen);
        }

        /// <summary>
        /// Called with the chosen quality; the route id and name are read from routeInfo when the
        /// choice arrives, and a null choice or too little free space stops the download.
        /// </summary>
        private void DownloadVideoWithData(RouteVideoData videoData)
        {
            if (videoData == null)
            {
                return;
            }

            if (!videoManager.CheckFreeSpaceForVideoDownload(videoData.Size, DialogsView, ShowVideoManager))
            {
                return;
            }

            videoManager.StartVideoDownloadAsync(routeInfo.Id, videoData, Backend.User.Settings.SportFlags.Cycling, routeInfo.Name);
        }

        public void DownloadVideo()
        {
            if (routeInfo == null)
            {
                return;
            }

            // HasVideo is only a flag; the video data itself comes from the quality screen.
            var videoData = routeInfo.HasVideo;

            if (!videoData)
            {
                return;
            }

            VideoQualityScreen videoQualityScreen = UIRect.Create<VideoQualityScreen>();
            GetComponentInParent<ScreensController>().Push(videoQualityScreen); 

            videoQualityScreen.VideoQualityChosen = DownloadVideoWithData;
            videoQualityScreen.SetRouteInfo(routeInfo);
        }

        public bool ResumeVideoDownload()
        {
            // Needs a stored route; without stored video info the space check is skipped and the
            // resume is tried anyway, and the manager's result is returned.
            RouteVideoInfo videoInfo = videoManager.GetVideoInfo(routeInfo.Id);

            if (videoInfo != null && !videoManager.CheckFreeSpaceForVideoDownload(videoInfo.Size, DialogsView, ShowVideoManager))
            {
                return false;
            }

            return videoManager.ResumeVideoDownloadAsync(routeInfo.Id);
        }

        public void PauseVideoDownload()
        {
            videoManager.PauseVideoDownload(routeInfo.Id);
        }

        public void CancelVideoDownload()
        {
            videoManager.CancelVideoDownload(routeInfo.Id);
        }

        public bool DeleteVideo()
        {
            return videoManager.DeleteVideo(routeInfo.Id);
        }

        /// <summary>
        /// With no route yet, the status here is None and GetVideoDownloadProgress returns
        /// RouteVideoDownloadProgress.None, so polling before any route is set reports no download.
        /// </summary>
        public RouteVideoDownloadStatus GetVideoDownloadStatus()
        {
            if (routeInfo != null)
            {
                return videoManager.GetVideoDownloadStatus(routeInfo.Id);
            }

            return RouteVideoDownloadStatus.None;
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress()
        {
            if (routeInfo == null)
            {
                return RouteVideoDownloadProgress.None;
            }

            return videoManager.GetVideoDownloadProgress(routeInfo.Id);
        }

        public void RefreshSelectedRoute()
        {
            view.RefreshView();
        }

        public void SetWaitingIndicator(bool waiting)
        {
            view.SetWaitingIndicator(waiting);
        }

        public float GetRouteProgress(RouteInfoData route)
        {
            return routeManager.GetRouteProgress(route);
        }

    }
}
