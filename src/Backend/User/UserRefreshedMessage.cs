/*
 * UserManager publishes this event with the user it has just downloaded and saved.
 */
namespace Sydenor.Backend.User
{
    public class UserRefreshedMessage
    {
        public readonly UserData User;

        public UserRefreshedMessage(UserData user)
        {
            User = user;
        }
    }
}
