/*
 * Outcome of one API check attempt; Unknown is 0 and Fail is set to 99.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum CheckAttemptResultType
    {
        Unknown = 0,
        Success = 1,
        Timeout = 2,
        Fail = 99,
    }
}
