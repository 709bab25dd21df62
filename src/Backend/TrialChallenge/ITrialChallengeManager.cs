/*
 * Trial challenge access: GetTrialChallenge may return null, completed tasks are saved and listed
 * as strings, and one session id ties a started task to its finished activity.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
	public interface ITrialChallengeManager
	{
		bool AllCompleted { get; }
		bool AllCompletedOnStart { get; }

		void Init();

		[CanBeNull]
		TrialChallengeItem GetTrialChallenge();

		Task SaveCompletedTaskAsync(TrialChallengeTaskItem task);

		IReadOnlyCollection<string> GetCompletedTasks();

		void StartTrialChallengeTask(TrialChallengeTaskItem taskData, System.Guid sessionId);
		Task FinishChallengeTaskActivity(IAnalyticTraining training, System.Guid sessionId);

		string GetChallengeDetailUrl(TrialChallengeTaskItem trialChallengeTask);
	}
}
