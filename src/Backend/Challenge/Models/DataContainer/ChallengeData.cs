/*
 * Serializable challenge record built by ChallengeDataFactory and stored by ChallengeDao; Id is
 * inherited from RefreshableData.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Challenge.Models.DataContainer
{
	[Serializable]
	public class ChallengeData : RefreshableData
	{
		/// <summary>
		/// The factory reads both dates as UTC.
		/// </summary>
		public DateTime DateFrom;
		public DateTime DateTo;
		public string Title;
		public string Descshort;
		public string LogoUrl;
		public int RacersCount;
		public bool IsCompleted;
		public bool IsSigned;
		public ChallengeStatus Status;
		public int CareerPoints;
		public List<ChallengeSegmentData> ChallengeSegments;
	}
}
