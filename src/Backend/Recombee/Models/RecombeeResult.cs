/*
 * Pairs a result with its recommendation id, which RecommendRideNextRoute accepts back to fetch
 * the next item.
 */
namespace Sydenor.Backend.Recombee.Models
{
	public class RecombeeResult<T>
	{
		public string RecommId { get; }
		
		public T Result { get; }
		
		public RecombeeResult(string recommId, T result)
		{
			RecommId = recommId;
			Result = result;
		}
	}
}
