/*
 * Wraps histogram data in a message whose property stays publicly settable.
 */
namespace Sydenor.Backend.Career.Histogram
{
	public class CareerHistogramRefreshedMessage
	{
		public CareerHistogramData Histogram { get; set; }
		
		public CareerHistogramRefreshedMessage( CareerHistogramData histogram ) {
			this.Histogram = histogram;
		}
	}
}
