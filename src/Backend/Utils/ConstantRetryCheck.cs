/*
 * Limits a repeated action to at most once per fixed interval inside an optional UTC time window,
 * reading the clock from an injected provider. Activate sets the interval and window and arms the
 * check. Callers poll CheckRetry, which is true only once Start is reached, End has not passed and
 * the interval since the last true result has elapsed. Stop, or a poll after End, disarms it until
 * Activate runs again.
 */
using System;
using Sydenor.Backend.Utils.DateTimeHelper;
using Caliburn.Micro;

namespace Sydenor.Backend.Utils
{
	public class ConstantRetryCheck
	{
		public DateTime Start { get; private set; } = DateTime.MinValue;
		public DateTime End { get; private set; } = DateTime.MaxValue;

		private readonly ICurrentDateTimeProvider currentDateTimeProvider;

		private DateTime nextRun;
		public TimeSpan? Interval { get; private set; }
		public bool Active { get; private set; }

		public ConstantRetryCheck(ICurrentDateTimeProvider currentDateTimeProvider)
		: this(null, null, null, currentDateTimeProvider)
		{
		}

		public ConstantRetryCheck(TimeSpan interval, ICurrentDateTimeProvider currentDateTimeProvider)
		: this(interval, null, null, currentDateTimeProvider)
		{
		}

		public ConstantRetryCheck(TimeSpan interval, DateTime start, ICurrentDateTimeProvider currentDateTimeProvider)
		: this(interval, start, null, currentDateTimeProvider)
		{
		}

		public ConstantRetryCheck(TimeSpan? interval, DateTime? start, DateTime? end, ICurrentDateTimeProvider currentDateTimeProvider)
		{
			// A null provider falls back to the instance registered in Caliburn.Micro's IoC
			// container.
			this.currentDateTimeProvider = currentDateTimeProvider ?? IoC.Get<ICurrentDateTimeProvider>();
			Active = false;

			if (interval.HasValue)
			{
				Activate(interval, start, end);
			}
		}

		public bool CheckRetry()
		{
			if (!Active)
			{
				return false;
			}

			if (!Interval.HasValue)
			{
				return false; // should never happens
			}

			if (Start > currentDateTimeProvider.GetNow())
			{
				return false;
			}

			if (End < currentDateTimeProvider.GetNow())
			{
				// stop retry after a specified time
				Active = false;
				return false;
			}

			// Activate sets nextRun to Start, so the first poll at or after Start passes. With a
			// 10 s interval, a true result at t sets nextRun to t+10 s: a poll at t+5 s is false
			// and one at t+10 s is true.
			if (nextRun != DateTime.MinValue && nextRun > currentDateTimeProvider.GetNow())
			{
				return false;
			}

			nextRun = currentDateTimeProvider.GetNow() + Interval.Value;
			return true;
		}

		public void Activate(TimeSpan? interval = null, DateTime? start = null, DateTime? end = null)
		{
			// A null interval keeps the previously set Interval, so Activate() re-arms with the
			// old interval; if none was ever set, it only deactivates.
			if (interval.HasValue)
			{
				Interval = interval;
			}
			if (!Interval.HasValue)
			{
				Active = false;
				return;
			}

			if (Interval.Value.TotalSeconds < 0)
			{
				throw new ArgumentException("interval must be greater then 2 seconds.");
			}

			// validate UTC
			if (start.HasValue && start.Value.Kind != DateTimeKind.Utc) { throw new ArgumentException("start is not in UTC format."); }
			if (end.HasValue && end.Value.Kind != DateTimeKind.Utc) { throw new ArgumentException("end is not in UTC format."); }

			// validate start and end times
			if (start.HasValue && end.HasValue && start >= end)
			{
				throw new ArgumentException("start must be less than end");
			}

			Start = start ?? currentDateTimeProvider.GetNow();
			End = end ?? DateTime.MaxValue;

			nextRun = Start;

			Active = true;
		}

		public void Stop()
		{
			Active = false;
		}
	}
}
