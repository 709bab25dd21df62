/*
 * Shared search settings: a category id and a result limit that defaults to 50.
 */
namespace Sydenor.Backend.Category
{
	public abstract class BaseSearchFilter 
	{
		public const int DefaultLimit = 50;

		public int CategoryId { get; set; }
		public int Limit { get; set; } = DefaultLimit;
	}
}
