/*
 * Pairs a goal name with a callback that updates one goal's data from a dictionary of named sample
 * values; the constructor throws ArgumentNullException on a null callback. Goal data holds an id
 * and a numeric value, serialized as goalId and value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Achievements
{
	public class CareerAchievementGoalCalculationRule
	{
		public CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals name, Action<CareerAchievementGoalData, Dictionary<string, double>> calculationFunc)
		{
			Name = name;
			CalculationFunc = calculationFunc ?? throw new ArgumentNullException( nameof(calculationFunc), "The calculation function cannot be null!" );
		}
		public CareerInAppUpdateableAchievementsGoals Name { get; }
		public Action<CareerAchievementGoalData, Dictionary<string, double>> CalculationFunc { get; }
	}
	

	[Serializable]
	public class CareerAchievementGoalData
	{
		[DataMember(Name = "goalId")]
		public string Id;
		
		[DataMember(Name = "value")]
		public double Value;
	}
}
