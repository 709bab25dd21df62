/*
 * Wraps the two TrainingPeaks API operations for one user id. The import call lets every failure
 * reach the caller. The workouts-of-day call turns any failure other than
 * ApiNotAuthorizedException into a null result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class TrainingPeaksManager
    {
        private readonly int userId;

        public TrainingPeaksManager(int userId)
        {
            this.userId = userId;
        }

        public async Task<WorkoutData> ImportTrainingPeaksWorkoutById(ulong wodId, CancellationToken token)
        {
            var operation = new ApiOperationImportTrainingPeaksWorkout(userId, wodId);
            return await operation.SendAsync(token, false);
        }

        /// <summary>
        /// Callers must treat null as a failed request; only the not-authorized case reaches them
        /// as an exception.
        /// </summary>
        public async Task<IReadOnlyList<TrainingPeaksData>> GetTrainingPeaksWorkoutsOfDay(bool includeUnsupported, CancellationToken token)
        {
            try
            {
                var operation = new ApiOperationGetTrainingPeaksWorkoutsOfDay(userId, includeUnsupported);
                return await operation.SendAsync(token, true);
            }
            catch (ApiNotAuthorizedException e)
            {
                // Rethrown so the general catch below does not turn the authorization error into
                // null.
                throw e;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
