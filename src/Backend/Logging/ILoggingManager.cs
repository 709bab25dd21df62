/*
 * Attaches the user's identity and extra key-value metadata to logging.
 */
namespace Sydenor.Backend.Logging
{
    public interface ILoggingManager
    {
        void SetUser(string username, string userId, string email);

        void SetUserMetadata(string key, string value);
    }
}
