/*
 * Overall network status, from not initialised up to connected.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public enum NetworkCheckingStatusType
    {
        NotInitialized,
        NotReachable,
        ReachableNotConnected,
        Connected
    }
}
