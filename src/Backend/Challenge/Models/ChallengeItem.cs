/*
 * Read-only view of one challenge, copied field by field from a ChallengeData container. Segments
 * become ChallengeSegmentItem objects in a new list, so later changes to the container don't reach
 * the view. A null segment list becomes an empty read-only list, so ChallengeSegments is never
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Models.DataContainer;

namespace Sydenor.Backend.Challenge.Models
{
	public class ChallengeItem
	{
		public ChallengeItem(ChallengeData container)
		{
			// A null container throws ArgumentNullException.
			if (container == null) {
				throw new ArgumentNullException("ChallengeItem cannot be created because container is null.");
			}

			Id = container.Id;
			DateFrom = container.DateFrom;
			DateTo = container.DateTo;
			Title = container.Title;
			Descshort = container.Descshort;
			LogoUrl = container.LogoUrl;
			RacersCount = container.RacersCount;
			IsCompleted = container.IsCompleted;
			IsSigned = container.IsSigned;
			Status = container.Status;
			CareerPoints = container.CareerPoints;
			// Each segment goes through ChallengeSegmentItem, which throws for a type other than
			// route or workout.
			ChallengeSegments = container.ChallengeSegments != null ?
					container.ChallengeSegments.Select(ch => new ChallengeSegmentItem(ch)).ToList().AsReadOnly() :
					new List<ChallengeSegmentItem>().AsReadOnly();
			
		}

		public int Id { get; }
		public DateTime DateFrom { get; }
		public DateTime DateTo { get; }
		public string Title { get; }
		public string Descshort { get; }
		public string LogoUrl { get; }
		public int RacersCount { get; }
		public bool IsCompleted { get; }
		public bool IsSigned { get; }
		public ChallengeStatus Status { get; }
		public int CareerPoints { get; }
		public IReadOnlyList<ChallengeSegmentItem> ChallengeSegments { get; }
	}
}
