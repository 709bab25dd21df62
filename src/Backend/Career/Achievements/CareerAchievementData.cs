/*
 * Defines a serializable achievement record and extension methods that copy and query it. Each
 * field maps to the JSON key named in its DataMember attribute. Goal targets are kept in
 * GoalsDefinitions and current values in GoalsProgress, and the two are paired by goal id.
 * IsCompleted, IsStarted and IsInProgress read the StartedAt and UnlockedAt timestamps, where
 * DateTime.MinValue means the moment has not happened yet. IsCompleted can also add pending
 * in-session increments to the stored progress. DeepCopy builds new record, badge and goal
 * objects, so a copy can be changed without touching the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Sydenor.UI;
using Sydenor.Utils;

namespace Sydenor.Backend.Career.Achievements
{
	[Serializable]
	public class CareerAchievementData
	{
		[DataMember(Name = "userId")]
		public int UserId;
		
		[DataMember(Name = "id")]
		public string Id;

		[DataMember(Name = "successorOf")]
		public string PreviousAchievementId;
		
		[DataMember(Name = "title")]
		public string Title;
		
		[DataMember(Name = "description")]
		public string Description;
		[DataMember(Name = "notificationOnly")]
		public bool NotificationOnly;
		[DataMember(Name = "outdoor")]
		public bool IsOutdoor;
		[DataMember(Name = "badgeToReward")]
		public CareerBadgeData Badge;
		[DataMember(Name = "points")]
		public int CareerPointsReward;
		[DataMember(Name = "startedAt")]
		public DateTime StartedAt;
		[DataMember(Name = "unlockedAt")]
		public DateTime UnlockedAt;
		
		/// <summary>
		/// Target value per goal. IsCompleted and GetProgress compare these with the GoalsProgress
		/// entries that share the same Id.
		/// </summary>
		[DataMember(Name = "goalsToAchieve")]
		public List<CareerAchievementGoalData> GoalsDefinitions;
		
		[DataMember(Name = "goalsProgress")]
		public List<CareerAchievementGoalData> GoalsProgress;
	}
	
	
	//######################################################################################
	public static class CareerAchievementDataExtension
	{
		/// <summary>
		/// Null lists stay null, and each goal entry is copied through the goal overload, which
		/// maps a null entry to null.
		/// </summary>
		public static CareerAchievementData DeepCopy( this CareerAchievementData source ) {
			if(source == null) return null;

			return new CareerAchievementData {
				UserId = source.UserId,
				Id = source.Id,
				PreviousAchievementId = source.PreviousAchievementId,
				Title = source.Title,
				NotificationOnly = source.NotificationOnly,
				IsOutdoor = source.IsOutdoor,
				Badge = source.Badge?.DeepCopy(),
				CareerPointsReward = source.CareerPointsReward,
				StartedAt = source.StartedAt,
				UnlockedAt = source.UnlockedAt,
				GoalsDefinitions = source.GoalsDefinitions?.Select(g => g.DeepCopy()).ToList(),
				GoalsProgress = source.GoalsProgress?.Select(g => g.DeepCopy()).ToList(),
				Description = source.Description
			};
		}
		
		internal static CareerAchievementGoalData DeepCopy( this CareerAchievementGoalData source ) {
			if(source == null) return null;
			return new CareerAchievementGoalData {
				Id = source.Id,
				Value = source.Value
			};
		}
		
		internal static CareerBadgeData DeepCopy( this CareerBadgeData source ) {
			if(source == null) return null;
			return new CareerBadgeData() {
				Id = source.Id,
				Title = source.Title,
				Url = source.Url
			};
		}
        
        //##################################################################################
        public static bool IsCompleted(this CareerAchievementData thiz, Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> increments = null) {
            // A set unlock time settles the answer before any goal is looked at.
            if (thiz.UnlockedAt != DateTime.MinValue) return true;
            // Without increments, only the unlock time counts, so stored progress alone never
            // completes a record here; IsInProgress passes no increments.
            if (increments == null) return false;

            int goalsCompleted = 0;
            foreach (CareerAchievementGoalData definition in thiz.GoalsDefinitions) {
                foreach (CareerAchievementGoalData progress in thiz.GoalsProgress) {
                    if (progress.Id.Equals(definition.Id)) {
                        // The increment is found by turning the definition id into a goal name; a
                        // goal missing from the dictionary adds 0.
                        double increment = increments.TryGetValue(definition.Id.ToAchievementGoalName(), out CareerAchievementGoalData g)
                            ? g.Value
                            : 0;
                        // For example, target 100, stored 60 and increment 40 give 100, which is
                        // not below the target, so the goal counts as met.
                        if (progress.Value + increment < definition.Value) {
                            return false;
                        }
                        goalsCompleted++;
                    }
                }
            }
            
            // A definition with no matching progress entry is never counted, so the total falls
            // short and the result is false.
            return goalsCompleted == thiz.GoalsDefinitions.Count;
        }

        public static bool IsStarted( this CareerAchievementData thiz ) {
            return thiz.StartedAt != DateTime.MinValue;
        }
        
        public static bool IsInProgress( this CareerAchievementData thiz ) {
            return IsStarted(thiz) && !IsCompleted(thiz);
        }
        
        public static double GetProgress(this CareerAchievementData thiz )
        {
            // Get total goals value
            var totalValue = thiz.GoalsDefinitions.Sum(g => g.Value);
            
            // Get achieved goals values
            var achievedValue = thiz.GoalsProgress.Sum(p => p.Value);
            // Both sums are doubles, so definitions 100 and 50 with progress 30 and 45 give 75 /
            // 150 = 0.5. The ratio is not clamped, and a zero total yields NaN or infinity instead
            // of throwing.
            return  achievedValue / totalValue;
        }

        public static List<CareerAchievementData> DeepCopy( this List<CareerAchievementData> thiz ) {
	        return thiz.Select(a => a.DeepCopy()).ToList();
        }
	}
}
