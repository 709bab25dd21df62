/*
 * Carries one recorded activity, its metadata and its per-attribute data, in the shape it is
 * serialized for upload, where DataMember names give the wire keys. Warning 0618, the
 * use-of-obsolete-member warning, is turned off for the class and restored at the end of the file.
 */
#pragma warning disable 0618

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Utils;

namespace Sydenor.Backend.Activity.Model
{
	[Serializable]
	public class ActivityData
	{
		/// <summary>
		/// SendState and ServerId carry no DataMember and are marked NonSerialized. ActivityManager
		/// fills ServerId after a successful send.
		/// </summary>
		[NonSerialized]
		public ActivityUploadState SendState;
		
		[NonSerialized]
		public string ServerId;

		#region Activity meta data
		
		[DataMember(Name = "applicationVersion")]
		public string ApplicationVersion;

		[DataMember(Name = "localId")]
		public Guid LocalId;

		[DataMember(Name = "sessionId")]
		public Guid SessionId;

		[DataMember(Name = "title")]
		public string Title;
		
		[ObsoleteRunningMode]
		[DataMember(Name = "sport")]
		public string SportType = "cycling";

		[DataMember(Name = "activityPhase")]
		public ActivityPhase ActivityPhase;

		[DataMember(Name = "activityType")]
		public ActivityTrainingType ActivityType;

		[DataMember(Name = "drafting")]
		public bool? Drafting;
		
		[DataMember(Name = "bike")]
		public string BikeType;

		[DataMember(Name = "routeId")]
		public int? RouteId;
		
		[DataMember(Name = "workoutId")]
		public int? WorkoutId;
		
		[DataMember(Name = "eventId")]
		public int? EventId;
		
		[DataMember(Name = "instantRideId")]
		public int? InstantRideId;

		[DataMember(Name = "startUTC")]
		public DateTime StartTimeUtc;

		[DataMember(Name = "hourOffset")]
		public int HourOffset;
		
		[DataMember(Name = "elapsedTimeSec")]
		public double ElapsedTimeInSeconds;
		
		[DataMember(Name = "movingTimeSec")]
		public double MovingTimeInSeconds;
		
		[DataMember(Name = "routeEstimatedTimeSec")]
		public int? EstimatedTimeInSeconds;

		[DataMember(Name = "raceTime")]
		public double RaceTime;
		
		[DataMember(Name = "distM")]
		public double TraveledDistanceInMetres;
		
		[DataMember(Name = "routeCompletionPercentage")]
		public double? RouteCompletionPercentage;

		[DataMember(Name = "elevM")]
		public double ElevationGainInMetres;
		
		[DataMember(Name = "user")]
		public ActivityUserData User;
		
		[DataMember(Name = "careerInfo")]
		public ActivityCareerInfoData CareerInfo;
		
		#endregion

		#region Activity data

		/// <summary>
		/// Keys are attribute ids written as numbers. ActivityUploadApiGatewayOperation parses them
		/// and leaves local-only attributes out of the uploaded body.
		/// </summary>
		[DataMember(Name = "timeseries")]
		public Dictionary<string, List<double>> Timeseries;

		[DataMember(Name = "pauses")]
		public List<ActivityPauseData> Pauses;
		
		[DataMember(Name = "laps")]
		public List<ActivityLapData> Laps;

		[DataMember(Name = "sensors")]
		public ActivitySensorsData SensorsData;

		[DataMember(Name = "realityLevelModified")]
		public bool RealityLevelModified;
		
		/// <summary>
		/// Serialized under the key pinTeleportUsed.
		/// </summary>
		[DataMember(Name = "pinTeleportUsed")]
		public bool RouteDistanceModified;
		
		[DataMember(Name = "powerSavingPercentage")]
		public double? PowerSavingPercentage;

		[DataMember(Name = "invalidStravaLiveSegmentPasses")]
		public List<ActivityInvalidLiveSegmentPassData> InvalidLiveSegmentPasses;

		#endregion
	}
}

#pragma warning restore 0618
