// Stand-in for the Facebook SDK's settings asset (Facebook.Unity.Settings): no Facebook app is
// set up here, so the app id is empty.
namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static string AppId => string.Empty;
    }
}
