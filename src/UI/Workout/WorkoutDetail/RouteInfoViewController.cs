/*
 * Connects a RouteInfoView to the RouteVideoManager taken from IoC. It keeps the current route
 * and, while enabled, polls every half second for download status and progress, passing both to
 * the view. Starting a download goes through VideoQualityScreen, whose choice callback checks free
 * space before starting; resuming checks free space first too. The actions and polling do nothing
 * useful until SetRoute has supplied a route.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail {
    public class RouteInfoViewController : ViewController {

        private RouteVideoManager videoManager;
        private RouteInfoView view;
        private RouteInfoData routeInfo;

        /// <summary>
        /// Invoked when the free-space check fails on start or resume; it may be left unset.
        /// </summary>
        public Action NotEnoughSpaceForVideoDownloadAction { get; set; }

        protected override void Awake() {
            base.Awake();
            
            videoManager = IoC.Get<RouteVideoManager>();
            
            view = GetComponent<RouteInfoView>();
        }
        
        private void OnEnable() {
            // The first call happens immediately (delay 0) and then repeats every 0.5 seconds
            // until OnDisable cancels it; each call returns early while no route is set.
            InvokeRepeating(nameof(UpdateVideoDownload), 0, 0.5f);
        }

        private void OnDisable() {
            CancelInvoke(nameof(UpdateVideoDownload));
        }
        
        public void SetRoute(RouteInfoData routeInfo, UnitSystem unitSystem, bool isSelectedRoute) {
            // A null route is ignored, and the previous route stays in place.
            if (routeInfo == null) {
                return;
            }

            this.routeInfo = routeInfo;
            
            view.SetRoute(routeInfo, unitSystem, isSelectedRoute);
            
            // Updates at once so the button does not wait for the next poll, then applies the
            // layout that view.SetRoute flagged.
            UpdateVideoDownload();
            
            view.LayoutChildrenIfNeeded();
        }
        
        public void ShowVideoManager() {
            var videoManagerScreen = VideoManagerScreenBase.CreateScreen();
            videoManagerScreen.AllowsRouteSelection = false;
            GetComponentInParent<ScreensController>().Push(videoManagerScreen);
        }

        public void DownloadVideo() {
            if (routeInfo == null) {
                return;
            }
            
            if (!routeInfo.HasVideo) {
                return;
            }

            var screen = UIRect.Create<VideoQualityScreen>();
            GetComponentInParent<ScreensController>().Push(screen);
            // The callback is set after the push; the download only begins when a quality is
            // chosen.
            screen.VideoQualityChosen = DownloadVideoWithData;
            screen.SetRouteInfo(routeInfo);
        }

        public bool ResumeVideoDownload() {
            // The stored video info supplies the size needed for the space check.
            RouteVideoInfo videoInfo = videoManager.GetVideoInfo(routeInfo.Id);
            if (videoInfo == null) {
                return false;
            }

            if (!CheckFreeSpace(videoInfo.Size)) {
                NotEnoughSpaceForVideoDownloadAction?.Invoke();
                return false;
            }

            bool result = videoManager.ResumeVideoDownloadAsync(routeInfo.Id);
            UpdateVideoDownload();
            return result;
        }

        public RouteVideoDownloadStatus GetVideoDownloadStatus() {
            if (routeInfo == null) {
                return RouteVideoDownloadStatus.None;
            }

            return videoManager.GetVideoDownloadStatus(routeInfo.Id);
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress() {
            if (routeInfo == null) {
                return RouteVideoDownloadProgress.None;
            }
            
            return videoManager.GetVideoDownloadProgress(routeInfo.Id);
        }

        private void DownloadVideoWithData(RouteVideoData videoData) {
            if (videoData == null) {
                return;
            }

            if (!CheckFreeSpace(videoData.Size)) {
                NotEnoughSpaceForVideoDownloadAction?.Invoke();
                return;
            }

            videoManager.StartVideoDownloadAsync(
                routeId: routeInfo.Id, 
                routeVideoData: videoData, 
                sports: SportFlags.Cycling, 
                name: routeInfo.Name
            );
            UpdateVideoDownload();
        }

        private void UpdateVideoDownload() {
            if (routeInfo == null) {
                return;
            }
            
            view.SetDownloadStatus(GetVideoDownloadStatus());

            // The progress value is cast and clamped to 0..1, so 1.2 becomes 1 and -0.1 becomes 0.
            float progress = Mathf.Clamp01((float) GetVideoDownloadProgress().Value);
            view.SetDownloadProgress(progress);
        }

        private bool CheckFreeSpace(long videoSize) {
            var freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            // A free-space value of -1 or lower counts as enough space, so the download goes
            // ahead.
            return freeSpace <= -1 || freeSpace >= videoSize;
        }
    }
}
