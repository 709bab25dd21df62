using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Stores each signed-in user's profile and settings on the device under "users/{id}/...".
    /// </summary>
    public class UserDao : BaseDao
    {
        private const string UsersKey = "users";
        private const string ProfileKey = "profile";
        private const string LegacySettingsKey = "settings";
        private const string LocalSettingsKey = "settings_local";

        private readonly string appVersion;

        /// <param name="appVersion">Version with build of the app, written into new local settings.</param>
        public UserDao(string appVersion, IStorageManager storage = null) : base(storage)
        {
            this.appVersion = appVersion;
        }

        public override void RemoveAll()
        {
            storage.DeleteAll(UsersKey);
        }

        /// <summary>
        /// The stored profile, or null when there is none or it belongs to another id.
        /// </summary>
        public UserData Load(int id)
        {
            var key = StorageManager.CreateUserKey(id, ProfileKey);
            var user = storage.LoadJson<UserData>(key);
            return CheckId(user, id, key) ? user : null;
        }

        public void Save(UserData user)
        {
            storage.SaveJson(StorageManager.CreateUserKey(user.Id, ProfileKey), user);
        }

        /// <summary>
        /// Every user with a stored profile.
        /// </summary>
        public List<UserData> GetAll()
        {
            return storage.GetSubKeys(UsersKey, false)
                .Select(k => int.TryParse(k, out var id) ? Load(id) : null)
                .Where(u => u != null)
                .ToList();
        }

        /// <summary>
        /// Settings in the older one-file form; defaults when none are stored.
        /// </summary>
        public UserSettingsDataLegacy LoadLegacySettings(int id)
        {
            var key = StorageManager.CreateUserKey(id, LegacySettingsKey);
            var settings = storage.LoadJson<UserSettingsDataLegacy>(key);
            if (settings == null || !CheckId(settings, id, key))
            {
                settings = new UserSettingsDataLegacy { Id = id };
            }
            return settings;
        }

        public void SaveLegacySettings(UserSettingsDataLegacy settings)
        {
            storage.SaveJson(StorageManager.CreateUserKey(settings.Id, LegacySettingsKey), settings);
        }

        public void CreateSettingsIfNotExist(int id)
        {
            if (storage.LoadJson<UserSettingsDataLegacy>(StorageManager.CreateUserKey(id, LegacySettingsKey)) == null)
            {
                SaveLegacySettings(new UserSettingsDataLegacy { Id = id });
            }
        }

        /// <summary>
        /// The device-only settings; with create, missing settings are made (stamped with the app
        /// version) and stored.
        /// </summary>
        public UserSettingsDataLocal LoadSettings(int id, bool create = false)
        {
            var key = StorageManager.CreateUserKey(id, LocalSettingsKey);
            var settings = storage.LoadJson<UserSettingsDataLocal>(key);
            if (settings != null && !CheckId(settings, id, key))
            {
                settings = null;
            }
            if (settings == null && create)
            {
                settings = new UserSettingsDataLocal { Id = id, AppVersion = appVersion };
                SaveSettings(settings);
            }
            return settings;
        }

        public void SaveSettings(UserSettingsDataLocal settings)
        {
            storage.SaveJson(StorageManager.CreateUserKey(settings.Id, LocalSettingsKey), settings);
        }
    }
}
