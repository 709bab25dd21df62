/*
 * Lists training plans and fetches, joins or leaves one plan by id; each call is asynchronous,
 * takes an optional cancellation token, and the join and leave calls return a TrainingPlanDetail.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.Backend.TrainingPlan
{
    public interface ITrainingPlanManager
    {
        Task<IReadOnlyList<TrainingPlanItem>> GetTrainingPlansAsync(CancellationToken ct = default);
        Task<TrainingPlanDetail> GetTrainingPlanDetailAsync(int trainingPlanId, CancellationToken ct = default);
        Task<TrainingPlanDetail> RegisterAsync(int trainingPlanId, CancellationToken ct = default);
        Task<TrainingPlanDetail> LeaveAsync(int trainingPlanId, CancellationToken ct = default);
    }
}
