/*
 * Wraps a list of levels in a message whose field reference is readonly.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Career.Levels
{
	public class CareerLevelsRefreshedMessage
	{
		public readonly List<CareerLevelData> Levels;

		public CareerLevelsRefreshedMessage( List<CareerLevelData> levels ) {
			this.Levels = levels;
		}
	}
}
