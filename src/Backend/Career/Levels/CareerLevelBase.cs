/*
 * Shared serializable level fields: id, title and badge, read from JSON keys.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Levels
{
	[Serializable]
	public class CareerLevelBase
	{
		[DataMember(Name = "id")]
		public string Id;
		
		[DataMember(Name = "title")]
		public string Title;
		
		[DataMember(Name = "badge")]
		public CareerBadgeData BadgeData;
	}
}
