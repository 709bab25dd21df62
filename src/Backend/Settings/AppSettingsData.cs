/*
 * A plain settings record that AppSettingsDao persists as JSON. The field initialisers of a fresh
 * instance are the defaults Init stores when nothing is saved yet.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsData
    {
        public const int DefaultVideoQuality = 720;

        // global
        public int LoggedUser = 0;
        public string Lang = null;

        public bool UseGlobalBike = false;

        public string AppVersion = null;

        public string LastAssetBundleUrl = null;

        public int VideoQuality = DefaultVideoQuality;
        public bool AutoVideoQuality = true;
        public int GraphicsQuality = 2;
        public bool SoundsEnabled = true;
    }
}
