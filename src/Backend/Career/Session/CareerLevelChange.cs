/*
 * Describes a level move as the old and new level with their indexes and the main level current at
 * that time, and pairs that description with a user id in a message. Every property is get-only
 * and set once in its constructor.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
	public class CareerLevelChange
	{
		public CareerLevelChange( CareerLevelData oldLevel, int oldIdx, CareerLevelData newLevel, int newIx, CareerMainLevelData currentMainLevel )
		{
			OldLevel = oldLevel;
			OldLevelIndex = oldIdx;
			NewLevel = newLevel;
			NewLevelIndex = newIx;
			CurrentMainLevel = currentMainLevel;
		}
		
		public CareerLevelData OldLevel { get; }
		public int OldLevelIndex { get; }
		public CareerLevelData NewLevel { get; }
		public int NewLevelIndex { get; }

		public CareerMainLevelData CurrentMainLevel { get; }
	}
	
	public class CareerLevelChangedMessage
	{
		public int UserId { get; }
		public CareerLevelChange LevelChangeInfo { get; }
		
		public CareerLevelChangedMessage(int userId, CareerLevelChange levelChange)
		{
			UserId = userId;
			LevelChangeInfo = levelChange;
		}
	}
}
