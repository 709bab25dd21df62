/*
 * Tracks whether the device has a network and whether the API host answers, and publishes a
 * message on the UI thread whenever the status value changes. The first refresh runs a one-off
 * startup check. Later refreshes run the reachability schedule, and run the API schedule only
 * while the network is reachable. Reachability results can only drop the status to NotReachable or
 * lift it from there to ReachableNotConnected. API results choose between Connected and
 * ReachableNotConnected, but only after two consecutive rounds agree. Failed API rounds are
 * retried with an interval that doubles up to the normal API interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.NetworkChecking
{
    public class NetworkCheckingManager : EventAggregatorSubscriber, INetworkCheckingManager, IRefreshable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Detailed logging needs both the logger's debug level and the app flag.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugNetworkChecking;
        
        /// <summary>
        /// Number of consecutive agreeing API rounds needed before the status changes.
        /// </summary>
        private const int ProcessingStatusesToChangeCount = 2;
        private const int DefaultNumberOfApiCheckingAttempts = 1;
        private const int DefaultApiCheckingInterval = 30;
        private const int DefaultNetworkReachableCheckingInterval = 2;
        /// <summary>
        /// Success percentage at or above which a round counts as Connected.
        /// </summary>
        private const double ApiCheckingChangeStatusRatio = 75.0;
        private const int DefaultApiCheckingTimeout = 2000;
        private const int DoubleCheckApiCheckingInterval = 2;
        private const int BaseFailApiCheckingInterval = 2;

        private readonly SchedulePolicyAsync apiCheckingSchedulePolicy;
        private readonly SchedulePolicySync networkReachAbilitySchedulePolicy;
        private readonly int numberOfApiCheckingAttempts;
        private readonly Uri serviceUri;
        private readonly TimeSpan apiCheckingTimeout;
        private readonly int apiCheckingInterval;
        private readonly IApiCheckingService apiCheckingService;
        /// <summary>
        /// Sliding window of at most two recent API statuses. It is cleared whenever the status
        /// changes.
        /// </summary>
        private readonly Queue<NetworkCheckingStatus> processingStatuses;

        private NetworkCheckingStatus status;
        /// <summary>
        /// Current retry interval after a failed API round. It is reset to the base value after a
        /// round that does not throw.
        /// </summary>
        private int apiCheckingFailInterval = BaseFailApiCheckingInterval;

        public NetworkCheckingManager() : base()
        {
            apiCheckingService = IoC.Get<IApiCheckingService>();
            status = new NetworkCheckingStatus(NetworkCheckingStatusType.NotInitialized);
            processingStatuses = new Queue<NetworkCheckingStatus>(ProcessingStatusesToChangeCount);
            apiCheckingTimeout = TimeSpan.FromMilliseconds(DefaultApiCheckingTimeout);

            numberOfApiCheckingAttempts = AppConfig.NumberOfApiCheckingAttempts(DefaultNumberOfApiCheckingAttempts);
            serviceUri = AppConfig.ApiUrl;
            apiCheckingInterval = AppConfig.ApiCheckingInterval(DefaultApiCheckingInterval);
            var networkReachabilityCheckingInterval = AppConfig.NetworkReachabilityCheckingInterval(DefaultNetworkReachableCheckingInterval);
            
            networkReachAbilitySchedulePolicy =
                SchedulePolicyFactory.ClockSchedulePolicySync(networkReachabilityCheckingInterval, NetworkReachabilityChecking);

            apiCheckingSchedulePolicy =
                SchedulePolicyFactory.ClockSchedulePolicyAsync(apiCheckingInterval, ApiChecking);
        }

        public NetworkCheckingStatus CurrentStatus => status;

        /// <summary>
        /// True when the latest pending API status differs from the current one, meaning one more
        /// agreeing round would change it. ApiCheckingJobAsync uses this to recheck sooner.
        /// </summary>
        public bool IsStatusChangeInProgress =>
            processingStatuses.Count > 0 && processingStatuses.Last().Status != status.Status;

        async Task IRefreshable.RefreshAsync()
        {
            // The first refresh only performs the initial check and returns. Scheduled checks
            // begin on the next refresh.
            if (status.Status == NetworkCheckingStatusType.NotInitialized)
            {
                await FirstInitCheck();
                return;
            }

            networkReachAbilitySchedulePolicy.RunIfScheduled();
            // API checks are skipped entirely while the network is not reachable.
            if (status.IsNetworkReachable)
                await apiCheckingSchedulePolicy.RunIfScheduled();
        }

        private async Task FirstInitCheck()
        {
            NetworkCheckingStatus newStatus;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.NotReachable);
            }
            else
            {
                if (Debug)
                    Log.Debug("Network is reachable, try to api checking of host: {0}", serviceUri);

                try
                {
                    var result = await apiCheckingService.CheckAsync(serviceUri, apiCheckingTimeout);
                    // The property pattern also treats a null result as not connected.
                    if (result is { Status: CheckAttemptResultType.Success })
                    {
                        if (Debug)
                            Log.Debug("Api: {0} was reachable with  round trip time: {1}ms", serviceUri, result.RoundtripTime);
                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.Connected);
                    }
                    else
                    {
                        if (Debug)
                            Log.Debug("Api host: {0} was not reachable successfully. API checking returned result: {1}", 
                                serviceUri, result?.Status);

                        newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "First init check failed, cause: {0}", e.Message);
                    // The device reported a network, so a failed probe means reachable but not
                    // connected.
                    newStatus = new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);
                }
            }

            SetNetworkStatus(newStatus);
        }

        internal void ProcessNetworkReachability(bool reachable)
        {
            var newStatus = reachable 
                ? new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected)
                : new NetworkCheckingStatus(NetworkCheckingStatusType.NotReachable);
            
            // A repeated report is ignored, so no message is published.
            if (status.Status == newStatus.Status)
                return;

            switch (newStatus.Status)
            {
                // A reachable report only replaces a status at or below NotReachable. When the
                // status is Connected, it falls through so reachability cannot downgrade a
                // confirmed connection. A NotReachable report is always applied.
                case NetworkCheckingStatusType.ReachableNotConnected when status.Status <= NetworkCheckingStatusType.NotReachable:
                case NetworkCheckingStatusType.NotReachable:
                    SetNetworkStatus(newStatus);
                    break;
            }
        }

        internal void ProcessApiCheckingResult(CheckApiResult pr)
        {
            if (Debug)
                Log.Debug("Api checking result: [Success: {0}, Fail: {1}, MinTime: {2}ms, AvgTime: {3}ms, MaxTime: {4}ms]",
                    pr.NumberOfSuccesses, pr.NumberOfFailures, pr.MinTime, pr.AvgTime, pr.MaxTime);
            
            var newStatus = CreateApiCheckingStatus(pr);
            // Trace: with status Connected, round 1 gives ReachableNotConnected and the queue
            // becomes [R] with no change. If round 2 also gives R, the queue is [R,R] and the
            // status changes. If round 2 gives Connected instead, the queue is [R,C], and the next
            // round pushes R out.
            if (processingStatuses.Count == ProcessingStatusesToChangeCount)
                processingStatuses.Dequeue();
            processingStatuses.Enqueue(newStatus);

            if (processingStatuses.Count == ProcessingStatusesToChangeCount &&
                processingStatuses.All(p => p.Status == newStatus.Status))
            {
                // The oldest entry equals the newest here. If the status already matches, one
                // entry stays in the window.
                var statusToSet = processingStatuses.Dequeue();
                if (status.Status != statusToSet.Status)
                    SetNetworkStatus(statusToSet);
            }
        }

        /// <summary>
        /// With one attempt, the result is either 100 or 0. With four attempts, 3 successes give 75
        /// and mean Connected, while 2 give 50 and do not.
        /// </summary>
        private static NetworkCheckingStatus CreateApiCheckingStatus(CheckApiResult pr) =>
            pr.SuccessRation >= ApiCheckingChangeStatusRatio 
                ? new NetworkCheckingStatus(NetworkCheckingStatusType.Connected) 
                : new NetworkCheckingStatus(NetworkCheckingStatusType.ReachableNotConnected);

        /// <summary>
        /// Runs synchronously. Exceptions become a Failed result instead of propagating to the
        /// scheduler.
        /// </summary>
        private ScheduledActionResult NetworkReachabilityChecking()
        {
            try
            {
                if (Debug)
                    Log.Debug("Network reachability checking result: {0}", Application.internetReachability);
                
                ProcessNetworkReachability(Application.internetReachability != NetworkReachability.NotReachable);
                return ScheduledActionResultFactory.Successful;
            }
            catch (Exception e)
            {
                Log.Error(e, "Network reachability checking error: {0}", e.Message);
                return ScheduledActionResultFactory.Failed;
            }
        }

        private async Task<ScheduledActionResult> ApiChecking(CancellationToken ct)
        {
            ScheduledActionResult apiCheckingResult;
            try
            {
                apiCheckingResult = await ApiCheckingJobAsync(ct);
                apiCheckingFailInterval = BaseFailApiCheckingInterval;
            }
            catch (Exception e)
            {
                Log.Error(e, "Api checking error: {0}", e.Message);
                // Backoff trace with an API interval of 30: successive failures reschedule after
                // 2, 4, 8, 16, 30 and then 30 again.
                apiCheckingResult = ScheduledActionResultFactory.FailedWithCustomSchedule(apiCheckingFailInterval);
                apiCheckingFailInterval = Math.Min(apiCheckingFailInterval * BaseFailApiCheckingInterval, apiCheckingInterval);
            }

            return apiCheckingResult;
        }

        private async Task<ScheduledActionResult> ApiCheckingJobAsync(CancellationToken ct)
        {
            var replies = new List<CheckAttemptResult>();
            // Attempts run one after another, each awaited before the next starts.
            for (var i = 0; i < numberOfApiCheckingAttempts; i++)
                replies.Add(await apiCheckingService.CheckAsync(serviceUri, apiCheckingTimeout, ct));
            
            // With zero configured attempts, Min throws InvalidOperationException, which
            // ApiChecking turns into a failed, backed-off round.
            var processingResults = new CheckApiResult(
                replies.Count(r => r.Status == CheckAttemptResultType.Success),
                replies.Count(r => r.Status != CheckAttemptResultType.Success),
                replies.Min(r => r.RoundtripTime),
                replies.Max(r => r.RoundtripTime),
                (long)Math.Round(replies.Average(r => r.RoundtripTime)));
            
            ProcessApiCheckingResult(processingResults);
            // While a change is pending, the next round runs after 2 instead of the normal
            // interval, so a change is confirmed quickly.
            return IsStatusChangeInProgress
                ? ScheduledActionResultFactory.SuccessWithCustomSchedule(DoubleCheckApiCheckingInterval)
                : ScheduledActionResultFactory.Successful;
        }

        private void SetNetworkStatus(NetworkCheckingStatus newStatus)
        {
            // Publishes only on a real change. Clearing the window means any later change again
            // needs two fresh agreeing rounds.
            if (status.Status != newStatus.Status)
            {
                status = newStatus;
                Log.Info("Network status changed: {0}", status.Status);
                var message = new NetworkStatusChangedMessage(status);
                // Caliburn posts the message to the UI thread asynchronously instead of publishing
                // it inline on this thread.
                messenger.BeginPublishOnUIThread(message);
                processingStatuses.Clear();
            }
        }
    }
}
