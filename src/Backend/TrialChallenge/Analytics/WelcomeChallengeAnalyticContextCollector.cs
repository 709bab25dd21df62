/*
 * Analytics context for the welcome challenge that attaches task and activity details to the
 * task-started and task-completed events. Init registers which events it applies to. Each With
 * method adds one parameter and returns the collector, so calls can be chained.
 */
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge.Analytics
{
	[UsedImplicitly]
	public class WelcomeChallengeAnalyticContextCollector : BaseGenericAnalyticsContextDataCollector
	{
		public override string ContextName => "welcome_challenge_context";

		public override void Init(IAnalyticContextDataCollector contextDataCollector)
		{
			base.Init(contextDataCollector);

			DataCollector
				.WithApplyFor("welcome_challenge_task_started")
				.WithApplyFor("welcome_challenge_task_completed");

		}

		public WelcomeChallengeAnalyticContextCollector WithTaskId(int taskId)
		{
			DataCollector.WithParameterValue("task_id", taskId);
			return this;
		}

		public WelcomeChallengeAnalyticContextCollector WithTotalTask(int totalTaskCount)
		{
			DataCollector.WithParameterValue("total_tasks", totalTaskCount);
			return this;
		}

		public WelcomeChallengeAnalyticContextCollector WithTaskType(TrialChallengeTaskType taskType)
		{
			// The task type is converted with ToContextAnalyticValue before it is stored.
			DataCollector.WithParameterValue("task_type", taskType.ToContextAnalyticValue());
			return this;
		}

		public WelcomeChallengeAnalyticContextCollector WithActivityId(System.Guid activitySessionId)
		{
			// The Guid is stored in its default string form.
			DataCollector.WithParameterValue("activity_id", activitySessionId.ToString());
			return this;
		}
	}
}
