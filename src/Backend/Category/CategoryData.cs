/*
 * A plain category record parsed from the API, with flags for running and cycling suitability.
 */
using Sydenor.Utils;

namespace Sydenor.Backend.Category
{
	public class CategoryData
	{
		public int Id;
		public string Name;
		public string PictureUrl;
		[ObsoleteRunningMode]
		public bool SuitableForRunning;
		[ObsoleteRunningMode]
		public bool SuitableForCycling;

		[ObsoleteRunningMode]
		public bool FilterOnlyCyclingSport()
		{
			return SuitableForCycling || !SuitableForRunning;
		}
	}
}
