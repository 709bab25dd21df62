/*
 * Starts Unity Gaming Services, signs the player in anonymously, fetches Remote Config for the
 * given user id and exposes the fetched values through Store. The constructor starts
 * InitializeServices without awaiting it and sets Store at once, so Store first wraps whatever
 * appConfig holds at that moment. OnFetchCompleted later replaces it with a fresh wrapper. Steps
 * run in a fixed order: services are initialized, then sign-in, then the config fetch, because the
 * fetch needs a signed-in session. SignOut ends the session and detaches the fetch handler.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Utils.Threading;
using Sydenor.RemoteConfig;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.RemoteConfig;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.ABTesting
{
    public class ABTestingManager : IRuntimeConfigStoreProvider
    {
        public IRuntimeConfig Store { get; private set; }

        /// <summary>
        /// Sent to Remote Config as the custom user id, so assignment is per app user rather than
        /// per anonymous player.
        /// </summary>
        private int userId;
        
        public ABTestingManager(int userId)
        {
            this.userId = userId;
            InitializeServices().AsyncCall();
            Store = new RuntimeConfigWrapper(RemoteConfigService.Instance.appConfig);
        }

        private async Task InitializeServices()
        {
            try
            {
                // Skips InitializeAsync when another caller has already initialized the services.
                if (UnityServices.State != ServicesInitializationState.Initialized)
                {
                    await UnityServices.InitializeAsync();
                }
                await SignInAndLoadDataFromServices();
                Log.Info("Initialization and signin complete.");
            }
            catch (ServicesInitializationException e)
            {
                Log.Error(e.Message);
            }
        }

        private async Task SignInAndLoadDataFromServices()
        {
            await SignInIfNecessary();
            Log.Info("Player id: " + AuthenticationService.Instance.PlayerId);
            await LoadRemoteConfig();
        }

        private async Task LoadRemoteConfig()
        {
            try
            {
                // Subscribed before the fetch starts, so the completion of this fetch is not
                // missed.
                RemoteConfigService.Instance.FetchCompleted += OnFetchCompleted;
                RemoteConfigService.Instance.SetEnvironmentID(ABTestingConstants.Environment);
                // The integer becomes its decimal text, e.g. 42 gives "42".
                RemoteConfigService.Instance.SetCustomUserID(userId.ToString());
                
                await RemoteConfigService.Instance.FetchConfigsAsync(
                    new RemoteConfigUserAttributes(), 
                    new RemoteConfigAppAttributes());
                
                // Reads the assigned group key, falling back to an empty string when the key is
                // absent.
                Log.Info("GROUP: " + RemoteConfigService.Instance.appConfig.GetString(
                    ABTestingConstants.Keys.AssignedGroup, string.Empty));
                Log.Info("Remote config loaded successfully.");
            }
            catch (System.Exception e)
            {
                Log.Error(e.Message);
            }
        }

        private async Task SignInIfNecessary()
        {
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                Log.Info("Signing in...");
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }
        }

        public void SignOut()
        {
            if (AuthenticationService.Instance.IsSignedIn)
            {
                AuthenticationService.Instance.SignOut(false);
                // Clears the stored session token, so a later anonymous sign-in does not resume
                // this session.
                AuthenticationService.Instance.ClearSessionToken();
            }

            RemoteConfigService.Instance.FetchCompleted -= OnFetchCompleted;
        }

        private void OnFetchCompleted(ConfigResponse configResponse)
        {
            // Wraps the current appConfig again after each completed fetch, so readers of Store
            // see the new values.
            Store = new RuntimeConfigWrapper(RemoteConfigService.Instance.appConfig);
        }
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();
    } 
}
