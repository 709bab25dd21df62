/*
 * Implements ICareerStatusProvider by forwarding each call to a CareerManager that is held only
 * through a weak reference. The provider therefore does not keep the manager alive. Once the
 * manager has been collected, every getter returns null, and the ones with an out index report -1.
 * Each getter reads the target once into a local, so one call works with a single manager
 * instance.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Career.Session
{
	public class CareerManagerCareerStatus: ICareerStatusProvider
	{
		public CareerManagerCareerStatus( CareerManager manager )
		{
			if( manager == null) throw new ArgumentNullException(nameof(manager));
			// A weak reference lets the manager be collected even while this provider is still
			// referenced.
			weakManager = new WeakReference<CareerManager>(manager);
		}
		
		public CareerInfoData GetCareerInfo() => Manager?.GetCareerInfo();
		
		public CareerLevelData GetCurrentLevel( out int currentLevelIndex ) {
			// The target is read once, so the null check and the forwarded call see the same
			// instance.
			CareerManager manager = Manager;
			if( manager == null ) {
				currentLevelIndex = -1;
				return null;
			}
			
			return manager.GetCurrentLevel(out currentLevelIndex);
		}

		public CareerLevelData GetNextLevel( out int nextLevelIndex ) {
			CareerManager manager = Manager;
			if( manager == null ) {
				nextLevelIndex = -1;
				return null;
			}
			
			return manager.GetNextLevel(out nextLevelIndex);
		}

		/// <summary>
		/// The filter is passed to the manager unchanged; null is returned when the manager is
		/// gone.
		/// </summary>
		public List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null) => Manager?.GetCareerAchievements(filter);

		public CareerMainLevelData GetCurrentMainLevel( out int currentMainLevelIndex ) {
			CareerManager manager = Manager;
			if( manager == null ) {
				currentMainLevelIndex = -1;
				return null;
			}
			
			return manager.GetCurrentMainLevel(out currentMainLevelIndex);
		}


		/// <summary>
		/// Returns null when TryGetTarget finds the manager already collected.
		/// </summary>
		private CareerManager Manager {
			get {
				if( !weakManager.TryGetTarget(out CareerManager manager) ) return null;
				return manager;
			}
		}
		
		private readonly WeakReference<CareerManager> weakManager;
	}
}
