/*
 * Tracks local network disconnections during a training from status messages. On Send, it reports
 * them with multiplayer session statistics as one analytics event. The constructor reads the
 * current network status, and NetworkStatusChanged then counts online-to-offline transitions and
 * adds up finished offline spans using the clock. Send adds any ongoing offline span, fills the
 * parameters and sends the event without awaiting it.
 */
namespace Sydenor.Backend.Training.Monitoring
{
    using Sydenor.Backend.AnalyticsNew;
    using Sydenor.Backend.AnalyticsNew.Model;
    using Sydenor.Backend.NetworkChecking;
    using Sydenor.Backend.Network.Monitoring;
    using Sydenor.Backend.Utils.Threading;

    using Caliburn.Micro;
    using LiteNetLib;
    using global::PeldaRia.Utils.Clocks;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TrainingNetworkMonitoring : ITrainingNetworkMonitoring,
                                             IHandle<NetworkStatusChangedMessage>
    {
        /// <summary>
        /// Initializes the new instnance of TrainingNetworkMonitoring
        /// </summary>
        /// <param name="analyticEventManager">analytic event manager</param>
        /// <param name="messenger">event messenger</param>
        public TrainingNetworkMonitoring(IAnalyticEventManager analyticEventManager, IEventAggregator messenger,
            IMpSessionMonitor mpSessionMonitor)
        {
            // The clock and the network checker come from the IoC container rather than from the
            // parameters; a missing one throws ArgumentException.
            clock = IoC.Get<IClock>() 
                ?? throw new ArgumentException("IClock is null in TrainingNetworkMonitoring.");

            var networkCheckingManager = IoC.Get<INetworkCheckingManager>()
                ?? throw new ArgumentException("NetworkCheckingManager is null in TrainingNetworkMonitoring.");

            this.mpSessionMonitor = mpSessionMonitor 
                ?? throw new ArgumentException("IMpSessionMonitor is null in TrainingNetworkMonitoring.");

            this.eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName)
                ?? throw new ArgumentNullException(nameof(analyticEventManager));

            this.connected = networkCheckingManager.CurrentStatus.IsNetworkConnected;
            // Starting offline opens an offline span at construction time, so the time until the
            // first reconnection is counted.
            if (!this.connected)
            {
                disconnectionTime = clock.Now;
            }

            // Records whether the network was ever connected; later code only sets it to true,
            // never back to false.
            this.wasConnected = networkCheckingManager.CurrentStatus.IsNetworkConnected;

            // Subscribing last means no status message is handled before the fields are set.
            messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// Send analytic event with multiplayer and local netowrk statistics
        /// </summary>
        /// <param name="activityId">activity id for multiplayer training</param>
        public void Send(Guid activityId)
        {
            eventDataCollector.WithParameterValue(ActivityId, activityId.ToString());
            eventDataCollector.WithParameterValue(MpSuccessConnectionCount, mpSessionMonitor.SuccessfulConnectCount);
            eventDataCollector.WithParameterValue(MpFailedConnectionCount, mpSessionMonitor.DisconnectCount);
            // With no successful multiplayer connection, the offline time is reported as -1
            // instead of a duration.
            if (mpSessionMonitor.SuccessfulConnectCount == 0)
            {
                eventDataCollector.WithParameterValue(MpOfflineTime, -1);
            }
            else
            {
                eventDataCollector.WithParameterValue(MpOfflineTime, mpSessionMonitor.TotalOfflineTime.TotalSeconds);
            }
            eventDataCollector.WithParameterValue(MaxLatency, mpSessionMonitor.MaxLatency);
            eventDataCollector.WithParameterValue(AvgLatency, mpSessionMonitor.AvgLatency);
            // Reasons are sent as Name:count pairs, and the parameter is left out when there are
            // none.
            var reasons = DisconnectReasonsForAnalytics(mpSessionMonitor.DisconnectReasons);
            if (!string.IsNullOrEmpty(reasons))
            {
                eventDataCollector.WithParameterValue(DisconnectReasons, reasons);
            }

            eventDataCollector.WithParameterValue(DisconnectNetCount, this.disconnectNetCount);
            // A network that has not been connected since construction reports -1 rather than the
            // time spent offline.
            if (!this.wasConnected)
            {
                eventDataCollector.WithParameterValue(NetworkOfflineTime, -1);
            }
            else
            {
                if (!this.connected)
                {
                    // Folds the ongoing offline span into the running total before reporting it.
                    sumOfflineTime = sumOfflineTime.Add(clock.Now - disconnectionTime);
                }

                eventDataCollector.WithParameterValue(NetworkOfflineTime, sumOfflineTime.TotalSeconds);
            }

            // The returned task is passed to AsyncCall and not awaited here.
            this.eventDataCollector.SendAsync().AsyncCall();
        }

        internal void NetworkStatusChanged(NetworkStatusChangedMessage message)
        {
            // Only transitions change the counters; repeated messages with the same status do
            // nothing. Example: going offline at 100 s and back at 130 s gives one disconnection
            // and 30 s of offline time.
            if (!message.Status.IsNetworkConnected)
            {
                if (this.connected)
                {
                    this.disconnectNetCount++;
                    this.disconnectionTime = this.clock.Now;
                }
            }
            else
            {
                if (!this.connected)
                {
                    this.sumOfflineTime = this.sumOfflineTime.Add(clock.Now - disconnectionTime);
                }
            }

            this.connected = message.Status.IsNetworkConnected;
            if (this.connected)
            {
                this.wasConnected = true;
            }
        }

        void IHandle<NetworkStatusChangedMessage>.Handle(NetworkStatusChangedMessage message)
        {
            this.NetworkStatusChanged(message);
        }
        /// <summary>
        /// Example: a dictionary mapping Timeout to 2 builds "Timeout:2,", and the trailing comma
        /// is then cut; an empty dictionary gives an empty string. Pairs follow the dictionary's
        /// enumeration order.
        /// </summary>
        internal static string DisconnectReasonsForAnalytics(Dictionary<DisconnectReason, int> disconnectReasons)
        {
            var result = disconnectReasons.Aggregate(string.Empty, (current, kv) => current + $"{Enum.GetName(typeof(DisconnectReason), kv.Key)}:{kv.Value},");

            if (result.EndsWith(","))
            {
                result = result.Remove(result.Length - 1);
            }

            return result;
        }
        /// <summary>
        /// The event name and the parameter keys of the analytics event.
        /// </summary>
        private const string EventName = "activity_network_event";
        private const string ActivityId = "activity_id";
        private const string MpSuccessConnectionCount = "mp_success_count";
        private const string MpFailedConnectionCount = "mp_failed_count";
        private const string MaxLatency = "mp_latency_max";
        private const string AvgLatency = "mp_latency_avg";
        private const string DisconnectReasons = "mp_disconnect_reasons";
        private const string MpOfflineTime = "mp_offline_time_second";
        private const string DisconnectNetCount = "network_disconnect_count";
        private const string NetworkOfflineTime = "network_offline_time_second";
        private readonly IAnalyticEventDataCollector eventDataCollector;
        private readonly IMpSessionMonitor mpSessionMonitor;
        private readonly IClock clock;
        /// <summary>
        /// Number of online-to-offline transitions seen by NetworkStatusChanged.
        /// </summary>
        private int disconnectNetCount;
        private bool connected;
        private bool wasConnected;
        /// <summary>
        /// Sum of finished offline spans; an open span is measured from disconnectionTime.
        /// </summary>
        private TimeSpan sumOfflineTime = TimeSpan.Zero;
        /// <summary>
        /// Clock reading when the current offline span began; it has meaning only while connected
        /// is false.
        /// </summary>
        private TimeSpan disconnectionTime = TimeSpan.Zero;
    }
}
