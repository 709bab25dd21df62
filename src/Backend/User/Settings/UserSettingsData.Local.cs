/*
 * Holds the device-only share of the user settings, which the helper fills from the legacy object
 * and copies back into it when the Ids match.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.User.Settings
{
    public class UserSettingsDataLocal : BaseData
    {
        public static readonly float[] UiScaleValues = { 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };
        public const float DefaultUiScale = 1.0f;

        public string AppVersion { get; set; }
        public string RememberMe { get; set; }
        public float UIScale { get; set; } = DefaultUiScale;
        public bool AntEverUsed { get; set; }
        public UserAvatarSetup LastAvatarSetup { get; set; }

        /// <summary>
        /// The avatar setup last used with a road bike, kept with the other local settings.
        /// </summary>
        public UserAvatarSetup LastSelectedRoadBike { get; set; }

        /// <summary>
        /// Has the same effect as setting the property directly. MapLegacySettingToLocal never sets
        /// this value, so it stays null until something assigns it.
        /// </summary>
        public void SetLastSelectedRoadBike(UserAvatarSetup setup)
        {
            LastSelectedRoadBike = setup;
        }
        public bool ShowAppUpdatedScreen { get; set; }
    }
}
