/*
 * Typed runtime config lookup by key, each taking a default value.
 */
namespace Sydenor.RemoteConfig
{
	public interface IRuntimeConfig
	{
		bool GetBool(string key, bool defaultValue = false);

		int GetInt(string key, int defaultValue = 0);

		float GetFloat(string key, float defaultValue = 0);

		string GetString(string key, string defaultValue = "");
	}
}
