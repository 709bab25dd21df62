using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity;
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Questions asked of a user's profile.
    /// </summary>
    public static class UserDataExtension
    {
        /// <summary>
        /// Roles that open the admin tools.
        /// </summary>
        private static readonly string[] AdvancedRoles = { "admin", "tester" };

        /// <summary>
        /// A new member in a running trial; such members are offered AR routes first.
        /// </summary>
        public static bool IsNewUserTrial(this UserData user, UserSubscription subscription)
        {
            return user != null && subscription != null && subscription.IsTrialActive && !subscription.HasSubscriptionData;
        }

        public static bool IsAdvancedUser(this UserData user)
        {
            return user?.Roles != null && user.Roles.Any(r => AdvancedRoles.Contains(r, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Choosing between the user's own and the machine-wide device sets is an admin tool.
        /// </summary>
        public static bool CanChangeBikeSource(this UserData user)
        {
            return user.IsAdvancedUser();
        }

        /// <summary>
        /// The simulated trainers are an admin tool.
        /// </summary>
        public static bool CanUseSimulators(this UserData user)
        {
            return user.IsAdvancedUser();
        }

        /// <summary>
        /// Showing a route's hash is an admin tool.
        /// </summary>
        public static bool CanShowRouteHash(this UserData user)
        {
            return user.IsAdvancedUser();
        }

        /// <summary>
        /// The user's heart-rate or power zones; null for any other attribute.
        /// </summary>
        public static List<UserZoneData> GetZonesForAttribute(this UserData user, SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.HeartRate:
                    return user.HrZones;
                case SydenorAttribute.Power:
                    return user.PowerZones;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The 0-based index of the zone the value falls in.
        /// </summary>
        public static int GetZone(this IReadOnlyList<UserZoneData> zones, double value)
        {
            return ActivityHelper.GetZone(zones as List<UserZoneData> ?? zones.ToList(), value);
        }

        /// <summary>
        /// Marks the profile as changed on this device: one past the server timestamp it was based
        /// on, so it is newer than that server copy but not than a later change from another device.
        /// </summary>
        public static void SetLastUpdateAsLocallyChanged(this UserData user)
        {
            user.LastUpdate++;
        }
    }
}
