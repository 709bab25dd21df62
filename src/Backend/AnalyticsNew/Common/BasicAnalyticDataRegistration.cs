/*
 * The central registration point for the user, session and context data that analytics uses. Each
 * call fans out to the events container factory and to the snowplow subject, session and context
 * factories. Event-aggregator messages keep these up to date. Subscription updates change the
 * user_type property added to new containers, user refreshes re-register the snowplow subject, and
 * training state starts or stops session checking. Subscription updates have effect only after
 * RegisterUser, because the container factory drops updates while it holds no user properties.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.AnalyticsNew.Snowplow;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Message;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    /// <summary>
    /// Subscribes event aggregator to keep your model up to date. Model is a user context data, subscribtions and training informations
    /// </summary>
    [UsedImplicitly]
    public class BasicAnalyticDataRegistration : EventAggregatorSubscriber, IAnalyticDataRegistration,
        IHandle<UserSubscriptionUpdatedMessage>, 
        IHandle<UserRefreshedMessage>,
        IHandle<TrainingStateChangedMessage>
    {
        private readonly IAnalyticEventsContainerFactory containerFactory;
        private readonly ISnowplowUserSubjectFactory snowplowUserSubjectFactory;
        private readonly ISnowplowUserSessionManager snowplowUserSessionManager;
        private readonly ISnowplowContextFactory snowplowContextFactory;

        public BasicAnalyticDataRegistration(IAnalyticEventsContainerFactory containerFactory, ISnowplowContextFactory snowplowContextFactory,
            ISnowplowUserSubjectFactory snowplowUserSubjectFactory, ISnowplowUserSessionManager snowplowUserSessionManager) : base(null, true)
        {
            this.containerFactory = containerFactory;
            this.snowplowUserSubjectFactory = snowplowUserSubjectFactory;
            this.snowplowUserSessionManager = snowplowUserSessionManager;
            this.snowplowContextFactory = snowplowContextFactory;
        }

        public void RegisterUser(UserData user)
        {
            containerFactory.RegisterUser(user);
            snowplowUserSubjectFactory.RegisterUser(user);
        }

        /// <summary>
        /// Clears every target that RegisterUser filled, and also session state and the
        /// "user_context" context, which RegisterUser does not set.
        /// </summary>
        public void UnregisterUser()
        {
            containerFactory.UnregisterUser();
            snowplowUserSubjectFactory.UnregisterUser();
            snowplowUserSessionManager.UnregisterUser();
            snowplowContextFactory.UnregisterContext("user_context");
        }

        public void UserSessionActivityChanged(bool appOnBackground)
        {
            snowplowUserSessionManager.UserSessionActivityChanged(appOnBackground);
        }
        public void Handle(UserSubscriptionUpdatedMessage message)
        {
            // A null message is passed on as a null subscription.
            UpdateSubscription(message?.CurrentUserSubscription);
        }

        public void Handle(UserRefreshedMessage message)
        {
            // A refresh updates only the snowplow subject; the container factory keeps the
            // user_sydenor_id set by RegisterUser.
            UpdateUser(message?.User);
        }

        public void Handle(TrainingStateChangedMessage message)
        {
            TrainingStateChanged(message.State);
        }

        public void RegisterContext(AnalyticContext context)
        {
            snowplowContextFactory.RegisterContext(context);
        }

        private void TrainingStateChanged(TrainingState messageState)
        {
            if (snowplowUserSessionManager == null) return;
            // Checking stops while training runs and resumes when it finishes; any other state
            // leaves it unchanged.
            switch (messageState)
            {
                case TrainingState.Running:
                    snowplowUserSessionManager.StopChecking();
                    break;
                case TrainingState.Finished:
                    snowplowUserSessionManager.StartChecking();
                    break;
            }
        }

        private void UpdateSubscription(UserSubscription us)
        {
            containerFactory.UpdateUserProperties(us);
        }
        
        private void UpdateUser(UserData ud)
        {
            snowplowUserSubjectFactory.RegisterUser(ud);
        }
    }
}
