/*
 * Holds one finished segment attempt together with the personal-record and best times it is judged
 * against.
 */
using Sydenor.Backend.User;
using System;

namespace Sydenor.UI.Training.LiveSegment
{
	public class LiveSegmentResult : IEquatable<LiveSegmentResult>, IComparable<LiveSegmentResult>
	{
		public long SegmentId { get; set; }
		public string Name { get; set; }
		public double LengthMeters { get; set; }
		public int AscentMeters { get; set; }
		public double AverageGrade { get; set; }

		public double Time { get; set; }
		public double TimePr { get; set; }
		public double TimeBest { get; set; }

		public UserGender RiderGender { get; set; }
		/// <summary>
		/// With Time 95 and TimePr 100 the difference is −5, so this is true. Any NaN makes the
		/// comparison false.
		/// </summary>
		public bool OvercomePr => Time - TimePr < 0;
		public bool OvercomeBest => Time - TimeBest < 0;
		public bool IsValid => !double.IsNaN(Time);

		/// <summary>
		/// Equality and hashing use SegmentId alone, so results for the same segment count as equal
		/// whatever their times.
		/// </summary>
		public bool Equals(LiveSegmentResult other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return SegmentId == other.SegmentId;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return obj.GetType() == GetType() && Equals((LiveSegmentResult)obj);
		}

		public override int GetHashCode()
		{
			return SegmentId.GetHashCode();
		}

		/// <summary>
		/// Ordering uses Time instead. NaN times, and a null other, sort after every valid time,
		/// and two NaN times compare as equal.
		/// </summary>
		public int CompareTo(LiveSegmentResult other)
		{
			if (double.IsNaN(Time) && (other == null || double.IsNaN(other.Time))) return 0;
			if (double.IsNaN(Time)) return 1;
			if (other == null || double.IsNaN(other.Time)) return -1;

			return Time.CompareTo(other.Time);
		}
	}
}
