/*
 * Has no members. An instance is passed as the user attributes argument of FetchConfigsAsync.
 */
namespace Sydenor.RemoteConfig
{
    public class RemoteConfigUserAttributes
    {
    }
}
