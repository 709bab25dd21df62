/*
 * Adapts a Remote Config RuntimeConfig to IRuntimeConfig by forwarding each key and default to the
 * matching getter. It reads whatever the wrapped object holds at call time. Defaults are 0, 0,
 * false and an empty string.
 */
using Unity.Services.RemoteConfig;

namespace Sydenor.RemoteConfig
{
    public class RuntimeConfigWrapper : IRuntimeConfig
    {
        private readonly RuntimeConfig runtimeConfig;
        
        public RuntimeConfigWrapper(RuntimeConfig runtimeConfig)
        {
            this.runtimeConfig = runtimeConfig;
        }
        
        public int GetInt(string key, int defaultValue = 0)
        {
            return runtimeConfig.GetInt(key, defaultValue);
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return runtimeConfig.GetFloat(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return runtimeConfig.GetBool(key, defaultValue);
        }

        public string GetString(string key, string defaultValue = "")
        {
            return runtimeConfig.GetString(key, defaultValue);
        }
    }
}
