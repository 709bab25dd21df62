/*
 * Aggregates one round of API check attempts, holding success and failure counts, the minimum,
 * maximum and mean roundtrip times, and derived percentages.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public class CheckApiResult
    {
        public CheckApiResult(int numberOfSuccesses, int numberOfFailures, long minTime, long maxTime, long avgTime)
        {
            NumberOfSuccesses = numberOfSuccesses;
            NumberOfFailures = numberOfFailures;
            MinTime = minTime;
            MaxTime = maxTime;
            AvgTime = avgTime;
        }

        public int NumberOfSuccesses { get; }
        public int NumberOfFailures { get; }
        public int TotalCount => NumberOfSuccesses + NumberOfFailures;
        public long MinTime { get; }
        public long MaxTime { get; }
        public long AvgTime { get; }

        /// <summary>
        /// Percentage from 0 to 100, or 0 when there were no attempts. For example, 3 successes and
        /// 1 failure give 75.
        /// </summary>
        public double SuccessRation => 
            TotalCount != 0 ? (double)NumberOfSuccesses / TotalCount * 100 : 0;

        public double FailureRation => 
            TotalCount != 0 ? (double)NumberOfFailures / TotalCount * 100 : 0;
    }
}
