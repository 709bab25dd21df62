/*
 * Builds the container that wraps outgoing events with the client id, a timestamp and the
 * registered user properties. The user properties sit in one dictionary guarded by a lock, so
 * registration, updates and Create can run on different threads. RegisterUser replaces the set,
 * UpdateUserProperties changes only user_type, and UnregisterUser empties it. Create reads the
 * properties current at the time of the call.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription.Model;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    /// <summary>
    /// Register user data and append every new event with registered user properties
    /// </summary>
    public class BasicAnalyticEventsContainerFactory : IAnalyticEventsContainerFactory
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        private readonly IBuildConfig buildConfig;
        private readonly IAnalyticConfig analyticConfig;
        private readonly object userDataLock;
        private readonly Dictionary<string, string> userProperties;

        public BasicAnalyticEventsContainerFactory(IBuildConfig buildConfig, IAnalyticConfig analyticConfig)
        {
            this.analyticConfig = analyticConfig;
            this.buildConfig = buildConfig;
            userDataLock = new object();
            userProperties = new Dictionary<string, string>();
        }

        public AnalyticEventsContainer Create()
        {
            var container = new AnalyticEventsContainer();
            AppendUserProperty(container);
            if (buildConfig.IsLorvavoApp)
            {
                // These two properties come after the registered ones and are read on every
                // Create, even when no user is registered.
                container.AddUserProperty("tg_login", Sydenor.Backend.LorvaVo.TgManager.TgSubscriptionStatus.TgLoginStatus.ToString());
                container.AddUserProperty("tg_subscription", Sydenor.Backend.LorvaVo.TgManager.TgSubscriptionStatus.SubscriptionActive.ToString());
            }
            container.ClientId = analyticConfig.ClientId;
            // Unix milliseconds multiplied by 1000, which gives microseconds at millisecond
            // precision: 123 ms after the epoch becomes 123000.
            container.TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
            return container;
        }

        public void RegisterUser(UserData userData)
        {
            lock (userDataLock)
            {
                // The dictionary is cleared before the null check, so registering null has the
                // same effect as UnregisterUser.
                userProperties.Clear();
                try
                {
                    if (userData == null) return;
                    userProperties.Add("user_sydenor_id", userData.Id.ToString());
                    // user_type starts as the Unknown subscription value until
                    // UpdateUserProperties replaces it.
                    userProperties.Add("user_type", Sydenor.Backend.AnalyticsNew.AnalyticsExtension.ToAnalyticValue(AnalyticsSubscriptionType.Unknown));
                    Log.Debug("User was registered into analytics event container");
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Cannot obtain user data");
                }
            }
        }

        public void UnregisterUser()
        {
            lock (userDataLock)
            {
                userProperties.Clear();
            }

            Log.Debug("User was unregistered from analytics event container");
        }

        public void UpdateUserProperties(UserSubscription subscription)
        {
            lock (userDataLock)
            {
                // An empty dictionary means no user is registered, so the update is dropped
                // instead of creating a partial user entry.
                if (userProperties.Count <= 0)
                {
                    Log.Warn(
                        "Cannot update user data with subscription info." +
                        "UpdateUserProperties can not be called before registering user data." +
                        "Call RegisterUser before calling UpdateUserProperties");
                    return;
                }

                try
                {
                    // The indexer replaces the existing user_type; if the conversion throws, the
                    // previous value stays.
                    userProperties["user_type"] = subscription.ToAnalyticsSubscriptionValue();
                    Log.Debug("User subscription data was updated into analytics event container");
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Cannot update user data");
                }
            }
        }

        private void AppendUserProperty(AnalyticEventsContainer container)
        {
            lock (userDataLock)
            {
                // With no user registered, the container keeps its default UserId and gets no user
                // properties.
                if (userProperties.Count == 0) 
                    return;
                // user_sydenor_id also becomes the UserId, and the loop below sends it again as an
                // ordinary user property.
                container.UserId = userProperties.ContainsKey("user_sydenor_id") ? userProperties["user_sydenor_id"] : string.Empty;
                foreach (var userProperty in userProperties)
                    container.AddUserProperty(userProperty.Key, userProperty.Value);
            }
        }
    }
}
