/*
 * Published by ChallengeDataProvider after each successful fetch, carrying the filtered list as
 * ChallengeItem views.
 */
using Sydenor.Backend.Challenge.Models;
using System.Collections.Generic;

namespace Sydenor.Backend.Challenge
{
	public class ChallengesRefreshedMessage 
	{
		public readonly IReadOnlyList<ChallengeItem> Challenges;

		public ChallengesRefreshedMessage(IReadOnlyList<ChallengeItem> challenges)
		{
			Challenges = challenges;
		}
	}
}
