/*
 * Immutable status event for one activity upload, published on the messenger by ActivityManager
 * and SessionSnapshotManager's neighbours in the upload flow.
 */
using System;
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity.Upload
{
	public class ActivityUploadStatusMessage
	{
		public Guid ActivityLocalId { get; }
		public string ActivityId { get; }
		public ActivityUploadState State { get; }
		public ActivityTrainingType ActivityType { get; }

		/// <summary>
		/// ActivityId stays null here and ActivityType keeps its default value.
		/// </summary>
		public ActivityUploadStatusMessage(Guid localId, ActivityUploadState state)
		{
			ActivityLocalId = localId;
			State = state;
		}
		
		public ActivityUploadStatusMessage(Guid localId, string globalId, ActivityUploadState state)
		{
			ActivityLocalId = localId;
			State = state;
			ActivityId = globalId;
		}
		
		/// <summary>
		/// Chains to the four-argument constructor with a null server id, which already sets every
		/// field the body sets again.
		/// </summary>
		public ActivityUploadStatusMessage(Guid localId, ActivityTrainingType activityType, ActivityUploadState state) : this(localId, null, activityType, state)
		{
			ActivityLocalId = localId;
			ActivityType = activityType;
			State = state;
		}

		public ActivityUploadStatusMessage(Guid localId, string globalId, ActivityTrainingType activityType, ActivityUploadState state) 
		{
			ActivityLocalId = localId;
			ActivityType = activityType;
			State = state;
			ActivityId = globalId;
		}
	}
}
