/*
 * Holds one Recombee recommendation's item properties. Each settable property carries a
 * RecombeeNameAttribute that names its key in the recommendation's value map, and
 * RecombeeUtils.ToRecombeeItem fills the properties by that name through reflection. Properties
 * without the attribute are computed views over the raw strings. A missing key leaves the default,
 * which is null for every property except SydenorId, which stays 0.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Recombee.Models
{
	public class RecombeeItemData
	{
		/// <summary>
		/// This key does not come from the item's properties: ToRecombeeItem copies the
		/// recommendation's Id into the itemId key before mapping.
		/// </summary>
		[RecombeeName("itemId")]
		public string ItemId { get; set; }

		[RecombeeName("averageSlopeInDegrees")]
		public long? AverageSlopeInDegrees { get; set; }

		[RecombeeName("countryCode")]
		public string CountryCode { get; set; }

		/// <summary>
		/// Splits the comma-separated codes, so DE,AT gives DE and AT; null when CountryCode is
		/// null, and the entries are not trimmed.
		/// </summary>
		public IEnumerable<string> CountryCodes => CountryCode?.Split(',');

		[RecombeeName("createdByUsername")]
		public string CreatedByUsername { get; set; }

		[RecombeeName("distanceInMeters")]
		public double? DistanceInMeters { get; set; }

		[RecombeeName("duration")]
		public double? Duration { get; set; }

		[RecombeeName("elevationInMeters")]
		public double? ElevationInMeters { get; set; }

		[RecombeeName("entityType")]
		public string EntityTypeString { get; set; }

		/// <summary>
		/// Parses the raw string without regard to case, so route gives Route; Enum.Parse throws
		/// when the string is null or names no member.
		/// </summary>
		public RecombeeEntityType EntityType => (RecombeeEntityType)Enum.Parse(typeof(RecombeeEntityType), EntityTypeString, true);

		[RecombeeName("eventType")]
		public string EventTypeString { get; set; }

		/// <summary>
		/// Unlike EntityType, an empty or null string gives null instead of throwing; an unknown
		/// name still throws.
		/// </summary>
		public RecombeeEventType? EventType => string.IsNullOrEmpty(EventTypeString)
			? null
			: (RecombeeEventType?)Enum.Parse(typeof(RecombeeEventType), EventTypeString, true);

		[RecombeeName("filterTags")]
		public IEnumerable<string> FilterTags { get; set; }

		[RecombeeName("if")]
		public double? IF { get; set; }

		[RecombeeName("intervalType")]
		public long? IntervalType { get; set; }

		[RecombeeName("maxVideoQuality")]
		public long? MaxVideoQuality { get; set; }

		[RecombeeName("name")]
		public string Name { get; set; }

		[RecombeeName("np")]
		public double? NP { get; set; }

		[RecombeeName("rating")]
		public long? Rating { get; set; }

		[RecombeeName("restrictions")]
		public IEnumerable<string> Restrictions { get; set; }

		[RecombeeName("sydenorId")]
		public long SydenorId { get; set; }

		[RecombeeName("sports")]
		public IEnumerable<string> Sports { get; set; }

		[RecombeeName("startDateTime")]
		public DateTime? StartDateTime { get; set; }

		[RecombeeName("stravaLiveSegmentsCount")]
		public long? StravaLiveSegmentsCount { get; set; }

		[RecombeeName("supportsAugmentedReality")]
		public bool? SupportsAugmentedReality { get; set; }

		[RecombeeName("thumbnail")]
		public string Thumbnail { get; set; }

		[RecombeeName("tss")]
		public double? TSS { get; set; }

	}
}
