/*
 * Loads upcoming races and group rides for the dashboard, caching them per event type with a time
 * limit through CacheSync. ReloadEvents forces a fresh load through the cache's loader. The loader
 * first makes sure server time is synchronised, then queries events starting soon and running
 * events the user joined. It merges the two lists into at most six, ordered by start time, and
 * stores them in data, where GetEvents(type) reads them. WaitingStateChanged reports busy state
 * around loads and time sync, and DataUpdated fires after each reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;
using PeldaRia.UI.Controller;
using Sydenor.UI.Dashboard.Event;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
    public class UpcomingEventViewController : ViewController
    {
        public static readonly TimeSpan WarmUpPeriod = TimeSpan.FromMinutes(60);
        /// <summary>
        /// Five minutes normally; when AppConfig.AlwaysRefreshFromApi is set, the dashboard's debug
        /// span is used instead.
        /// </summary>
        private static readonly TimeSpan CacheExpirationSpan = AppConfig.AlwaysRefreshFromApi ? EventsDashboardViewController.DebugSyncSpan : TimeSpan.FromMinutes(5);
        private static readonly TimeSpan RaceStartLimit = TimeSpan.FromMinutes(5);
        private static readonly TimeSpan GroupRideStartLimit = TimeSpan.FromHours(2);
        private const int EventMax = 6;

        /// <summary>
        /// Pre-filled for both types so GetEvents(type) always finds a list for Race and GroupRide.
        /// </summary>
        private readonly Dictionary<EventType, List<EventData>> data = new Dictionary<EventType, List<EventData>>
        {
            { EventType.Race, new List<EventData>() },
            { EventType.GroupRide, new List<EventData>() }
        };

        public List<EventData> GetEvents(EventType type) => data[type];
        public Action<bool> WaitingStateChanged;
        public Action DataUpdated;
        CacheSync<EventType, List<EventData>> eventCache;
        EventManager eventManager;
        FeatureManager featureManager;
        public bool ShowWorkoutTile => featureManager.HasFlag(FeatureFlag.WorkoutTile);

        protected override void Awake()
        {
            base.Awake();
            eventManager = Caliburn.Micro.IoC.Get<EventManager>();
            featureManager = Caliburn.Micro.IoC.Get<FeatureManager>();
            eventCache = new CacheSync<EventType, List<EventData>>(GetEvents,
                (type, token) => LoadEventsFromApi(type, token), CacheExpirationSpan);
        }

        /// <summary>
        /// Any failure, including a failed time sync or a cancellation, is logged and turns into an
        /// empty result. data[type] is then left as it was, so the previous list stays visible.
        /// </summary>
        async Task<List<EventData>> LoadEventsFromApi(EventType type, CancellationToken token)
        {
            try
            {
                var newData = await GetEvents(type, token) ?? new List<EventData>();

                data[type] = newData;

                return newData;
            }
            catch (Exception e)
            {
                log.Warn(e, "Error when getting event list");
                return new List<EventData>();
            }
        }

        private ApiEventFilter CreateEventFilter(EventType type, bool includeInProgress)
        {
            var filter = new ApiEventFilter(EventMax)
            {
                IsExclusive = true,
                Type = type,
                SuitableForCycling = true,
                Finished = false
            };

            // Running events are limited to ones the user is part of. Upcoming events use a
            // start-time window: with server time 12:00, races from 11:55 and group rides from
            // 10:00.
            if (includeInProgress)
            {
                filter.UserInvolved = true;
                filter.Status = ApiEventStatus.Running;
            }
            else
            {
                var limit = type == EventType.Race ? RaceStartLimit : GroupRideStartLimit;
                filter.DateFrom = GetServerTime().Subtract(limit);
            }

            return filter;
        }

        private async Task<List<EventData>> GetEventsFromApi(EventType type, bool includeInProgress, CancellationToken token)
        {
            var filter = CreateEventFilter(type, includeInProgress);
            var events = await eventManager.GetEventsFromApi(filter, token) ?? new List<EventData>();

            // A group ride stays listed until its late-start allowance runs out. Example: start
            // 10:00 with 900 allowed seconds is kept until 10:15 server time.
            if (type == EventType.GroupRide && !includeInProgress)
            {
                events = events.Where(ue =>
                    eventManager.ServerTimeUtc <= ue.StartTimeUtc.AddSeconds(ue.AllowedLateStartSeconds)).ToList();
            }

            return events;
        }

        private async Task<List<EventData>> GetEvents(EventType type, CancellationToken token)
        {
            // Both queries below use server time, so it must be synchronised before the filters
            // are built.
            await SyncTimeIfNeeded(token);

            var events = new List<EventData>();
            var eventsNoInProgress = await GetEventsFromApi(type, false, token);

            events.AddRange(eventsNoInProgress);

            var eventsInProgress = await GetEventsFromApi(type, true, token);

            // Running events are added only if their Id is not already in the upcoming list, so up
            // to two query results merge into one list without repeats.
            events.AddRange(eventsInProgress.Where(ue =>
                events.All(e => e.Id != ue.Id)));

            // After the merge, only the six earliest starts are kept.
            events = events.OrderBy(r => r.StartTimeUtc).Distinct().Take(EventMax).ToList();

            return events;
        }

        public async Task ReloadEvents(EventType type)
        {
            WaitingStateChanged?.Invoke(true);
            // Both waiting callbacks and DataUpdated fire even when the load failed, because
            // LoadEventsFromApi catches errors and returns an empty list.
            await eventCache.GetFreshAsync(type, CancellationToken.None);
            DataUpdated?.Invoke();

            WaitingStateChanged?.Invoke(false);
        }

        private Task SyncTimeIfNeeded() => SyncTimeIfNeeded(CancellationToken.None);

        /// <summary>
        /// Starts a sync without awaiting it and returns the current value at once, which may still
        /// be unsynchronised on the first call.
        /// </summary>
        public DateTime GetServerTime()
        {
            SyncTimeIfNeeded().AsyncCall();
            return eventManager.ServerTimeUtc;
        }

        private async Task SyncTimeIfNeeded(CancellationToken cancellationToken)
        {
            if (eventManager.ServerTimeSynchronized)
            {
                return;
            }

            WaitingStateChanged?.Invoke( true );

            // The sync itself gets no token; cancellation is checked only after it finishes.
            await eventManager.SynchronizeServerTimeAsync();
            cancellationToken.ThrowIfCancellationRequested();
            
            if (!eventManager.ServerTimeSynchronized)
            {
                // On this failure the busy state is left on; callers such as ReloadEvents turn it
                // off.
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed, "Server time not synchronized.", I18n.Other.Get("netMultiplayerConnectionFail"));  
            }
            
            WaitingStateChanged?.Invoke( false );
        }
    }
}
