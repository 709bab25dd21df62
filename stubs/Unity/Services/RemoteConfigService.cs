// Stand-in for Unity Remote Config (Unity.Services.RemoteConfig): the service is unreachable, so a
// fetch finishes as failed and the config answers every key with the caller's default.
using System;
using System.Threading.Tasks;

namespace Unity.Services.RemoteConfig
{
    /// <summary>How a config fetch ended.</summary>
    public enum ConfigRequestStatus
    {
        None,
        Failed,
        Success,
        Pending
    }

    /// <summary>Where the config values came from.</summary>
    public enum ConfigOrigin
    {
        Default,
        Cached,
        Remote
    }

    /// <summary>The answer to a config fetch.</summary>
    public struct ConfigResponse
    {
        public ConfigRequestStatus requestStatus;

        public ConfigOrigin requestOrigin;
    }

    /// <summary>Config values by key; this one holds none, so each getter returns its default.</summary>
    public class RuntimeConfig
    {
        public int GetInt(string key, int defaultValue = 0)
        {
            return defaultValue;
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return defaultValue;
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return defaultValue;
        }

        public string GetString(string key, string defaultValue = "")
        {
            return defaultValue;
        }
    }

    /// <summary>Fetches the app's remote config.</summary>
    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; } = new RemoteConfigService();

        public RuntimeConfig appConfig { get; } = new RuntimeConfig();

        public event Action<ConfigResponse> FetchCompleted;

        /// <summary>Would choose the environment fetched from; there is no service to fetch from.</summary>
        public void SetEnvironmentID(string environmentId)
        {
        }

        /// <summary>Would name the user in fetches; there is no service to fetch from.</summary>
        public void SetCustomUserID(string customUserId)
        {
        }

        /// <summary>Ends as failed with the default values, and tells FetchCompleted so.</summary>
        public Task<RuntimeConfig> FetchConfigsAsync<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            FetchCompleted?.Invoke(new ConfigResponse { requestStatus = ConfigRequestStatus.Failed, requestOrigin = ConfigOrigin.Default });
            return Task.FromResult(appConfig);
        }
    }
}
