/*
 * Publishes analytic events through an inner publisher and keeps the ones that fail for retry.
 * Failed events get a timestamp and are gathered into one container. The container is moved to a
 * send queue and persisted once it is 5 s old or holds 25 events. A clock scheduler, driven by
 * RefreshAsync, sends one queued container per run. It deletes the stored copy on success and
 * re-queues the container on failure. Persisted containers are loaded into the queue at
 * construction, and Dispose persists the container still being gathered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    [UsedImplicitly]
    public sealed class PersistAnalyticEventPublisher : IAnalyticEventPublisher, IDisposable, IRefreshable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        private readonly AnalyticEventDao dao;
        private readonly IAnalyticEventPublisher googleAnalyticEventPublisher;
        private readonly INetworkCheckingManager networkCheckingManager;
        private readonly IAnalyticEventsContainerFactory analyticEventsContainerFactory;
        private readonly SchedulePolicyAsync daoSenderScheduler;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        private AnalyticEventsContainer unsentEventsContainer;
        /// <summary>
        /// Guards unsentEventsContainer, which publish calls and the scheduler both touch.
        /// </summary>
        private readonly object unsentEventsContainerLock = new object();

        internal readonly TimeSpan UnsentEventAggregationInterval = TimeSpan.FromSeconds(5);
        internal readonly TimeSpan DaoSenderInterval = TimeSpan.FromMilliseconds(1000);

        private readonly ConcurrentQueue<AnalyticEventsContainer> unsentQueue = new ConcurrentQueue<AnalyticEventsContainer>();

        public PersistAnalyticEventPublisher(IAnalyticEventsContainerFactory analyticEventsContainerFactory, ICurrentDateTimeProvider currentDateTimeProvider,
                                             INetworkCheckingManager networkCheckingManager, IAnalyticEventPublisher googleAnalyticEventPublisher)
        {
            this.networkCheckingManager = networkCheckingManager;
            this.analyticEventsContainerFactory = analyticEventsContainerFactory;
            this.googleAnalyticEventPublisher = googleAnalyticEventPublisher;
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));

            // Seconds is the whole-seconds part of the TimeSpan, so 1000 ms gives a 1-second
            // schedule.
            daoSenderScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(DaoSenderInterval.Seconds, TryToSendDaoAnalyticEvents);

            dao = new AnalyticEventDao();
            // Not awaited, so the queue may still be empty when the first scheduled run happens.
            LoadDaoAsync().AsyncCall();
        }

        public async Task<bool> PublishAsync(AnalyticEvent ae)
        {
            if (ae == null)
            {
                return false;
            }

            var sendSuccessfully = await googleAnalyticEventPublisher.PublishAsync(ae);
            if (!sendSuccessfully)
            {
                // The publish methods return true in both cases; failed events are kept for a
                // later send.
                AddUnsentAnalyticEventToContainer(new[] { ae });
            }

            return true;
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            if (events == null)
            {
                return false;
            }

            var analyticEvents = events as AnalyticEvent[] ?? events.ToArray();
            var sendSuccessfully = await googleAnalyticEventPublisher.PublishAllAsync(analyticEvents);
            if (!sendSuccessfully)
            {
                AddUnsentAnalyticEventToContainer(analyticEvents);
            }

            return true;
        }

        public async Task<bool> PublishContainerAsync(AnalyticEventsContainer container)
        {
            if (container?.Events == null)
            {
                return false;
            }

            var sendSuccessfully = await googleAnalyticEventPublisher.PublishContainerAsync(container);
            if (!sendSuccessfully)
            {
                AddUnsentAnalyticEventToContainer(container.Events);
            }

            return true;
        }

        public void Dispose()
        {
            // Only saves to storage; the container is not queued here, and LoadDaoAsync queues it
            // on the next start.
            if (unsentEventsContainer == null || unsentEventsContainer.Events.Count == 0)
            {
                return;
            }

            dao.Save(unsentEventsContainer);
            unsentEventsContainer = null;
        }

        public async Task RefreshAsync()
        {
            await daoSenderScheduler.RunIfScheduled(CancellationToken.None);
        }

        internal async Task LoadDaoAsync()
        {
            (await dao.LoadAllAsync()).ForEach(item => unsentQueue.Enqueue(item));

            if (unsentQueue.Count > 0)
            {
                LogDebug($"Analytic events dao to send has been loaded. Number of dao: {unsentQueue.Count}");
            }
        }

        internal async Task<ScheduledActionResult> TryToSendDaoAnalyticEvents(CancellationToken token)
        {
            if (!networkCheckingManager.CurrentStatus.IsNetworkConnected)
            {
                // Offline: the next try is set 5 s later, and pending events stay in place.
                return ScheduledActionResultFactory.FailedWithCustomSchedule(UnsentEventAggregationInterval.Seconds);
            }

            // Moves a container that is old or full enough into the queue first, so it can go out
            // in this run.
            TryToSaveDaoWithUnsentEvents();

            // At most one container is sent per scheduled run.
            if (!unsentQueue.TryDequeue(out AnalyticEventsContainer eventToSend))
            {
                return ScheduledActionResultFactory.Successful;
            }

            if (await googleAnalyticEventPublisher.PublishContainerAsync(eventToSend))
            {
                var sn = eventToSend.TimeStamp.ToString();
                LogDebug($"Analytic events dao has been sent ID:{sn}.");
                AnalyticsLog.Info($"Analytic events dao has been sent ID:{sn}.");
                // Removes the persisted copy so it is not loaded again on the next start.
                dao.Delete(eventToSend);
            }
            else
            {
                // Goes to the back of the queue, and its stored copy stays.
                unsentQueue.Enqueue(eventToSend);
            }

            return ScheduledActionResultFactory.Successful;
        }

        private void AddUnsentAnalyticEventToContainer(IEnumerable<AnalyticEvent> events)
        {
            lock (unsentEventsContainerLock)
            {
                // A container that is old or full goes out before these events are added, so they
                // start a new container.
                TryToSaveDaoWithUnsentEvents();

                if (unsentEventsContainer == null)
                {
                    unsentEventsContainer = analyticEventsContainerFactory.Create();
                }

                foreach (var ae in events)
                {
                    // Milliseconds times 1000 gives microseconds; this overwrites any value the
                    // event already had.
                    ae.Parameters["created_timestamp_micros"] = currentDateTimeProvider.UnixTimeMilliseconds() * 1000;
                    unsentEventsContainer.Events.Add(ae);
                }
            }
        }

        private void TryToSaveDaoWithUnsentEvents()
        {
            lock (unsentEventsContainerLock)
            {
                if (unsentEventsContainer == null)
                {
                    return;
                }

                // Both sides are in microseconds. Example: a container 3 s old with 10 events
                // keeps collecting. One 6 s old, or with 25 events, is queued and saved.
                if (currentDateTimeProvider.UnixTimeMilliseconds() * 1000 - unsentEventsContainer.TimeStamp <
                    UnsentEventAggregationInterval.TotalMilliseconds * 1000 &&
                    unsentEventsContainer.Events.Count < 25)
                {
                    return;
                }

                unsentQueue.Enqueue(unsentEventsContainer);
                dao.Save(unsentEventsContainer);

                unsentEventsContainer = null;
            }
        }

        private static void LogDebug(string message)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(message);
            }
        }
    }
}
