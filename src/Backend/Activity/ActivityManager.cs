/*
 * Uploads recorded training activities to the server and tracks their status. On startup every
 * locally stored activity is resent, and each upload marks its LocalId as sending, posts the
 * activity through a retrying gateway operation, and then runs a separate retrying check. A
 * successful send deletes the local record, records the server id, and publishes any share images
 * that were waiting for it. A failed send saves the record again so a later start retries it. Each
 * step publishes an ActivityUploadStatusMessage on the messenger: Uploading, then Success or
 * Error, then Success or Pending from the check.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Activity.Upload;
using PeldaRia.Logging;
using PeldaRia.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.Network.SignalR.AppState;

namespace Sydenor.Backend.Activity
{
	public class ActivityManager : EventAggregatorSubscriber, IActivityManager, ICachedData, IUserMandatoryDataLoader
	{
		private readonly IRemoteStorage remoteStorage;
		private readonly HttpRequestManager requestManager;
		private readonly IOAuthTokenProvider oAuthTokenProvider;
		private readonly ActivityDao dao;
		/// <summary>
		/// Share images waiting for their activity's server id. An entry is removed when its
		/// publish starts, not when it finishes.
		/// </summary>
		private readonly List<ActivityShareImage> imagesToPublish;

		/// <summary>
		/// Retry count and delay in seconds given to WithLinearDelay. The send uses 3 and 5, and
		/// the check uses 3 and 1.
		/// </summary>
		private const int UploadSendRetryMax = 3;
		private const int UploadCheckRetryMax = 3;
		private const int UploadSendIntervalSeconds = 5;
		private const int UploadCheckIntervalSeconds = 1;
		
		private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

		public bool MandatoryDataReady { get; private set; }
		
		/// <summary>
		/// Server ids learned during this run, keyed by LocalId and held only in memory. They let
		/// PublishImageForActivity fill in a ServerId when an image is requested after its upload
		/// has already finished.
		/// </summary>
		private readonly Dictionary<Guid, string> activityLocalIdToServerId = new Dictionary<Guid, string>();
		/// <summary>
		/// Used as a concurrent set of LocalIds whose send is in progress; the byte value carries
		/// nothing.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, byte> sendingActivities = new ConcurrentDictionary<Guid, byte>();
		private readonly ISignalRAppStateProvider appStateProvider;

		public ActivityManager(
			ActivityDao dao,
			HttpRequestManager requestManager,
			IOAuthTokenProvider oAuthTokenProvider,
			IRemoteStorageFactory remoteStorageFactory,
			ISignalRAppStateProvider appStateProvider) : base(null, true)
		{
			this.requestManager = requestManager;
			this.dao = dao;
			this.oAuthTokenProvider = oAuthTokenProvider;
			// Stays null when no factory is given, and PublishImageToCloud then returns without
			// publishing.
			remoteStorage = remoteStorageFactory?.CreateStorage(StorageDestinationType.TrainingActivityMedia);
			imagesToPublish = new List<ActivityShareImage>();
			this.appStateProvider = appStateProvider;
		}
		
		
		
		/// <summary>
		/// The uploads are started but not awaited, so MandatoryDataReady turns true at once while
		/// they still run.
		/// </summary>
		public Task<bool> MandatoryDataInit(CancellationToken ct)
		{
			foreach (var data in GetLocalActivities())
			{
				// note: it doesn't make sense to wait for confirmation from upload
				UploadActivity(data, CancellationToken.None);
			}

			MandatoryDataReady = true;
			return Task.FromResult(true);
		}

		public void UploadActivity(ActivityData activity, CancellationToken ct)
		{
			UploadActivityAsync(activity, ct).AsyncCall();
		}

		/// <summary>
		/// UploadAsync catches its own exceptions, so reading x.Result does not throw. The result
		/// is the activity with ServerId set, or null when the activity is null, already sending,
		/// or failed to send. The check is started without being awaited, so this returns before
		/// the check ends.
		/// </summary>
		public async Task<ActivityData> UploadActivityAsync(ActivityData activity, CancellationToken ct)
		{
			ActivityData result = null;
			
			await UploadAsync(activity).ContinueWith((x) =>
			{
				if (!string.IsNullOrEmpty(x.Result?.ServerId))
					CheckUploadAsync(activity, x.Result.ServerId, ct).AsyncCall();
				result = x.Result;
			});

			return result;
		}
		
		public bool IsActivitySending(Guid localId)
		{
			// True from SetActivityAsSending until UnsetActivityAsSending for that LocalId.
			return sendingActivities.TryGetValue(localId, out _);
		}		
		
		public void Save(ActivityData activity)
		{
			dao.Save(activity);
		}

		public void Delete(ActivityData activity)
		{
			dao.Delete(activity);
		}

		public void ClearCachedData()
		{
			dao.RemoveAll();
		}

		public IReadOnlyList<ActivityData> GetLocalActivities()
		{
			return dao.LoadAll();
		}

		
		public void PublishImageForActivity(ActivityShareImage image)
		{
			if (image?.ImageData == null || image.Activity == null)
			{
				Log.Error("Image to publish is invalid: " + (image?.ToString() ?? "null"));
				return;
			}

			// TryGetValue writes straight into ServerId, so with no mapping the field is set to
			// null even if it held a value. The image is then queued until an upload of that
			// LocalId succeeds.
			activityLocalIdToServerId.TryGetValue(image.Activity.LocalId, out image.Activity.ServerId);
			if (!string.IsNullOrEmpty(image.Activity.ServerId))
				PublishImageToCloud(image).AsyncCall();
			else
			{
				imagesToPublish.Add(image);
			}
		}	

		private async Task<ActivityData> UploadAsync(ActivityData activity)
		{
			if (activity == null)
			{
				Log.Error("Trying to upload activity or its upload data set to null.");
				return null;
			}

			// Rejects a second upload of the same LocalId while the first is still sending.
			if (IsActivitySending(activity.LocalId))
			{
				Log.Warn($"Sending activity with local ID {activity.LocalId} is already in progress.");
				return null;
			}

			try
			{
				SetActivityAsSending(activity);

				var retryPolicy = new RetryHttpRequestAsyncPolicy.Builder()
					.WithLinearDelay(UploadSendRetryMax, UploadSendIntervalSeconds)
					.Build();

				var sentActivityId = await new ActivityUploadApiGatewayOperation(activity, retryPolicy: retryPolicy)
					.SendAsync(requestManager, QueueId.Activities)
					.ConfigureAwait(false);
				
				appStateProvider?.SetActivityId(sentActivityId);

				activity.ServerId = sentActivityId;

				// Save server ID for activity record, so it can be shared later.
				activityLocalIdToServerId[activity.LocalId] = sentActivityId;
				// Queued images may hold other ActivityData instances with this LocalId, so their
				// ServerId is set here for TryPublishImages to find.
				imagesToPublish.Where(i => i.Activity.LocalId == activity.LocalId).ForEach(i =>
				{
					i.Activity.ServerId = sentActivityId;
				});

				// Deletes the local record, clears the sending flag with Success, then publishes
				// the queued images, in that order.
				UploadSendSucceeded(activity);

				return activity;
			}
			catch (Exception ex)
			{
				// Reports Error before the record is saved again, so it is retried on the next
				// startup.
				UnsetActivityAsSending(activity, false);

				// API error and wrong-response exceptions are logged as errors, and every other
				// exception as a warning.
				if (ex is ApiErrorException || ex is ApiWrongResponseException)
				{
					Log.Error(ex, "Unable to complete ActivityUploadApiGatewayOperation, " +
							  $"routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, " + ex.Message);
				}
				else
				{
					Log.Warn(ex, "Unable to complete ActivityUploadApiGatewayOperation, " +
								 $"routeId: {activity.RouteId}, start time: {activity.StartTimeUtc}, " + ex.Message);
				}
				
				// Writing the record back is what makes GetLocalActivities return it on the next
				// MandatoryDataInit.
				Save(activity);
			}

			return null;
		}

		private void UploadSendSucceeded(ActivityData activityData)
		{
			dao.Delete(activityData.LocalId);
			Log.Info($"Activity successfully sent to server -- LocalId: {activityData.LocalId}, ActivityId: {activityData.ServerId}");

			UnsetActivityAsSending(activityData);
			TryPublishImages();
		}

		private void TryPublishImages()
		{
			// ToList is needed because PublishImageToCloud removes the image from imagesToPublish
			// before its first await, which happens while this loop is still running.
			foreach (var image in imagesToPublish.Where(x => !string.IsNullOrEmpty(x.Activity.ServerId)).ToList())
				PublishImageToCloud(image).AsyncCall();
		}

		/// <summary>
		/// NotFound is counted as transient, so a 404 is retried up to the check limit instead of
		/// failing at once. Returns true only when the check request succeeds.
		/// </summary>
		private async Task<bool> CheckUploadAsync(ActivityData activity, string activityId, CancellationToken ct)
		{
			if (string.IsNullOrEmpty(activityId) || activity == null)
			{
				return false;
			}

			try
			{
				var retryPolicy = new RetryHttpRequestAsyncPolicy.Builder()
					.WithLinearDelay(UploadCheckRetryMax, UploadCheckIntervalSeconds)
					.WithCustomTransientHttpStatus(HttpStatusCode.NotFound)
					.Build();

				await new ActivityUploadCheckApiGatewayOperation(activityId, ct, retryPolicy)
					.SendAsync(requestManager, QueueId.Activities)
					.ConfigureAwait(false);

				Log.Info($"Activity successfully uploaded -- LocalId: {activity.LocalId}, ActivityId: {activityId}");
				messenger.PublishOnCurrentThread(new ActivityUploadStatusMessage(activity.LocalId, activityId, activity.ActivityType, ActivityUploadState.Success));
				return true;
			}
			catch (Exception ex)
			{
				Log.Warn(ex, "The check of activity upload was not successful: " + ex.Message);
				// Pending, not Error: the record is already deleted locally, so it will not be
				// resent.
				messenger.PublishOnCurrentThread(new ActivityUploadStatusMessage(activity.LocalId, activityId, activity.ActivityType, ActivityUploadState.Pending));
				return false;
			}
		}

		private void SetActivityAsSending(ActivityData activityData)
		{
			// TryAdd does nothing if the LocalId is already present.
			sendingActivities.TryAdd(activityData.LocalId, 1);
			messenger.PublishOnCurrentThread(new ActivityUploadStatusMessage(activityData.LocalId, activityData.ActivityType, ActivityUploadState.Uploading));
		}
		
		private void UnsetActivityAsSending(ActivityData activityData, bool success = true)
		{
			sendingActivities.TryRemove(activityData.LocalId, out _);
			messenger.PublishOnCurrentThread(
				new ActivityUploadStatusMessage(
					activityData.LocalId, 
					activityData.ActivityType, 
					success ? ActivityUploadState.Success : ActivityUploadState.Error));
		}
		
		/// <summary>
		/// The image is removed before the await so a later TryPublishImages cannot publish it
		/// again. A failed publish is only logged and the image is not queued again.
		/// </summary>
		private async Task PublishImageToCloud(ActivityShareImage image)
		{
			if (remoteStorage == null)
				return;
			
			if (string.IsNullOrEmpty(image.Activity.ServerId))
			{
				Log.Error("Failed to publish the level up image, no activity ID!");
				return;
			}
			
			imagesToPublish.Remove(image);

			try
			{
				var item = StorageFileItem.Create(oAuthTokenProvider.FirebaseUid, image);
				await remoteStorage.PublishAsync(item);
				Log.Info("Image " + image.Name + " pushed to cloud");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to publish the level up image!");
			}
		}
	}
}
