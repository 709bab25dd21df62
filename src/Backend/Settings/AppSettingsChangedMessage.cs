/*
 * Carries the settings object that AppSettingsManager.SaveIf has just stored, published on the UI
 * thread.
 */
namespace Sydenor.Backend.Settings
{
    public class AppSettingsChangedMessage
    {
        public AppSettingsData Data { get; private set; }

        public AppSettingsChangedMessage(AppSettingsData data)
        {
            Data = data;
        }
    }
}
