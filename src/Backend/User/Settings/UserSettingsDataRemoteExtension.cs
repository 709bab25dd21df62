using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// Questions asked of the synced settings.
    /// </summary>
    public static class UserSettingsDataRemoteExtension
    {
        /// <summary>
        /// The route chosen on the dashboard; 0 when none is.
        /// </summary>
        public static int GetSelectedRouteId(this UserSettingsDataRemote settings)
        {
            return settings?.SelectedRouteId ?? 0;
        }

        /// <summary>
        /// Chooses the dashboard's route.
        /// </summary>
        public static void SetSelectedRouteId(this UserSettingsDataRemote settings, int routeId)
        {
            settings.SelectedRouteId = routeId;
        }

        /// <summary>
        /// How close, in metres, riders get before the overtaking view starts.
        /// </summary>
        public static double GetOvertakingDistance(this UserSettingsDataRemote settings)
        {
            return settings.OvertakingDistance;
        }

        /// <summary>
        /// Rider labels show unless the user chose to hide them.
        /// </summary>
        public static bool AreRiderLabelsEnabled(this UserSettingsDataRemote settings)
        {
            return settings.RiderLabelsVisibility != RiderLabelsVisibility.Hide;
        }

        /// <summary>
        /// The settings that differ between the stored and the changed copy, by property name with
        /// the changed value; nested values are compared by their content.
        /// </summary>
        public static Dictionary<string, object> GetChangedAttributes(this UserSettingsDataRemote stored, UserSettingsDataRemote changed)
        {
            var result = new Dictionary<string, object>();
            foreach (var property in typeof(UserSettingsDataRemote).GetProperties())
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var newValue = property.GetValue(changed);
                var oldValue = stored == null ? null : property.GetValue(stored);
                if (!JToken.DeepEquals(ToToken(oldValue), ToToken(newValue)))
                {
                    result[property.Name] = newValue;
                }
            }
            return result;
        }

        private static JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
