/*
 * Firebase setup stages numbered 0 to 4, with InternalError set apart at 99.
 */
namespace Sydenor.Backend.Firebase
{
    public enum FirebaseInitStatus
    {
        Uninitialized,
        Initializing,
        Fixing,
        Initialized,
        MissingDependency,
        InternalError = 99
    }
}
