using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Utils;
using UnityEngine.Events;

namespace Sydenor.Backend.Career.Session
{
	/// <summary>
	/// Per-ride career state: accumulates pedalling and achievement points on top of the stored
	/// career total and raises level and achievement events.
	/// </summary>
	public class CareerTrainingSession
	{
		/// <summary>
		/// Starting estimate until a higher value arrives through UpdateEstimatedFtp.
		/// </summary>
		public const int DefaultEstimatedFtp = 50;

		public double EstimatedFtp { get; private set; } = DefaultEstimatedFtp;
		public Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> GoalsIncrements { get; private set; }

		/// <summary>
		/// Career points already stored before this ride; added to session points when checking
		/// level thresholds.
		/// </summary>
		private double careerPointsSeed;
		private bool applyIfc;
		private double pointsCoef;
		private double careerFtp;
		
		private CareerLevelData nextLevel;
		private int nextLevelIndex;

		private List<CareerAchievementData> sessionAchievements;
		private readonly List<CareerAchievementData> completedAchievements;
		private Dictionary<CareerInAppUpdateableAchievementsGoals, List<CareerAchievementData>> goalToAchievementsMapping;

		private WeakEvent<EventHandler<CareerAchievementData>> achievementCompleted;
		private WeakEvent<EventHandler<CareerLevelChange>> careerLevelChanged;

		private readonly ICareerStatusProvider infoProvider;

		#region Events
		/// <summary>
		/// Level is changed due to completing required career points within this session
		/// </summary>
		public event EventHandler<CareerLevelChange> CareerLevelChanged {
			add => careerLevelChanged += value;
			remove => careerLevelChanged -= value;
		}
		
		/// <summary>
		/// Achievement completed - goals achieved
		/// </summary>
		public event EventHandler<CareerAchievementData> AchievementCompleted
		{
			add => achievementCompleted += value;
			remove => achievementCompleted -= value;
		}
		#endregion
		
		/// <summary>
		/// Caches career info immediately so levels are available before Start; Start reloads
		/// again.
		/// </summary>
		public CareerTrainingSession( ICareerStatusProvider careerInfoProvider ) {
			infoProvider = careerInfoProvider;
			State = CareerTrainingSessionState.Initialized;
			sessionAchievements = new List<CareerAchievementData>();
			completedAchievements = new List<CareerAchievementData>();

			ReloadCachedInfo();
		}
		
		/// <summary>
		/// Career points overall calculated as PedallingPoints + AchievementsPoints
		/// </summary>
		public double CareerPoints => PedallingPoints + AchievementsPoints;
		
		/// <summary>
		/// Points collected only from pedalling
		/// </summary>
		[PublicAPI] public double PedallingPoints{ get; private set; }
		
		
		/// <summary>
		/// Sum of points collected from achievements
		/// </summary>
		[PublicAPI] public double AchievementsPoints { get; private set; }
		
		
		/// <summary>
		/// Career FTP computed as maximal FTP of last configuration and peak ftp from current session
		/// </summary>
		[PublicAPI] public double CareerFtp => Math.Max(careerFtp, EstimatedFtp);

		/// <summary>
		/// Current career level
		/// </summary>
		[PublicAPI] public CareerLevelData CurrentLevel { get; private set; }
		
		[PublicAPI] public int CurrentLevelIndex { get; private set; }


		/// <summary>
		/// Session achievements
		/// </summary>
		[PublicAPI] public List<CareerAchievementData> SessionAchievements => sessionAchievements;
		/// <summary>
		/// Completed achievements data list
		/// </summary>
		[PublicAPI] public IReadOnlyList<CareerAchievementData> CompletedAchievements => completedAchievements;

		/// <summary>
		/// Current training session State
		/// </summary>
		[PublicAPI] public CareerTrainingSessionState State { get; private set; }
		/// <summary>
		/// Session start date
		/// </summary>
		[PublicAPI] public DateTime StartTimeUtc { get; private set; }

		/// <summary>
		/// True if is running - is not initialized, and is not terminated yet
		/// </summary>
		[PublicAPI]
		public bool IsRunning => State == CareerTrainingSessionState.Running;

		/// <summary>
		/// True if session is terminated
		/// </summary>
		[PublicAPI]
		public bool IsTerminated => State == CareerTrainingSessionState.Terminated;

		/// <summary>
		/// Updates estimated FTP
		/// </summary>
		[PublicAPI]
		public bool UpdateEstimatedFtp(double estimatedFtp) {
			// Ignored unless running. The estimate only ever rises, and it also raises the cached
			// career FTP used for points.
			if (State != CareerTrainingSessionState.Running) return false;
			
			if (EstimatedFtp < estimatedFtp) EstimatedFtp = estimatedFtp;
			if( EstimatedFtp > careerFtp ) careerFtp = EstimatedFtp;
			
			return true;
		}

		/// <summary>
		/// Updates in-ride points and returns IF
		/// </summary>
		[PublicAPI]
		public bool UpdateInRidePoints(ActivityPowerBuffer powerBuffer, double deltaTime, out double intensityFactorOut) {
			// Points from pedalling
			if (State != CareerTrainingSessionState.Running) {
				intensityFactorOut = 0.0;
				return false;
			}

			// Points use both the latest power sample and the 30-second moving average.
			double movingAveragePower = powerBuffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan30Seconds);
			double pointsIncrement = CareerHelper.CalculateCareerPoints(powerBuffer.LastValue, movingAveragePower, deltaTime, careerFtp, applyIfc, pointsCoef, out intensityFactorOut);

			var pointsChange = new CareerPointsChange(PedallingPoints, PedallingPoints + pointsIncrement);
			// Only a positive increment is stored, so a zero or negative result never lowers
			// points or triggers a level check.
			if( pointsChange.ValueDiff > 0.0 ) {
				PedallingPoints = pointsChange.NewValue;
				CheckLevelCompletion();
			}

			return true;
		}
		

		/// <summary>
		/// Checks if a next level is reached
		/// </summary>
		private void CheckLevelCompletion() {
				// Level progress is the stored total plus this session, e.g. seed 900 plus 120
				// session points reaches a 1000-point level.
				double preferedPoints = careerPointsSeed + CareerPoints;
				// With no next level the requirement is double.MaxValue, so no level-up can fire.
				double requiredPoints = nextLevel?.CareerPoints ?? Double.MaxValue;
				if( nextLevel != null && CurrentLevel != null && preferedPoints >= requiredPoints ) {
					// Old and new values are captured first because ReloadCachedLevels overwrites
					// them.
					CareerLevelData oldLevel = CurrentLevel;
					CareerLevelData newLevel = nextLevel;
					int oldLevelIndex = CurrentLevelIndex;
					int newLevelIndex = nextLevelIndex;
					
					// Reload happens before the event so handlers already see the new current and
					// next level.
					ReloadCachedLevels();
					careerLevelChanged?.Call(this, new CareerLevelChange(oldLevel, oldLevelIndex, newLevel, newLevelIndex, infoProvider.GetCurrentMainLevel(out int _)));
				}
		}

		/// <summary>
		/// Updates achievements from in-ride sample
		/// </summary>
		[PublicAPI]
		public bool UpdateAchievements( CareerAchievementSampleAttribute sample, Dictionary<string, double> values) {

			if (!IsRunning) return false;

			// A sample type with no rules counts as handled and still returns true.
			if (!CareerHelper.AchievemenstGoalsRulesMap.TryGetValue(sample, out var goalsList)) return true;
			
			foreach( CareerAchievementGoalCalculationRule rule in goalsList ) {
				// Rules are applied only for goals used by at least one session achievement.
				if (GoalsIncrements.TryGetValue(rule.Name, out var incrementDataRef)) {
					rule.CalculationFunc(incrementDataRef, values);
				}
			}

			CheckAchievementsCompletion();
			
			return true;
		}

		/// <summary>
		/// Checks for achievements completion status
		/// </summary>
		private void CheckAchievementsCompletion() {
			foreach( CareerAchievementData achievement in sessionAchievements ) {
				// Each achievement completes once per session; completed ones are skipped on later
				// samples.
				if(completedAchievements.Contains(achievement)) continue;
				if( achievement.IsCompleted(GoalsIncrements) ) {
					achievement.UnlockedAt = DateTimeUtils.Now;
					// Progress entries are replaced by the goal definitions, so the achievement
					// shows its targets as reached.
					achievement.GoalsDefinitions.ForEach(gd => achievement.GoalsProgress.ReplaceWhere(gd, g => g.Id.Equals(gd.Id)));
					completedAchievements.Add(achievement);
					AchievementsPoints += achievement.CareerPointsReward;
					achievementCompleted?.Call( this, achievement);
					// Achievement rewards can push the total over a level threshold, so level
					// completion is checked right after each reward.
					CheckLevelCompletion();
				}
			}
		}


		/// <summary>
		/// Starts a session - must be called after properly configuring session
		/// </summary>
		[PublicAPI]
		public bool Start() {
			// Only starts from Initialized, so a session cannot be restarted after termination.
			if (State != CareerTrainingSessionState.Initialized) return false;
			
			// Reloads status and achievements so the ride begins from the latest career data.
			ReloadCachedInfo();
			ReloadCachedAchievements();

			State = CareerTrainingSessionState.Running;
			StartTimeUtc = DateTimeUtils.Now;
			
			return true;
		}

		/// <summary>
		/// Stops session, unsubscribes from events
		/// </summary>
		[PublicAPI]
		public void Terminate() {
			State = CareerTrainingSessionState.Terminated;
		}

		private void ReloadCachedInfo() {
			CareerInfoData info = infoProvider.GetCareerInfo();
			// Without career info the previous cached values remain in place.
			if (info == null) return;
			
			careerPointsSeed = info.CareerPointsOverall;
			careerFtp = info.CareerFtp;
			applyIfc = info.IntensityFactorComputation;
			pointsCoef = info.CareerPointsCoefficient;
			ReloadCachedLevels();
		}

		private void ReloadCachedLevels() {
			CurrentLevel = infoProvider.GetCurrentLevel(out int outCurrentIdx);
			CurrentLevelIndex = outCurrentIdx;
			nextLevel = infoProvider.GetNextLevel(out nextLevelIndex);
		}

		private void ReloadCachedAchievements() {
			// Keeps only indoor, not yet completed achievements that have at least one goal
			// updatable in the app.
			sessionAchievements = infoProvider.GetCareerAchievements(a => 
				!a.IsOutdoor
				&& !a.IsCompleted()
				&& Enum.GetValues(typeof(CareerInAppUpdateableAchievementsGoals)).Cast<CareerInAppUpdateableAchievementsGoals>().ToList()
					.Any(g => a.GoalsDefinitions.Any(d => d.Id.Equals(g.ConvertToString()))));
			
			// Without achievements the session list and GoalsIncrements are left empty, since
			// UpdateAchievements reads both.
			if (sessionAchievements == null) sessionAchievements = new List<CareerAchievementData>();
			
			goalToAchievementsMapping = new Dictionary<CareerInAppUpdateableAchievementsGoals, List<CareerAchievementData>>();
			GoalsIncrements = new Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData>();

			sessionAchievements.ForEach(a => {
				foreach (var achievementGoalData in a.GoalsDefinitions) {
					CareerInAppUpdateableAchievementsGoals goalKey = achievementGoalData.Id.ToAchievementGoalName();
					if (!goalToAchievementsMapping.TryGetValue(goalKey, out List<CareerAchievementData> achievementsList)) {
						achievementsList = goalToAchievementsMapping[goalKey] = new List<CareerAchievementData>();
					}
					achievementsList.Add(a);
					// Each goal key has one shared increment starting at zero; achievements with
					// the same goal share its progress.
					GoalsIncrements[goalKey] = new CareerAchievementGoalData(){Id = achievementGoalData.Id, Value = 0.0};
				}
			});
		}
	}
}
