using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.User.Subscription.Model
{
    /// <summary>
    /// The member's subscription as the API reports it, stamped with the time it was fetched.
    /// Times are UTC.
    /// </summary>
    public class UserSubscriptionData
    {
        [DataMember(Name = "isTrial")]
        public bool IsTrial { get; set; }

        /// <summary>
        /// Seconds left of the trial or paid period when the server answered, counted by the
        /// server so the device's date plays no part; none means nothing was ever granted.
        /// </summary>
        [DataMember(Name = "expiresInSeconds")]
        public long? ExpiresInSeconds { get; set; }

        /// <summary>
        /// Plan of a paid subscription, present once the member has paid at least once.
        /// </summary>
        [DataMember(Name = "planId")]
        public string PlanId { get; set; }

        [DataMember(Name = "pendingSubscription")]
        public bool HasPendingSubscription { get; set; }

        /// <summary>
        /// Whether this device is within the member's device limit.
        /// </summary>
        [DataMember(Name = "deviceAllowed")]
        public bool DeviceAllowed { get; set; }

        /// <summary>
        /// Unix seconds of the cancellation; 0 when never cancelled.
        /// </summary>
        [DataMember(Name = "cancelledAt")]
        public long CancelledAtUnix { get; set; }

        [DataMember(Name = "returningUserBonusActivated")]
        public bool HasActivatedReturningUserBonus { get; set; }

        /// <summary>
        /// When the data came from the server, by the device's clock.
        /// </summary>
        public DateTime LastServerUpdateUtc { get; set; }
    }
}
