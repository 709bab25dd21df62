/*
 * Carries whether the user's mandatory data loaded successfully.
 */
namespace Sydenor.Backend.User
{
    public class UserMandatoryDataLoadedMessage
    {
        public UserMandatoryDataLoadedMessage(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }
}
