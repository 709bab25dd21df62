
/*
 * Wraps refreshed career info in a message whose field is readonly.
 */
namespace Sydenor.Backend.Career.CareerInfo
{
	public class CareerInfoRefreshedMessage
	{
		public readonly CareerInfoData careerInfo;
		
		public CareerInfoRefreshedMessage( CareerInfoData careerInfo ) {
			this.careerInfo = careerInfo;
		}
	}
}
