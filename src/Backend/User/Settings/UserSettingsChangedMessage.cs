namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// Published after the user's synced settings changed.
    /// </summary>
    public class UserSettingsChangedMessage
    {
        public readonly UserSettingsDataRemote Data;

        public UserSettingsChangedMessage(UserSettingsDataRemote data)
        {
            Data = data;
        }
    }
}
