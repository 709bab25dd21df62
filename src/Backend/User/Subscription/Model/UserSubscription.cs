using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.User.Subscription.Model
{
    /// <summary>
    /// The member's subscription state. The remaining time is counted on a monotonic clock from
    /// the moment of creation, so moving the device's date does not extend a trial or
    /// subscription; once the remaining time is used up, the subscription is expired.
    /// </summary>
    public class UserSubscription : IEquatable<UserSubscription>
    {
        private readonly UserSubscriptionData data;
        private readonly IClock clock;

        /// <summary>
        /// Monotonic time at which the trial or paid period ends.
        /// </summary>
        private readonly TimeSpan expiresAtClock;

        /// <param name="data">The server's answer.</param>
        /// <param name="clock">Monotonic clock.</param>
        /// <param name="age">How long ago the server sent the data.</param>
        public UserSubscription(UserSubscriptionData data, IClock clock, TimeSpan age)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            var remainingAtServer = TimeSpan.FromSeconds(data.ExpiresInSeconds ?? 0);
            // A negative age (device clock set back) must not add time.
            expiresAtClock = clock.Now + remainingAtServer - (age > TimeSpan.Zero ? age : TimeSpan.Zero);
        }

        /// <summary>
        /// Time left of the trial or paid period; zero once it has ended.
        /// </summary>
        public TimeSpan ExpiresIn
        {
            get
            {
                var left = expiresAtClock - clock.Now;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        public bool IsExpired => ExpiresIn <= TimeSpan.Zero;

        public bool DeviceAllowed => data.DeviceAllowed;

        /// <summary>
        /// A running trial or paid period, on an allowed device: the member may ride.
        /// </summary>
        public bool IsValid => !IsExpired && DeviceAllowed;

        public bool IsTrialMode => data.IsTrial;

        public bool IsTrialActive => IsTrialMode && !IsExpired;

        public bool IsTrialExpired => IsTrialMode && IsExpired;

        /// <summary>
        /// The member has had a paid subscription.
        /// </summary>
        public bool HasSubscriptionData => !string.IsNullOrEmpty(data.PlanId);

        public bool HasPendingSubscription => data.HasPendingSubscription;

        public long CancelledAtUnix => data.CancelledAtUnix;

        public bool HasActivatedReturningUserBonus => data.HasActivatedReturningUserBonus;

        public bool Equals(UserSubscription other)
        {
            if (other == null)
            {
                return false;
            }
            // The same end, give or take the time between two answers.
            return data.IsTrial == other.data.IsTrial
                   && Math.Abs((expiresAtClock - other.expiresAtClock).TotalMinutes) < 1
                   && data.PlanId == other.data.PlanId
                   && data.HasPendingSubscription == other.data.HasPendingSubscription
                   && data.DeviceAllowed == other.data.DeviceAllowed
                   && data.CancelledAtUnix == other.data.CancelledAtUnix
                   && data.HasActivatedReturningUserBonus == other.data.HasActivatedReturningUserBonus;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserSubscription);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(data.IsTrial, data.PlanId, data.DeviceAllowed);
        }

        public override string ToString()
        {
            return $"Trial: {IsTrialMode}, expires in: {ExpiresIn}, plan: {data.PlanId}, device allowed: {DeviceAllowed}, pending: {HasPendingSubscription}";
        }
    }
}
