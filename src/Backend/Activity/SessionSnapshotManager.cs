/*
 * Publishes in-session snapshot images to remote storage and later links the recent ones to an
 * uploaded activity. A snapshot can be taken only when no publish is running, the one-second block
 * timer is not active, and neither map view nor panorama is on. Each change to these conditions is
 * pushed to the app state through SetCanTakeSnapshot. A successful publish records the image name
 * and its session, and UploadSnapshots sends those names only for the matching session and then
 * clears the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.Utils.Threading;
using Sydenor.UI.Factories;
using PeldaRia.Logging;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.Backend.Activity
{
	public class SessionSnapshotManager : ISessionSnapshotManager
	{
		/// <summary>
		/// Names of snapshots that published successfully. By default only the last 10 are sent.
		/// </summary>
		private readonly List<string> snapshots = new List<string>();
		private readonly IRemoteStorage remoteStorage;
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		private readonly HttpRequestManager httpRequestManager;
		private readonly ISignalRAppStateProvider signalRAppStateProvider;

		/// <summary>
		/// Session of the most recent successful publish, which UploadSnapshots requires to match.
		/// </summary>
		private string sessionId;
		private bool isPublishingImage;

		/// <summary>
		/// Non-null for SnapshotBlockSeconds after each publish attempt, and while it is non-null
		/// CanTakeSnapshot is false. Because of this, only one timer exists at a time.
		/// </summary>
		private System.Timers.Timer publishImageBlockTimer;

		/// <summary>Set the snapshot as temporarily blocked in order to prevent a screenshot bomb.</summary>
		private const int SnapshotBlockSeconds = 1;

		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

		private bool isPanorama;
		
		/// <summary>
		/// Both view setters push the new CanTakeSnapshot result to the app state.
		/// </summary>
		public bool IsPanorama
		{
			get => isPanorama;
			set
			{
				isPanorama = value;
				signalRAppStateProvider?.SetCanTakeSnapshot(CanTakeSnapshot());
			}
		}

		private bool isMapView;
		
		public bool IsMapView
		{
			get => isMapView;
			set
			{
				isMapView = value;
				signalRAppStateProvider?.SetCanTakeSnapshot(CanTakeSnapshot());
			}
		}

		public SessionSnapshotManager(
			IOAuthTokenProvider oAuthTokenProvider,
			IRemoteStorageFactory remoteStorageFactory,
			ISignalRAppStateProvider signalRAppStateProvider,
			HttpRequestManager httpRequestManager)
		{
			this.remoteStorage = remoteStorageFactory?.CreateStorage(StorageDestinationType.TrainingSessionMedia);
			this.oAuthTokenProvider = oAuthTokenProvider;
			this.signalRAppStateProvider = signalRAppStateProvider;
			this.httpRequestManager = httpRequestManager;
		}

		public void PublishSnapshotForSession(SessionSnapshotImage image)
		{
			if (image.ImageData == null || string.IsNullOrEmpty(image.SessionId))
				return;

			if (!CanTakeSnapshot())
				return;

			PublishImageToCloud(image).AsyncCall();
		}

		/// <summary>
		/// Returns false when sessionId is null or differs from the last published session.
		/// Exceptions from the request are not caught here. The stored list is cleared whenever the
		/// sent list is non-empty, even when the caller supplied it.
		/// </summary>
		public async Task<bool> UploadSnapshots(string activityId, string sessionId, IEnumerable<string> snapshots = null)
		{
			if (sessionId == null || sessionId != this.sessionId)
				return false;
			
			// TakeLast is lazy, but ToList below reads it before Clear runs. For example, with 12
			// stored names the last 10 are sent.
			snapshots ??= this.snapshots.TakeLast(10);
			
			await new ActivityMediaUploadApiGatewayOperation(activityId, sessionId, snapshots.ToList())
				.SendAsync(httpRequestManager, QueueId.Activities)
				.ConfigureAwait(false);
			
			if (snapshots != null && snapshots.Any())
				this.snapshots.Clear();

			return true;
		}

		private bool CanTakeSnapshot()
		{
			return !isPublishingImage && publishImageBlockTimer == null && !IsMapView && !IsPanorama;
		}

		private async Task PublishImageToCloud(SessionSnapshotImage image)
		{
			if (remoteStorage == null)
				return;

			// While this is true CanTakeSnapshot is false, and the app state is told so on the
			// next line.
			isPublishingImage = true;

			try
			{
				signalRAppStateProvider.SetCanTakeSnapshot(CanTakeSnapshot());

				var item = StorageFileItem.Create(oAuthTokenProvider.FirebaseUid, image);
				await remoteStorage.PublishAsync(item);
				FlashMessageFactory.Create(I18n.Other.Get("snapshotCaptured"), FlashMessageType.Info,
					FlashMessageLocation.Bottom, 6.0f).Show();
				
				// The session and name are recorded only after the publish succeeds.
				sessionId = image.SessionId;
				snapshots.Add(image.Name);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"Failed to publish the snapshot!");
			}
			finally
			{
				// The block timer starts after both success and failure. SnapshotBlockSeconds of 1
				// gives 1000 ms. Its Elapsed handler runs once, drops the timer, and pushes the
				// new state.
				isPublishingImage = false;

				const int snapshotBlockMilliseconds = SnapshotBlockSeconds * 1000;
				publishImageBlockTimer = new System.Timers.Timer(snapshotBlockMilliseconds);
				publishImageBlockTimer.Elapsed += (sender, e) =>
				{
					publishImageBlockTimer.Stop();
					publishImageBlockTimer.Dispose();
					publishImageBlockTimer = null;

					signalRAppStateProvider.SetCanTakeSnapshot(CanTakeSnapshot());
				};
				publishImageBlockTimer.Start();
			}
		}
	}
}
