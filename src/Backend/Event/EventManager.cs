/*
 * Keeps a clock synchronized over NTP and fetches, registers for and leaves events through API
 * operations. A synchronization run is in progress exactly while ntpSynchronizer is set; its
 * result comes back on the UI thread and is stored as a local clock reading, the UTC time at that
 * moment and the measured offset, from which ServerTimeUtc is derived later. The private
 * StopServerTimeSynchronization ends every run, raises ServerTimeSynchronizationFinished,
 * publishes ServerTimeSynchronizedMessage on success and sets the wait handle that
 * SynchronizeServerTimeAsync blocks on. Group ride details may need a second download of a virtual
 * leader timeseries and the leader's user settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.UI;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// managment of events
    /// 1. synchronization of server time
    /// 2. get events from server
    /// 2.1 get online race from server
    /// 2.2 get group ride from server
    /// </summary>
    public class EventManager : EventAggregatorSubscriber, IServerDateTimeProvider
    {
        /// <summary>
        /// Time is synchronized over NTP against a public time server rather than the game backend,
        /// unless the setting NtpServer names another.
        /// </summary>
        const string NtpServer = "time.google.com";

        /// <summary>
        /// A synchronization counts as valid for an hour after it finishes.
        /// </summary>
        private static readonly TimeSpan synchronizationValidTimeSpan = TimeSpan.FromMinutes(60);

        private readonly int userId;
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);

        private MPCommon.NtpSynchronizer ntpSynchronizer;
        /// <summary>
        /// MinValue marks that no synchronization has ever succeeded.
        /// </summary>
        private TimeSpan synchronizationClockTime = TimeSpan.MinValue;
        private TimeSpan serverTimeOffset;

        private readonly HttpRequestManager requestManager;
        private Task syncTimeTask;

        public EventManager(int userId, HttpRequestManager requestManager, IEventAggregator messenger) : base(messenger, true)
        {
            this.userId = userId;
            this.requestManager = requestManager;
        }

        public event EventHandler<bool> ServerTimeSynchronizationFinished;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public async Task<List<EventData>> GetEventsFromApi(ApiEventFilter filter, CancellationToken token)
        {
            return await new ApiOperationGetEventsList(filter, null).SendAsync(token, true);
        }

        public DateTime SynchronizationDateTimeUtc { get; private set; }

        public bool ServerTimeSynchronizing => ntpSynchronizer != null;

        /// <summary>
        /// False before the first success and again once an hour has passed since the last one.
        /// </summary>
        public bool ServerTimeSynchronized => synchronizationClockTime != TimeSpan.MinValue && (Clock.Now - synchronizationClockTime) < synchronizationValidTimeSpan;

        /// <summary>
        /// Negative once the hour has run out; MinValue if no synchronization ever succeeded.
        /// </summary>
        public TimeSpan ServerTimeSynchronizationExpiresIn => synchronizationClockTime != TimeSpan.MinValue ? (synchronizationClockTime + synchronizationValidTimeSpan) - Clock.Now : TimeSpan.MinValue;

        public DateTime ServerTimeUtc
        {
            get
            {
                // Only the never-synchronized case throws; an expired synchronization is still
                // used.
                if (synchronizationClockTime == TimeSpan.MinValue)
                    throw new RaceTimeNotSynchronizedException("Synchronization Clock Time must be done before accessing ServerTimeUtc");

                // For example, synced at clock 100 s with UTC 12:00:00 and offset +2 s; at clock
                // 130 s this returns 12:00:32.
                var difference = Clock.Now - synchronizationClockTime;
                return SynchronizationDateTimeUtc + difference + serverTimeOffset;
            }
        }

        public async Task<EventData> GetOnlineRaceDetailFromApi(int raceId, CancellationToken token)
        {
            var raceData = await new ApiOperationGetOnlineRaceDetail(raceId).SendAsync(token, false);
            if (raceData == null) 
                return null;
            // Events not marked as cycling are returned as null, just like events that were not
            // found.
            return raceData.FilterOnlyCyclingSport() ? raceData : null;
        }

        public async Task<GroupRideData> GetGroupRideDetailFromApi(int groupRideId, CancellationToken token)
        {
            var groupRide = await new ApiOperationGetGroupRideDetail(groupRideId).SendAsync(token, false);
            if (groupRide == null) 
                return null;
            // A ride without a virtual leader needs no further downloads.
            if (string.IsNullOrEmpty(groupRide.VirtualGroupRideLeaderUrl))
                return groupRide;

            var timeseries = await GetVirtualGroupRideLeaderFromCdn(groupRide.VirtualGroupRideLeaderUrl, token);
            // A failed leader download fails the whole lookup, not just the leader part.
            if (timeseries == null)
            {
                Log.Error($"Timeseries for virtual group ride leader downloadable from {groupRide.VirtualGroupRideLeaderUrl} failed.");
                return null;
            }

            groupRide.VirtualLeaderSetting = VirtualRiderSettings.DefaultVirtualLeaderSettings(timeseries);
            // A leader id of 0 keeps the default leader settings built from the timeseries.
            if (groupRide.LeaderId == 0) 
                return groupRide;

            var user = await GetVirtualGroupRideLeaderSettings(groupRide.LeaderId, token);
            if (user != null)
                groupRide.VirtualLeaderSetting.UpdateWithUserData(user, true);

            return groupRide;
        }

        public async Task Register(EventData race, string password, CancellationToken cancellationToken)
        {
            if (race == null)
            {
                throw new ArgumentNullException(nameof(race));
            }

            await new ApiOperationEventRegister(race.Id, null) { Password = password }
                .SendAsync(cancellationToken, true);
            // Checked after the request so that a cancelled call leaves the local copy unchanged.
            cancellationToken.ThrowIfCancellationRequested();

            // Both racer lists are updated locally so the event shows the registration without
            // fetching it again; the checks keep the user from being added twice.
            if (!race.RacerIds.Contains(userId))
            {
                race.RacerIds.Add(userId);
            }

            race.Racers ??= new List<EventRiderData>();
            if (race.Racers.Find(racer => racer.UserId == userId) == null)
            {
                race.Racers.Add(new EventRiderData {
                    UserId = userId,
                    Status = EventRiderStatus.Registered
                });
            }
        }

        public async Task Unregister(EventData eventData, CancellationToken cancellationToken)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException(nameof(eventData));
            }

            await new ApiOperationEventUnregister(eventData.Id).SendAsync(cancellationToken, true);
            cancellationToken.ThrowIfCancellationRequested();

            // Mirrors Register: the user is removed from both local lists after the server call.
            eventData.RacerIds.Remove(userId);
            eventData.Racers?.RemoveAll(racer => racer.UserId == userId);
        }

        public void StartServerTimeSynchronization()
        {
            // A call during a run is ignored, so only one NTP run exists at a time.
            if (ServerTimeSynchronizing) return;

            ntpSynchronizer = new MPCommon.NtpSynchronizer(AppConfig.NtpServer ?? NtpServer, true);
            ntpSynchronizer.Finished += (s, offset) =>
            {
                Execute.BeginOnUIThread(() =>
                {
                    // MaxValue is the failure signal from the synchronizer; the earlier
                    // synchronized state is kept.
                    if (offset == TimeSpan.MaxValue)
                    {
                        StopServerTimeSynchronization(false);
                        return;
                    }

                    synchronizationClockTime = Clock.Now;
                    SynchronizationDateTimeUtc = DateTime.UtcNow;
                    serverTimeOffset = offset;
                    StopServerTimeSynchronization(true);
                });
            };
            ntpSynchronizer.Start();
        }

        public void StopServerTimeSynchronization()
        {
            StopServerTimeSynchronization(false);
        }

        public async Task SynchronizeServerTimeAsync()
        {
            // Returns at once while a synchronization is still valid.
            if (ServerTimeSynchronized)
            {
                return;
            }

            // Concurrent callers await the same task instead of starting a second run.
            if (syncTimeTask != null)
            {
                await syncTimeTask;
                return;
            }

            // Reset before starting, so the new wait ends only when this run stops.
            waitHandle.Reset();
            StartServerTimeSynchronization();
            // Blocks a pool thread on the handle, which StopServerTimeSynchronization sets on
            // success or failure.
            syncTimeTask = Task.Run(() => waitHandle.WaitOne());
            await syncTimeTask;
            syncTimeTask = null;
        }

        protected override void DoDisposeManaged()
        {
            StopServerTimeSynchronization(false);
            base.DoDisposeManaged();
        }

        public double GetServerTimeSince(DateTime time)
        {
            return (ServerTimeUtc - time).TotalSeconds;
        }

        private async Task<UserData> GetVirtualGroupRideLeaderSettings(int leaderId, CancellationToken token)
        {
            try
            {
                // Errors are logged and turned into null, so missing leader settings never fail
                // the group ride lookup.
                return await new ApiOperationGetUser(leaderId,  null, new RetryHttpRequestAsyncPolicy.Builder()
                    .WithConstDelay(2, 2)
                    .Build()).SendAsync(token, false);
            }
            catch (Exception e)
            {
                Log.Warn($"Information about virtual group ride leader settings cannot be loaded. - leaderId {leaderId}.", e);
            }

            return null;
        }
        
        private async Task<Dictionary<SydenorAttribute, List<double>>> GetVirtualGroupRideLeaderFromCdn(string virtualLeaderDataUrl, CancellationToken token)
        {
            try
            {
                // Any error, including a malformed URL, is logged and returns null.
                return await new VirtualGroupRideLeaderCdnOperation(new Uri(virtualLeaderDataUrl), new RetryHttpRequestAsyncPolicy.Builder()
                    .WithConstDelay(2, 2)
                    .Build(), token).SendAsync(requestManager, QueueId.Models);
            }
            catch (Exception e)
            {
                Log.Warn($"Information about virtual group ride leader has not been downloaded from url {virtualLeaderDataUrl}.", e);
            }

            return null;
        }
        
        private void StopServerTimeSynchronization(bool success)
        {
            // Returns early when no run is active, so the finished event and handle set happen
            // once per run.
            if (!ServerTimeSynchronizing) return;

            ntpSynchronizer.Stop();
            ntpSynchronizer = null;
            ServerTimeSynchronizationFinished?.Invoke(this, success);

            if (success)
            {
                // The offset is published only on success, after the fields were updated on the UI
                // thread.
                messenger.PublishOnCurrentThread(new ServerTimeSynchronizedMessage(serverTimeOffset));
            }
            waitHandle.Set();
        }
    }

    /// <summary>
    /// Holds one rider's data for an event; Register adds an entry with only UserId and Status set.
    /// </summary>
    public class EventRiderData
    {
        public int UserId;
        public string FirebaseUid;
        public string Name;
        public string FirstName;
        public string LastName;
        public string TeamName;
        public string AvatarUrl;
        public EventRiderStatus Status;
        public string CountryCode;
        public double Distance;
        public int Ftp;
        public UserGender Gender;
        public int Age;
        public int JerseyId;
        public string SkinColor;
        public string JerseyColor;
    }
}
