/*
 * Serializable record of one unit in a plan; the DataMember names give the wire keys, so
 * DurationSecond binds to the key durationSeconds.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.TrainingPlan.Model
{
	public class TrainingPlanUnitData
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }
		
		[DataMember(Name = "unitId")]
		public int UnitId { get; set; }
		
		[DataMember(Name = "unitType")]
		public TrainingPlanUnitType UnitType { get; set; }
		
		[DataMember(Name = "durationSeconds")]
		public int DurationSecond { get; set; }
		
		[DataMember(Name = "order")]
		public int Order { get; set; }
		
		[DataMember(Name = "finished")]
		public bool Finished { get; set; }
	}
}
