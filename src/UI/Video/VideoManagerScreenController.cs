/*
 * Drives the video manager screen it is attached to, connecting it to the RouteVideoManager taken
 * from the IoC container. On Start it fills the screen's Data from the manager and reloads the
 * list. From then on, each row action is forwarded to the manager, and the resulting status is
 * pushed back to that single row. A successful delete instead reloads the whole list. While
 * enabled it polls status and progress every 0.2 seconds. A completion event from the manager
 * either refreshes the row or, for a cancelled download, deletes it.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenController : AppScreenController
    {
        private VideoManagerScreenBase screen;
        private RouteVideoManager videoManager;

        protected override void Awake()
        {
            base.Awake();
            
            // Caliburn.Micro's IoC locator supplies the shared manager instance.
            videoManager = IoC.Get<RouteVideoManager>();

            // The screen adds this component to its own GameObject in Awake, so the screen is
            // found here.
            screen = GetComponent<VideoManagerScreenBase>();
        }

        protected override void Start()
        {
            base.Start();

            // Subscribed in Start and removed in OnDestroy. Without the removal, the manager would
            // keep calling a destroyed screen.
            videoManager.DownloadCompleted += RouteVideoManager_DownloadCompleted;

            ReloadScreen();
        }

        private void OnEnable()
        {
            // Polls immediately and then every 0.2 seconds for as long as the component stays
            // enabled. OnDisable stops it, so a disabled screen does no polling.
            InvokeRepeating(nameof(UpdateDownloadProgress), 0f, 0.2f);
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateDownloadProgress));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            videoManager.DownloadCompleted -= RouteVideoManager_DownloadCompleted;
        }

        /// <summary>
        /// A completed download that ended Cancelled is deleted, which also reloads the list. Any
        /// other outcome refreshes that row's status, buttons and final progress.
        /// </summary>
        private void RouteVideoManager_DownloadCompleted(int routeId)
        {
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            if (status != RouteVideoDownloadStatus.Cancelled)
            {
                screen.UpdateDownloadStatus(routeId, status);
                RouteVideoDownloadProgress progress = GetDownloadProgress(routeId);
                screen.UpdateDownloadProgress(routeId, (float)progress.Value);
            }
            else
            {
                DeleteVideo(routeId);
            }
        }
        
        /// <summary>
        /// Returns false without changing anything when the route has no video info or not enough
        /// free space for info.Size. Otherwise it deletes any existing data and starts a new
        /// download built from the stored info. The row then gets the new status whatever the start
        /// result was.
        /// </summary>
        public bool RestartVideoDownloadAsync(int routeId)
        {
            RouteVideoInfo info = videoManager.GetVideoInfo(routeId);
            if (info == null)
            {
                return false;
            }

            if (!videoManager.CheckFreeSpaceForVideoDownload(info.Size))
            {
                return false;
            }

            // Build a RouteVideoData object from RouteVideoInfo
            var data = new RouteVideoData
            {
                Url = info.Url,
                Size = info.Size,
                Quality = info.Quality,
                IsOFlow = info.OpticalFlow
            };

            // Delete the old video first, just to be safe
            videoManager.DeleteVideo(routeId);
            
            // The download always starts with the cycling sport flag and the stored route name.
            bool result = videoManager.StartVideoDownloadAsync(routeId, data, Sydenor.Backend.User.Settings.SportFlags.Cycling, info.Name);
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);

            return result;
        }

        /// <summary>
        /// The space check runs only when the route's info is known. Without info, the resume
        /// request goes straight to the manager, and its result is returned after the row is
        /// refreshed.
        /// </summary>
        public bool ResumeVideoDownloadAsync(int routeId)
        {
            RouteVideoInfo info = videoManager.GetVideoInfo(routeId);
            if (info != null)
            {
                if (!videoManager.CheckFreeSpaceForVideoDownload(info.Size))
                {
                    return false;
                }
            }

            bool result = videoManager.ResumeVideoDownloadAsync(routeId);
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);

            return result;
        }

        /// <summary>
        /// The row's status is refreshed straight away, so Pausing disables both buttons until the
        /// state settles.
        /// </summary>
        public void PauseVideoDownload(int routeId)
        {
            videoManager.PauseVideoDownload(routeId);
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        /// <summary>
        /// Like pausing, the new Cancelling status disables the row's buttons until the manager
        /// finishes.
        /// </summary>
        public void CancelVideoDownload(int routeId)
        {
            videoManager.CancelVideoDownload(routeId);
            RouteVideoDownloadStatus status = GetDownloadStatus(routeId);
            screen.UpdateDownloadStatus(routeId, status);
        }

        /// <summary>
        /// Only a successful delete reloads the list, so the deleted route's row disappears. On
        /// failure the list is left as it was.
        /// </summary>
        public bool DeleteVideo(int routeId)
        {
            bool result = videoManager.DeleteVideo(routeId);
            if (result)
            {
                ReloadScreen();
            }
            return result;
        }

        public RouteVideoDownloadStatus GetDownloadStatus(int routeId)
        {
            return videoManager.GetVideoDownloadStatus(routeId);
        }

        public RouteVideoDownloadProgress GetDownloadProgress(int routeId)
        {
            return videoManager.GetVideoDownloadProgress(routeId);
        }

        /// <summary>
        /// Announces the selected route on the UI thread with a null second argument, then returns
        /// to the first screen.
        /// </summary>
        public void SelectRoute(int routeId)
        {
            messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, null));
            ScreensController.PopToFirst();
        }
        
        /// <summary>
        /// ToList copies the manager's infos into a new list, so the screen's rows stay fixed until
        /// the next reload.
        /// </summary>
        private void ReloadScreen()
        {
            screen.Data = videoManager.GetVideoInfos().ToList();
            screen.ReloadList();
        }

        /// <summary>
        /// Checks every route in Data, visible or not; the screen ignores rows that are not
        /// visible. In monitoring builds, each tick also refreshes the status and buttons. Progress
        /// is pushed only for Running downloads.
        /// </summary>
        private void UpdateDownloadProgress()
        {
            foreach (RouteVideoInfo info in screen.Data)
            {
                RouteVideoDownloadStatus status = GetDownloadStatus(info.RouteId);
                if (BuildConfig.IsMonitoringApp)
                {
                    screen.UpdateDownloadStatus(info.RouteId, status);
                }
                if (status ==  RouteVideoDownloadStatus.Running)
                {
                    RouteVideoDownloadProgress progress = GetDownloadProgress(info.RouteId);
                    screen.UpdateDownloadProgress(info.RouteId, (float)progress.Value);
                }
            }
        }
    }
}
