/*
 * Spaces retries with exponential back-off: after a run, the next retry is allowed once 2^numTries
 * seconds have passed, and numTries grows by one per allowed retry, up to max.
 */
using System;

namespace Sydenor.Backend.Utils
{
	public class ExpRetryCheck
	{
		private int start;
		private int max;
		private int numTries;
		private DateTime lastRun;

		public ExpRetryCheck(int start, int max, bool failed = false)
		{
			if (start < 0)
			{
				throw new ArgumentException("start");
			}

			if (start >= max)
			{
				throw new ArgumentException("start must be less than max");
			}

			this.start = start;
			this.max = max;
			Reset();

			if (failed)
			{
				SetJustRan();
			}
		}

		public int NumTries => numTries;

		public bool CheckRetry()
		{
			// numTries is -1 until the first run, so the first check passes at once. For example,
			// start 1 and max 3 give waits of 2, 4, 8, 8 s.
			if (numTries >= 0)
			{
				var nextTry = TimeSpan.FromSeconds(1 << numTries);
				if (!CheckLastRun(nextTry))
				{
					return false;
				}

				numTries = Math.Min(numTries + 1, max);
			}

			SetJustRan();
			return true;
		}

		public void Reset()
		{
			numTries = -1;
			lastRun = DateTime.MinValue;
		}

		public void SetJustRan()
		{
			lastRun = DateTimeUtils.Now;
			if (numTries < 0)
			{
				numTries = start;
			}
		}

		private bool CheckLastRun(TimeSpan delay)
		{
			return (lastRun + delay) < DateTimeUtils.Now;
		}
	}
}
