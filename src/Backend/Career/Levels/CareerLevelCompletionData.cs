/*
 * Records a level id with a reach time and duration, defaulting to DateTime.MinValue and zero.
 */
using System;

namespace Sydenor.Backend.Career.Levels
{
	public class CareerLevelCompletionData
	{
		public string LevelId;
		public DateTime ReachedAt = DateTime.MinValue;
		public TimeSpan Duration = TimeSpan.Zero;
	}
}
