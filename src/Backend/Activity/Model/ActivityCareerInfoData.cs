/*
 * Career figures sent with an activity, with the wire names set by DataMember.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity.Model
{
	public class ActivityCareerInfoData
	{
		[DataMember(Name = "experience")]
		public int CareerPoints;
		
		[DataMember(Name = "careerFtp")]
		public double CareerFtp;
		
		[DataMember(Name = "experienceChecksum")]
		public uint CareerPointsChecksum;
	}
}
