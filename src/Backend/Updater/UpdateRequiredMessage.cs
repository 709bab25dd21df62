/*
 * Carries a VersionUpdateInfo as the payload of an update-required message.
 */
namespace Sydenor.Backend.Updater
{
    public class UpdateRequiredMessage
    {
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateRequiredMessage(VersionUpdateInfo info)
        {
            UpdateInfo = info;
        }
    }
}
