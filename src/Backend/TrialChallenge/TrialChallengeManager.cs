/*
 * Fetches the trial challenge from the gateway, hands it to a cache with a refresh span of one day
 * (one minute when AppConfig.AlwaysSchedule is set), and tracks completed task ids in a local
 * store. Init refreshes the data, records whether everything was already done, then resends
 * completions that were stored but never confirmed sent. A task run goes StartTrialChallengeTask,
 * then FinishChallengeTaskActivity with the same session id. A run finished at full completion
 * sends analytics, stores the task id locally and notifies the server. The raw payload, the built
 * item and the completed-id set are shared fields that refresh, save and finish all update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NLog;

using Caliburn.Micro;

using Sydenor.Backend.Utils;

using Sydenor.Backend.Http.RequestManager;

using Sydenor.Backend.TrialChallenge.Api;
using Sydenor.Backend.Http;

using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.TrialChallenge.Model.DataContainer;

using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Settings;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Challenge.Models;

using Sydenor.Backend.Training.Analytics;

using PeldaRia.Logging;

using Sydenor.Translation;
using Sydenor.Backend.TrialChallenge.Analytics;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeManager : EventAggregatorSubscriber, ITrialChallengeManager, IHandle<SelectedLanguageChangedMessage>
    {
        /// <summary>
        /// Zero tolerance means the finished training must report exactly 100 percent. A result of
        /// 99.9 gives a difference of 0.1 and is not saved.
        /// </summary>
        private const double CompleteTolerance = 0d;

        private static readonly TimeSpan TrialChallengeRefreshSpan = AppConfig.AlwaysSchedule
            ? TimeSpan.FromMinutes(1)
            : TimeSpan.FromDays(1);

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager httpRequestManager;
        private readonly TrialChallengeFinishEventAnalytics trialChallengeFinishEventAnalytics;
        private readonly AppSettingsManager appSettingsManager;
        private readonly IAnalyticEventManager analyticEventManager;
        
        private readonly TrialChallengeDao dao;

        /// <summary>
        /// This holds the last built item. SaveCompletedTaskAsync flips IsCompleted on its tasks,
        /// so AllCompleted reflects a save without a refresh.
        /// </summary>
        private TrialChallengeItem trialChallenge;
        /// <summary>
        /// Raw payload of the last successful refresh; the cache reads it through
        /// GetTrialChallengeInternal.
        /// </summary>
        private TrialChallengeData trialChallengeApiData;

        /// <summary>
        /// Loaded lazily from the dao on the first LoadCompletedTasks call and then reused as the
        /// single in-memory set.
        /// </summary>
        private HashSet<string> completedTrialTasks;

        /// <summary>
        /// Set by StartTrialChallengeTask and cleared at the end of FinishChallengeTaskActivity, so
        /// only one task run is tracked at a time.
        /// </summary>
        private Guid? startedTaskSessionId;
        private TrialChallengeTaskItem startedData;

        CacheSyncOne<TrialChallengeData> TrialChallengeCacheSync { get; }

        /// <summary>
        /// False when no item or task list is loaded. All over an empty task list gives true.
        /// </summary>
        public bool AllCompleted => trialChallenge?.Tasks?.All(t => t.IsCompleted) ?? false;
        /// <summary>
        /// Captured once in InitInternalAsync, right after the first refresh.
        /// </summary>
        public bool AllCompletedOnStart { get; private set; }

        public TrialChallengeManager(int userId, 
            HttpRequestManager httpRequestManager, 
            IAnalyticEventManager analyticEventManager,
            AppSettingsManager appSettingsManager,
            TrialChallengeDao dao = null) : base()
        {
            // Null arguments fall back to the IoC container.
            this.httpRequestManager = httpRequestManager ?? IoC.Get<HttpRequestManager>();
            this.appSettingsManager = appSettingsManager ?? IoC.Get<AppSettingsManager>();
            this.analyticEventManager = analyticEventManager ?? IoC.Get<IAnalyticEventManager>();
            
            // The getter returns the stored payload and the refresher calls the gateway.
            TrialChallengeCacheSync = new CacheSyncOne<TrialChallengeData>(
                GetTrialChallengeInternal,
                RefreshTrialChallengeAsync,
                TrialChallengeRefreshSpan
            );

            // One analytics builder is shared by every task run, so the values set at start stay
            // in it until Finish sends.
            trialChallengeFinishEventAnalytics = new TrialChallengeFinishEventAnalytics(this.analyticEventManager);
            this.dao = dao ?? new TrialChallengeDao(userId);

            startedTaskSessionId = null;
            startedData = null;
        }

        /// <summary>
        /// Started without awaiting; InitInternalAsync catches and logs its own failures.
        /// </summary>
        public void Init() => InitInternalAsync().AsyncCall();

        public TrialChallengeItem GetTrialChallenge()
        {
            var response = TrialChallengeCacheSync.Get();
            if (response == null)
            {
                return null;
            }

            // A new item is built on every call, so the IsCompleted flags come from the current
            // completed set.
            trialChallenge = new TrialChallengeItem(response, LoadCompletedTasks());
            return trialChallenge;
        }

        public async Task SaveCompletedTaskAsync(TrialChallengeTaskItem task)
        {
            // The network send starts first. It marks the id unsent in the dao before its first
            // await, and this method awaits it at the end.
            var sendTask = SendCompletedTaskAsync(task.Id);
            var completedTasks = LoadCompletedTasks();
            // Adding an id that is already in the HashSet has no effect.
            completedTasks.Add(task.Id);

            dao.Save(completedTasks);

            this.completedTrialTasks = completedTasks;

            // With no built item, the early return skips awaiting sendTask. The send still runs,
            // and its exceptions are caught inside SendCompletedTaskAsync.
            if (trialChallenge == null)
            {
                return;
            }

            var trialChallengeTask = trialChallenge.Tasks.FirstOrDefault(t => t.Id.Equals(task.Id));
            if (trialChallengeTask != null)
            {
                trialChallengeTask.IsCompleted = true;
            }

            await sendTask;
        }

        public IReadOnlyCollection<string> GetCompletedTasks() => LoadCompletedTasks();

        internal async Task<TrialChallengeData> RefreshTrialChallengeAsync()
        {
            try
            {
                // Falls back to "en" when the settings or the language are missing.
                var request = new TrialChallengeApiGatewayOperation(appSettingsManager.Load()?.Lang ?? "en");
                var dataContainer = await request.SendAsync(httpRequestManager, QueueId.ServiceRequests);

                // A null response keeps the previous item and payload, but the message below still
                // publishes the old item.
                if (dataContainer != null)
                {
                    trialChallenge = new TrialChallengeItem(dataContainer, LoadCompletedTasks());
                    trialChallengeApiData = dataContainer;
                }

                messenger.PublishOnCurrentThread(new TrialChallengeDataRefreshedMessage(trialChallenge));
                return dataContainer;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"The trial challenge obtaining process has failed! E: {ex.Message}");
                // Failures return null instead of throwing, so the cache and Init see a missing
                // result.
                return null;
            }
        }

        internal async Task CheckUnSentCompletedTasksAsync()
        {
            var tasksInfo = dao.LoadTaskSendingInfo();
            // Returns early when no sending info is stored or every entry is flagged as sent
            // (value true).
            if (tasksInfo.Count == 0 || tasksInfo.All(i => i.Value))
            {
                return;
            }

            var completedTasks = LoadCompletedTasks();
            // Only ids that are both locally completed and flagged unsent are retried, one after
            // another. A failed retry keeps its unsent flag for the next Init.
            var tasksToSend = tasksInfo
                .Where(i => completedTasks.Contains(i.Key) && !i.Value)
                .Select(i => i.Key)
                .ToList();

            foreach (var taskId in tasksToSend)
            {
                await SendCompletedTaskAsync(taskId);
            }
        }

        private async Task InitInternalAsync()
        {
            try
            {
                await RefreshTrialChallengeAsync();
                // The refresh must finish first so AllCompleted sees the loaded tasks and the
                // stored completions.
                AllCompletedOnStart = AllCompleted;

                await CheckUnSentCompletedTasksAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"TPCH init error: {ex}");
            }
        }

        private TrialChallengeData GetTrialChallengeInternal()
        {
            return trialChallengeApiData;
        }

        private HashSet<string> LoadCompletedTasks()
        {
            // A null result from the dao becomes an empty set. That same instance is then returned
            // and mutated by SaveCompletedTaskAsync.
            completedTrialTasks ??= dao.LoadCompletedTasks() ?? new();

            return completedTrialTasks;
        }

        private async Task SendCompletedTaskAsync(string id)
        {
            // The id is recorded as unsent before the request, so a failure leaves it for
            // CheckUnSentCompletedTasksAsync.
            dao.SaveUnsentTask(id);

            var sentTask = new SaveTrialChallengeTaskCompletedApiOperation(id);
            try
            {
                await sentTask.SendAsync(httpRequestManager, QueueId.ServiceRequests);
                // The id is marked sent only once SendAsync returns without throwing.
                dao.SaveSentTask(id);

                if (Log.IsInfoEnabled)
                {
                    Log.Info($"Trial personal challenge (TPCH) notification with id: {id} was sent");
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, $"Trial personal challenge (TPCH) notification with id: {id} was not sent, cause: {ex.Message}");
            }
        }

        /// <summary>
        /// Counts the raw tasks in the cached payload, or 0 when there is no payload or no task
        /// list.
        /// </summary>
        public int TrialChallengeCount => TrialChallengeCacheSync.Get()?.Tasks?.Count ?? 0;

        public void Handle(SelectedLanguageChangedMessage message)
        {
            // Refetches in the new language without waiting; the new payload and item replace the
            // old ones when the fetch succeeds.
            RefreshTrialChallengeAsync().AsyncCall();
        }

        public void StartTrialChallengeTask(TrialChallengeTaskItem taskData, Guid sessionId)
        {
            // Fills task id, type, order and activity id on the shared event now; Finish
            // overwrites the activity id and sends it.
            trialChallengeFinishEventAnalytics
                .WithData(taskData)
                .WithActivityId(sessionId);

            startedTaskSessionId = sessionId;
            startedData = taskData;

            SendWelcomeChallengeStartedAnalyticEvent(taskData, sessionId).AsyncCall();
        }

        public async Task FinishChallengeTaskActivity(Training.Analytics.IAnalyticTraining training, Guid sessionId)
        {
            try
            {
                // A finish for a different or absent session does nothing here but still clears
                // the started state below.
                if (startedTaskSessionId == sessionId)
                {
                    var data = training.GetAnalyticsData();

                    // The training's analytics activity id replaces the session id set at start.
                    trialChallengeFinishEventAnalytics.WithActivityId(data.AnalyticActivityId);
                    // Sending starts here and is awaited only after the completion check, so both
                    // run together.
                    var analyticTask = trialChallengeFinishEventAnalytics.SendAsync();

                    // This is the distance from 100 in either direction: 98 and 102 both give 2.
                    // Only 0 passes the zero tolerance.
                    var diffPercent = Math.Abs(data.GetCompletePercent() - 100);

                    // Dev mode treats every finished run as complete.
                    if (AppConfig.TrialChallengeDevMode)
                    {
                        diffPercent = 0;
                    }

                    if (diffPercent <= CompleteTolerance)
                    {
                        Log.Info($"Saving completed trial task (ID: {startedData.Id}) with completion " +
                            $"difference of {diffPercent}.");

                        // The completed event is awaited before the task is saved.
                        await SendWelcomeChallengeCompletedAnalyticEvent();
                        await SaveCompletedTaskAsync(startedData);
                    }
                    else
                    {
                        Log.Warn($"Trial task task (ID: {startedData.Id}) not completed because of completion " +
                                $"difference of {diffPercent}.");
                    }

                    await analyticTask;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the cleanup below always runs.
                Log.Error(ex, $"Cannot finish challenge task activity, cause: {ex.Message}");
            }

            startedData = null;
            startedTaskSessionId = null;
        }

        public string GetChallengeDetailUrl(TrialChallengeTaskItem trialChallengeTask) 
        {
            if (trialChallengeTask == null || string.IsNullOrEmpty(trialChallengeTask.DetailUrl)) 
            {
                return null;
            }

            var lang = appSettingsManager.Load()?.Lang;
            if (string.IsNullOrEmpty(lang)) 
            {
                // Without a language the URL is returned unchanged.
                return trialChallengeTask.DetailUrl;
            }

            var uriBuilder = new UriBuilder(trialChallengeTask.DetailUrl);
            // The language is prefixed to the path, keeping the host and query. For example, a
            // path of /tasks/5 with language de becomes de/tasks/5, which UriBuilder stores as
            // /de/tasks/5.
            uriBuilder.Path = $"{lang}{uriBuilder.Path}";
            return uriBuilder.Uri.ToString();
        }


        private async Task SendWelcomeChallengeStartedAnalyticEvent(TrialChallengeTaskItem taskData, Guid sessionId)
        {
            try
            {
                // The context is registered before the started event is sent. Both are inside the
                // try, so either failure is only logged.
                RegisterWelcomeChallengeContext(taskData, sessionId);

                await analyticEventManager.CreateEventDataCollector("welcome_challenge_task_started").SendAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Analytic event: {EventName} cannot be sent", "welcome_challenge_task_started");
            }
        }

        private async Task SendWelcomeChallengeCompletedAnalyticEvent()
        {
            try
            {
                await analyticEventManager.CreateEventDataCollector("welcome_challenge_task_completed").SendAsync();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Analytic event: {EventName} cannot be sent", "welcome_challenge_task_completed");
            }
        }

        private void RegisterWelcomeChallengeContext(TrialChallengeTaskItem task, Guid sessionId)
        {
            // WithTaskId receives the task's Order, not its string Id. The total comes from
            // TrialChallengeCount, which reads the cache.
            analyticEventManager.
                CreateContextDataCollector<WelcomeChallengeAnalyticContextCollector>()
                .WithActivityId(sessionId)
                .WithTaskId(task.Order)
                .WithTaskType(task.TaskType)
                .WithTotalTask(TrialChallengeCount)
                .Register();
        }
    }
}
