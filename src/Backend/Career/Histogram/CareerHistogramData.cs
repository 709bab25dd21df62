/*
 * Holds two numeric lists, read from the levels and percentile JSON keys.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Histogram
{
	public class CareerHistogramData
	{
		[DataMember(Name = "levels")]
		public System.Collections.Generic.List<double> Levels;
		[DataMember(Name = "percentile")]
		public System.Collections.Generic.List<double> Percentiles;
	}
}
