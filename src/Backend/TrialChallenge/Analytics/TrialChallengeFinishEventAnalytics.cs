/*
 * Builds and sends one analytics event about a finished trial task through a single data collector
 * created per instance. Each With method sets one parameter on that shared collector and returns
 * the instance, so calls chain. WithData fills task id, type and order from a task item. SendAsync
 * sends only when the task id has a value, and the collector is created with
 * WithClearAfterSent(true), so one instance is reused from run to run.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.TrialChallenge.Model;

using PeldaRia.Logging;

namespace Sydenor.Backend.TrialChallenge.Analytics
{
    [Obsolete("This analytic event is for GA only and will be remove near feature. Please use TrialChallengeManager.RegisterWelcomeChallengeContext method.")]
    public class TrialChallengeFinishEventAnalytics
    {
        public const string EventName = "tpch_activity_finished_event";

        public const string OrderParamName = "order";
        public const string TypeParamName = "type";
        public const string ChallengeTaskIdParamName = "challenge_task_id";
        public const string ActivityIdParamName = "activity_id";

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector dataCollector;

        public TrialChallengeFinishEventAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // A null manager makes the ?. expression null, and a manager whose
            // CreateEventDataCollector returns null gives the same result. In both cases the ??
            // throws ArgumentNullException.
            this.dataCollector = analyticEventManager?.CreateEventDataCollector(EventName)
                ?? throw new ArgumentNullException("analyticEventManager");

            this.dataCollector.WithClearAfterSent(true);
        }

        public TrialChallengeFinishEventAnalytics WithOrder(int order)
        {
            dataCollector.WithParameterValue(OrderParamName, order);

            return this;
        }

        public TrialChallengeFinishEventAnalytics WithChallengeTaskId(string challengeTaskId)
        {
            dataCollector.WithParameterValue(ChallengeTaskIdParamName, challengeTaskId);

            return this;
        }

        public TrialChallengeFinishEventAnalytics WithActivityId(Guid activityId)
        {
            dataCollector.WithParameterValue(ActivityIdParamName, activityId.ToString());

            return this;
        }

        public TrialChallengeFinishEventAnalytics WithData(TrialChallengeTaskItem data)
        {
            // data must be non-null because its properties are read directly. Id, type and order
            // are set through the same single-parameter methods that callers can use on their own.
            WithChallengeTaskId(data.Id)
                .WithType(data.TaskType)
                .WithOrder(data.Order);

            return this;
        }

        public TrialChallengeFinishEventAnalytics WithType(TrialChallengeTaskType type)
        {
            dataCollector.WithParameterValue(TypeParamName, type.ToAnalyticValue());

            return this;
        }

        public async Task SendAsync()
        {
            // Both checks must pass: the collector must report custom parameters and the challenge
            // task id must hold a value. Otherwise only a warning is logged and nothing is sent,
            // so an event filled without WithChallengeTaskId or WithData is dropped.
            if (dataCollector.HasCustomParams && dataCollector.ContainsAndHasValue(ChallengeTaskIdParamName))
            {
                await dataCollector.SendAsync();
            }
            else
            {
                Log.Warn($"Event {EventName} can not be send, cause: does not have require params");
            }
        }
    }
}
