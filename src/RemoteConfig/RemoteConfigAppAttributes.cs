/*
 * Has no members. An instance is passed as the app attributes argument of FetchConfigsAsync.
 */
namespace Sydenor.RemoteConfig
{
    public class RemoteConfigAppAttributes
    {
    }
}
