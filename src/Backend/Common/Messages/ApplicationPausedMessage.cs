/*
 * Carries whether the application is now paused (true) or no longer paused (false).
 */
namespace Sydenor.Backend.Common.Messages
{
    public class ApplicationPausedMessage
    {
        public bool IsPaused { get; }

        public ApplicationPausedMessage(bool isPaused)
        {
            IsPaused = isPaused;
        }
    }
}
