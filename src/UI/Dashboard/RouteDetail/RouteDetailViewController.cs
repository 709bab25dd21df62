/*
 * Drives the video-download state of one route's detail page. Each frame, Update asks the video
 * manager for the current route's download status and sends status and progress to the
 * RouteDetailView. The public methods start, resume, pause, cancel or delete that download by
 * route id. Services are fetched from IoC in Awake, so the other methods depend on Awake having
 * run, and most of them also read RouteInfo, which the owner sets. A new download goes through a
 * quality screen whose callback checks free disk space before calling the manager, and the
 * download button picks its action from the current status and then sends an A/B analytics event.
 */
using System;
using Caliburn.Micro;
using Sydenor.ABTesting;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Units;
using Sydenor.UI.Video;

namespace Sydenor.UI.Dashboard.RouteDetail
{
	public class RouteDetailViewController : ViewController
	{
		public RouteInfoData RouteInfo { get; set; }

		private RouteVideoManager videoManager;
		private RouteManager routeManager;
		private RouteDetailView view;
		private IUserManager userManager;
		private IAnalyticEventManager analyticEventManager;
		private ABTestingManager abTestingManager;
		
		/// <summary>
		/// Status seen on the previous frame; comparing against it tells Update when the status has
		/// changed.
		/// </summary>
		private RouteVideoDownloadStatus lastDownloadVideoStatus;
		/// <summary>
		/// Clock time of the last progress push while running; null makes the next Running frame
		/// push at once.
		/// </summary>
		private TimeSpan? lastDownloadProgressUpdate;
		private RouteVideoDownloadProgress lastDownloadProgress;
		
		public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;
		
		protected override void Awake()
		{
			base.Awake();
			videoManager = IoC.Get<RouteVideoManager>();
			routeManager = IoC.Get<RouteManager>();
			userManager = IoC.Get<IUserManager>();
			analyticEventManager = IoC.Get<IAnalyticEventManager>();
			abTestingManager = IoC.Get<ABTestingManager>();
			view = GetComponent<RouteDetailView>();
		}
		
		public RouteVideoDownloadProgress GetVideoDownloadProgress()
		{
			return RouteInfo != null ? videoManager.GetVideoDownloadProgress(RouteInfo.Id) : RouteVideoDownloadProgress.None;
		}

		private void Update()
		{
			var videoDownloadStatus = GetVideoDownloadStatus();
			if (videoDownloadStatus == RouteVideoDownloadStatus.Running)
			{
				// Throttles progress pushes during a download to one per 0.2 seconds, so with
				// frames about 0.05 s apart the view updates roughly every fifth frame.
				if (lastDownloadProgressUpdate is null || Clock.SecondsSince(lastDownloadProgressUpdate.Value) > 0.2)
				{
					lastDownloadProgress = GetVideoDownloadProgress();
					// The last argument is true only on the first Running frame after the status
					// changed.
					view.OnDownloadUpdate(videoDownloadStatus, lastDownloadProgress, lastDownloadVideoStatus != videoDownloadStatus);
					lastDownloadProgressUpdate = Clock.Now;
				}
			}
			else if (lastDownloadVideoStatus != videoDownloadStatus)
			{
				// Samples the progress now so a paused or finished download shows where it
				// stopped.
				lastDownloadProgress = GetVideoDownloadProgress();
				view.OnDownloadUpdate(videoDownloadStatus, lastDownloadProgress, true);
				// Cleared so that if the download runs again, its first frame updates immediately
				// instead of waiting out the throttle.
				lastDownloadProgressUpdate = null;
			}
			lastDownloadVideoStatus = videoDownloadStatus;
		}

		public void ShowVideoManager()
		{
			var screen = VideoManagerScreenBase.CreateScreen();
			GetComponentInParent<ScreensController>().Push(screen);
		}
		
		
		private void DownloadVideoWithData(RouteVideoData videoData)
		{
			if (videoData == null)
				return;
			
			// Nothing is downloaded when the free-space check for the chosen quality's size fails;
			// the check is handed the dialogs view and ShowVideoManager to use.
			if (!videoManager.CheckFreeSpaceForVideoDownload(videoData.Size, view.DialogsView, ShowVideoManager))
				return;
			
			// The download is always requested with the cycling sport flag, tagged with the route
			// id and name.
			videoManager.StartVideoDownloadAsync(RouteInfo.Id, videoData, Sydenor.Backend.User.Settings.SportFlags.Cycling, RouteInfo.Name);
		}
		
		public void DownloadVideo()
		{
			if (RouteInfo == null)
				return;

			if (!RouteInfo.HasVideo)
				return;

			// The quality screen is pushed before its callback is wired; DownloadVideoWithData
			// ignores a null choice.
			var screen = UIRect.Create<VideoQualityScreen>();
			GetComponentInParent<ScreensController>().Push(screen);
			screen.VideoQualityChosen = DownloadVideoWithData;
			screen.SetRouteInfo(RouteInfo);
		}
		
		public bool ResumeVideoDownload()
		{
			// The space check runs only when the manager has info for this video, otherwise resume
			// is attempted directly; false means space was short, else the manager's resume result
			// is returned.
			var videoInfo = videoManager.GetVideoInfo(RouteInfo.Id);
			if (videoInfo != null)
			{
				if (!videoManager.CheckFreeSpaceForVideoDownload(videoInfo.Size, view.DialogsView, ShowVideoManager))
					return false;
			}
			return videoManager.ResumeVideoDownloadAsync(RouteInfo.Id);
		}
		
		public void PauseVideoDownload()
		{
			videoManager.PauseVideoDownload(RouteInfo.Id);
		}
		
		public void CancelVideoDownload()
		{
			videoManager.CancelVideoDownload(RouteInfo.Id);
		}
		
		public bool DeleteVideo()
		{
			return videoManager.DeleteVideo(RouteInfo.Id);
		}
		
		public RouteVideoDownloadStatus GetVideoDownloadStatus()
		{
			return RouteInfo != null ? videoManager.GetVideoDownloadStatus(RouteInfo.Id) : RouteVideoDownloadStatus.None;
		}
		
		public float GetRouteProgress(int routeId) => routeManager.GetRouteProgress(routeManager.GetRouteInfo(routeId));

		public void OnDownloadButtonClicked()
		{
			var videoDownloadStatus = GetVideoDownloadStatus();

			// None starts a fresh download through the quality screen, Paused resumes, and any
			// other status, such as Running, opens the video manager screen.
			switch (videoDownloadStatus)
			{
				case RouteVideoDownloadStatus.None:
					DownloadVideo();
					break;
				case RouteVideoDownloadStatus.Paused:
					ResumeVideoDownload();
					break;

				default:
					ShowVideoManager();
					break;
			}

			// The variant name follows the A/B flag, defaulting to the not-altered variant when
			// the store has no value; the event is sent after the button's action and is not
			// awaited.
			var isAltered = abTestingManager.Store.GetBool("AB_ALTERED_BUTTON", false);
			var variantName = isAltered ? "ALTERED_DOWNLOAD_BUTTON" : "NOT_ALTERED_DOWNLOAD_BUTTON";
			analyticEventManager.SendAbTestingAnalyticsAsync(variantName, "button_clicked").AsyncCall(null, null, "OnDownloadButtonClicked");
		}

		public async void RefreshRidersCount()
		{
			if (RouteInfo == null)
				return;
			
			// The count is awaited and then handed to the view; without a route nothing is
			// fetched.
			view.SetRiderCount(await routeManager.GetLiveRidersCount(RouteInfo.Id));
		}
	}
}
