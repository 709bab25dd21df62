namespace Sydenor.Backend.User
{
    /// <summary>
    /// Published after the user's profile was edited and saved on this device.
    /// </summary>
    public class UserDataChangedMessage
    {
        public readonly UserData Data;

        public UserDataChangedMessage(UserData data)
        {
            Data = data;
        }
    }
}
