/*
 * Drives UpdateScreen from AppVersionManager. Start fills in the changelog and the latest version.
 * Every frame it pushes the installer status and, during a download with a known size, progress no
 * more than once per 0.2 seconds. UpdateAction either starts the in-app update or opens the update
 * URL.
 */
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using PeldaRia.Utils.Clocks;
using System;

namespace Sydenor.UI.Update
{
	public class UpdateScreenController : AppScreenController
	{
		private AppVersionManager updater;
		private UpdateScreen screen;

		private TimeSpan updateProgressTimestamp;

		protected override void Awake()
		{
			base.Awake();
			updater = Caliburn.Micro.IoC.Get<AppVersionManager>();
			SetCrashHandlerScreenName("update");
			screen = GetScreen<UpdateScreen>();
		}

		protected override void Start()
		{
			base.Start();
			screen.Set(updater.UpdateInfo.Description, updater.UpdateInfo.LatestVersion);
		}

		private void Update()
		{
			screen.ShowStatus(updater.InstallerDownloadStatus);
			// Progress is only sent once a total size above zero is known, and at most once per
			// 0.2 s since the last send.
			if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress
				&& updater.InstallerFullFileSize > 0
				&& Clock.SecondsSince(updateProgressTimestamp) > 0.2)
			{
				screen.UpdateProgress(updater.InstallerDownloadedSize, updater.InstallerFullFileSize);
				updateProgressTimestamp = Clock.Now;
			}
		}

		public void UpdateAction()
		{
			// Clicks before update info exists do nothing.
			if (updater.UpdateInfo == null)
			{
				return;
			}

			// For a CDN installation the app updates itself; otherwise the update URL is opened.
			if (updater.UpdateInfo.CdnInstallation)
			{
				updater.UpdateApp();
				return;
			}

			UIUtils.OpenUrl(updater.UpdateInfo.Url);
		}
	}
}
