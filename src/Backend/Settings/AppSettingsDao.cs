/*
 * Stores the whole settings object as JSON under the single key settings; RemoveAll deletes only
 * that key.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    public class AppSettingsDao : BaseDao
    {
        private const string storageKey = "settings";

        public AppSettingsData Load()
        {
            // The typed null lets the generic LoadJson infer AppSettingsData.
            return storage.LoadJson(storageKey, (AppSettingsData) null);
        }

        public void Save(AppSettingsData settings)
        {
            storage.SaveJson(storageKey, settings);
        }

        public override void RemoveAll()
        {
            storage.Delete(storageKey);
        }
    }
}
