using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Firebase.Firestore;
using fastJSON;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Firebase;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Device;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils.Threading;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Owns the signed-in user's profile and settings. A profile edit is marked as a local change
    /// and saved locally before the server copy is refreshed. Remote settings go to Firestore
    /// unless the build stores them locally.
    /// </summary>
    public class UserManager : EventAggregatorSubscriber,
        IUserManager,
        IRefreshable,
        IDataEditable<UserSettingsDataRemote>,
        IDataEditable<UserSettingsDataLocal>,
        IDataEditable<UserData>,
        ICachedData,
        IHandle<DeviceAdapterStateChangedMessage>,
        IHandle<ActivityUploadStatusMessage>
    {
        [NotNull] private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// The cached profile counts as fresh for this long before a refresh asks the API again.
        /// </summary>
        private static readonly TimeSpan UserSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(2);

        public const int MinimumUserAge = 15;

        private const string UserFirestoreCollection = "users";
        private const string SettingsFirestoreDocument = "sydenor-app-settings";
        private const string FirestoreSydenorAppSettingsSubCollection = "settings";

        [NotNull] private readonly UserDao userDao;
        private readonly int userId;
        
        private UserData user;
        [NotNull] private readonly CacheSyncOne<UserData> cacheSyncUser;
        [NotNull] private readonly OnlyOneTask<bool> deviceHistoryTask;
        private bool deviceHistorySynced;
        [NotNull] private readonly object userLock = new object();

        [CanBeNull] private UserSettingsDataRemote settingsRemote;
        [NotNull] private readonly object settingsRemoteLock = new object();
        [CanBeNull] private UserSettingsDataLocal settingsLocal;
        [NotNull] private readonly object settingsLocalLock = new object();

        private volatile bool requestInProgress;
        /// <summary>
        /// Holds back repeated refresh attempts after failures and is reset once a refresh
        /// succeeds.
        /// </summary>
        private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7);
        private readonly HttpRequestManager requestManager;
        private readonly PlatformMethods platformMethods;
        private readonly IFirebaseFirestoreDatabase firestoreDatabase;
        private readonly IBuildConfig buildConfig;

        public UserManager([NotNull] UserData user, bool isUserFresh) : base(null, true)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            userId = user.Id;

            userDao = IoC.Get<UserDao>();
            buildConfig = IoC.Get<IBuildConfig>();

            if (!UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig))
            {
                IFirebaseFirestoreDatabaseFactory databaseFactory = IoC.Get<IFirebaseFirestoreDatabaseFactory>();
                // The settings document path is built from the Firebase UID, so each user gets
                // their own settings document.
                firestoreDatabase = databaseFactory.Create($"{UserFirestoreCollection}/{user.FirebaseUId}/{FirestoreSydenorAppSettingsSubCollection}/", SettingsFirestoreDocument);
                firestoreDatabase.DocumentCallback += FirebaseFirestoreDatabase_SettingsChanged;
            }

            requestManager = IoC.Get<HttpRequestManager>();
            platformMethods = IoC.Get<PlatformMethods>();

            cacheSyncUser = new CacheSyncOne<UserData>(
                GetUserFromCache,
                GetUserFromApi,
                UserSyncSpan);
            deviceHistoryTask = new OnlyOneTask<bool>(SendDeviceHistoryAsync);

            // When the caller has just fetched the user, marking the cache fresh skips an
            // immediate second download.
            if (isUserFresh)
            {
                cacheSyncUser.SetFresh();
            }
            
            // first try to send it in app launch
            deviceHistoryTask.GetOrInvokeAsync().AsyncCall();
        }

        #region Data clearing

        /// <summary>
        /// Marks the cache expired as well as dropping the in-memory user, so the next refresh goes
        /// to the API.
        /// </summary>
        public void ClearCachedData()
        {
            user = null;
            cacheSyncUser.SetExpired();
            messenger.BeginPublishOnUIThread(new UserManagerDataClearedMessage());
            userDao.RemoveAll();
        }

        #endregion

        #region User

        [CanBeNull]
        public UserData GetUser()
        {
            return GetUserFromCache();
        }
        
        public async Task<int> GetEstimatedUserFtp()
        {
            return await new ApiOperationGetEstimatedUserFtp().SendAsync();
        }

        private UserData LoadUser(int id)
        {
            return userDao.Load(id);
        }

        public void Save(Action<UserData> dataActions)
        {
            SaveIf( s =>
            {
                dataActions.Invoke(s);
                return true;
            });
        }

        /// <summary>
        /// Edits a copy freshly loaded from the database rather than the in-memory user. Nothing is
        /// saved or published when the user row is missing or the callback returns false.
        /// </summary>
        public void SaveIf(Func<UserData, bool> dataActionsFunc)
        {
            UserData userData = LoadUser(userId);
            if (userData != null && dataActionsFunc(userData))
            {
                // Giving the record a locally-changed timestamp lets a later download see that the
                // local copy is newer and keep these edits.
                userData.SetLastUpdateAsLocallyChanged();

                // Avoids race condition between Refreshable.RefreshAsync and SendUserUpdate 
                // This is quite nasty.
                lock (userLock)
                {
                    user = userData;
                    userDao.Save(user);
                }

                // Expiring the cache and refreshing at once lets the download push local values
                // back to the server when the server copy is older.
                cacheSyncUser.SetExpired();
                cacheSyncUser.GetFreshAsync();

                messenger.PublishOnUIThread(new UserDataChangedMessage(user));
            }
        }

        public Task<UserData> RefreshUser()
        {
            cacheSyncUser.SetExpired();
            return cacheSyncUser.GetFreshAsync();
        }

        /// <summary>
        /// Returns local settings. Depending on cloud / local storage type, it gets the data from firebase cache or local db
        /// When use local storage is activated then it can happen there is no row in local DB and it will be created while returning data 
        /// </summary>
        public UserSettingsDataLocal GetLocalSettings()
        {
            lock (settingsLocalLock)
            {
                if (settingsLocal == null)
                {
                    settingsLocal = LoadLocalSettings();
                }
                return settingsLocal;
            }
        }

        /// <summary>
        /// Returns remote settings. Depending on cloud / local storage type, it gets the data from firebase cache or local db
        /// </summary>
        public UserSettingsDataRemote GetRemoteSettings()
        {
            lock (settingsRemoteLock)
            {
                if (UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig))
                {
                    if (settingsRemote == null)
                    {
                        settingsRemote = UserSettingsDataHelper.MapLegacySettingsToRemote(userDao.LoadLegacySettings(userId));
                    }
                }
                else
                {
                    if (settingsRemote == null)
                    {
                        settingsRemote = new UserSettingsDataRemote()
                        {
                            Id = userId
                        };
                    }
                }

                return settingsRemote;
            }
        }

        /// <summary>
        /// The callback edits a deep copy, so GetChangedAttributes can compare the stored settings
        /// with the edited ones field by field.
        /// </summary>
        public void SaveIf(Func<UserSettingsDataRemote, bool> changeSettingsFunc)
        {
            UserSettingsDataRemote changedSettings;
            lock (settingsRemoteLock)
            {
                // we need a deep copy for proper comparison
                changedSettings = JSON.DeepCopy(GetRemoteSettings());
            }

            if (changedSettings == null || !changeSettingsFunc(changedSettings))
            {
                return;
            }

            if (UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig))
            {
                UserSettingsDataLegacy legacyData = userDao.LoadLegacySettings(userId);
                lock (settingsRemoteLock)
                {
                    settingsRemote = changedSettings;
                    userDao.SaveLegacySettings(UserSettingsDataHelper.UpdateLegacySettingsWithRemoteSettings(legacyData, changedSettings));
                }
            }
            else
            {
                Dictionary<string, object> changedRemoteSettings;
                lock (settingsRemoteLock)
                {
                    UserSettingsDataRemote storedSettings = settingsRemote;
                    changedRemoteSettings = storedSettings.GetChangedAttributes(changedSettings);
                    settingsRemote = changedSettings;
                }

                if (changedRemoteSettings?.Count > 0)
                {
                    // The Id is always written with the changed fields so the Firestore document
                    // keeps its owner.
                    changedRemoteSettings.Add(nameof(UserSettingsDataRemote.Id), changedSettings.Id);
                    ExpandoObject changedRemoteSettingsJson = ToExpandoObject(changedRemoteSettings);

                    firestoreDatabase.AddOrUpdateDocument(changedRemoteSettingsJson);
                    messenger.PublishOnUIThread(new UserSettingsChangedMessage(changedSettings));
                }
            }
        }

        public void Save(Action<UserSettingsDataRemote> changeAction)
        {
            SaveIf(s =>
            {
                changeAction.Invoke(s);
                return true;
            });
        }

        public void Save(Action<UserSettingsDataLocal> changeAction)
        {
            SaveIf(s =>
            {
                changeAction.Invoke(s);
                return true;
            });
        }

        /// <summary>
        /// Works on a newly loaded instance rather than the cached one, so a false return leaves
        /// the cache untouched.
        /// </summary>
        public void SaveIf(Func<UserSettingsDataLocal, bool> changeSettingsFunc)
        {
            UserSettingsDataLocal changedSettings = LoadLocalSettings();
            if (changedSettings == null || !changeSettingsFunc(changedSettings))
            {
                return;
            }

            lock (settingsLocalLock)
            {
                settingsLocal = changedSettings;
                if (UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig))
                {
                    UserSettingsDataLegacy legacyData = userDao.LoadLegacySettings(userId);
                    userDao.SaveLegacySettings(UserSettingsDataHelper.UpdateLegacySettingsWithLocalSettings(legacyData, changedSettings));
                }
                else
                {
                    userDao.SaveSettings(changedSettings);
                }
            }
        }
        #endregion

        #region IRefreshable

        /// <summary>
        /// The device history retry runs on every refresh until one send succeeds, whatever the
        /// cache state.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            // We always to it first
            if (!deviceHistorySynced)
            {
                deviceHistoryTask.GetOrInvokeAsync().AsyncCall();
            }
            
            // Returns without waiting when an API download is already running, so overlapping
            // refreshes do not stack.
            if (requestInProgress)
            {
                return;
            }

            if (!cacheSyncUser.IsExpired())
            {
                return;
            }

            if (!userRefreshCheck.CheckRetry())
            {
                return;
            }

            // Only a successful download resets the backoff; a null result keeps counting toward
            // the next retry delay.
            UserData result = await cacheSyncUser.GetFreshAsync();
            if (result != null)
            {
                userRefreshCheck.Reset();
            }
        }

        #endregion

        #region Caching

        private UserData GetUserFromCache()
        {
            lock (userLock)
            {
                return user;
            }
        }

        private async Task<UserData> GetUserFromApi()
        {
            // Cleared when the download finishes, whether it returns or throws.
            requestInProgress = true;
            try
            {
                return await DoGetUserFromApi().ConfigureAwait(false);
            }
            finally
            {
                requestInProgress = false;
            }
        }

        private async Task<UserData> DoGetUserFromApi()
        {
            UserData downloadedUser = await new ApiOperationGetUser().SendAsync().ConfigureAwait(false);
            if (downloadedUser == null)
            {
                return null;
            }

            // A response for a different account is discarded rather than overwriting the cached
            // user.
            if (downloadedUser.Id != userId)
            {
                Log.Error($"Downloaded user has wrong logged user id: {userId}, downloaded id: {downloadedUser.Id}");
                return null;
            }

            bool updateServerWithLocalValues = false;

            lock (userLock)
            {
                //If the user is somehow logged in on another device and made changes in the meantime, we need to update the server with the values that differ from the local device
                // we discard only user own settings (through profile data)
                if (user != null && user.LastUpdate > downloadedUser.LastUpdate)
                {
                    UpdateFreshUserWithLocalData(downloadedUser);
                    updateServerWithLocalValues = true;
                }

                user = downloadedUser;
                userDao.Save(user);
            }
            
            // Send just part of the user (where we don't have better information)
            if (updateServerWithLocalValues)
            {
                // Runs outside the lock, because the send only takes userLock again after the
                // network call returns.
                SendUserUpdate(user).AsyncCall();
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"User {userId} refreshed.");
            }

            messenger.PublishOnCurrentThread(new UserRefreshedMessage(user));

            return user;
        }

        private void UpdateFreshUserWithLocalData(UserData freshUser)
        {    //May not be required, because we don't really need it, however just to be sure for example if software is downgraded and user has stored the data into db with old structure

            freshUser.Gender = user.Gender;
            freshUser.Weight = user.Weight;
            freshUser.Height = user.Height;
            freshUser.Ftp = user.Ftp;
            freshUser.SkinColor = user.SkinColor;
            freshUser.JerseyId = user.JerseyId;
            freshUser.JerseyColor = user.JerseyColor;
            freshUser.DashboardTutorialCompleted = user.DashboardTutorialCompleted;
            freshUser.RideTutorialCompleted = user.RideTutorialCompleted;
        }

        #endregion

        private async Task SendUserUpdate(UserData updateUser)
        {
            var result = await new ApiOperationPutUser(updateUser).SendAsync().ConfigureAwait(false);

            // a negative value means error
            if (result <= 0)
            {
                return;
            }

            lock (userLock)
            {
                // The user could be changed or synced from the server in the meantime.
                // This is the threshold for overwriting the changes from another device.
                if (user.LastUpdate != updateUser.LastUpdate)
                {
                    return;
                }
                // The server's returned value becomes the new LastUpdate, so both sides compare
                // against the same timestamp.
                user.LastUpdate = result;
                userDao.Save(user);
            }
        }

        void IHandle<DeviceAdapterStateChangedMessage>.Handle(DeviceAdapterStateChangedMessage message)
        {
            if (message.ConnectionInterface == ConnectionInterface.ANT && message.State == DeviceAdapterState.On)
            {
                // Returning false once the ANT flag is set avoids writing the settings again on
                // every adapter switch-on.
                SaveIf((UserSettingsDataLocal s) =>
                {
                    if (s.AntEverUsed)
                    {
                        return false;
                    }
                    return s.AntEverUsed = true;
                });
            }
        }

        private async Task<bool> SendDeviceHistoryAsync()
        {
            try
            {
                // The flag is set only from the result, so a failed or false send is retried on
                // the next refresh.
                deviceHistorySynced = await new SetUserDeviceHistoryApiGatewayOperation(platformMethods.DeviceId(), platformMethods.MachineName()).SendAsync(requestManager, QueueId.ServiceRequests);
                return deviceHistorySynced;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to send user device history");
                return false;
            }
        }

        void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (message?.State != ActivityUploadState.Success)
                return;
            //Workaround to refresh fluffy. After finish activity we should get new data from the server. The vo2max cache didn't expire because last update persisted in the server is always < last update sync date here until we wait two hours
            //Perhaps the best way is to track the vo2max in the local db, however since this is used only in the fluffy, the added 30 seconds is only as overhead when returning from the ride. therefore it won't affect the UX
            cacheSyncUser.SetExpiration(DateTime.UtcNow.AddSeconds(30));
        }
        #region Methods for mapping Settings

        /// <summary>
        /// Loads and return the local settings for current user. depending of the type of settings use (local / cloud) the local settings are either loaded from the legacy column or new table
        /// When loading user the first time, no row exists in the local db and creates it
        /// </summary>
        /// <returns></returns>
        private UserSettingsDataLocal LoadLocalSettings()
        {
            
            if (UserSettingsDataHelper.ShouldUseLocalStorageForUserSettings(buildConfig))
            {
                return UserSettingsDataHelper.MapLegacySettingToLocal(userDao.LoadLegacySettings(userId));
            }

            // The true argument creates the settings row when none exists yet for this user.
            return userDao.LoadSettings(userId, true);
        }

        /// <summary>
        /// Method is called whenever the remote settings are changed in the firebase
        /// For remote settings new row must exist, therefore when setting the value, we can just override it
        /// </summary>
        /// <param name="document"></param>
        private void FirebaseFirestoreDatabase_SettingsChanged(object sender, DocumentSnapshot document)
        {
            UserSettingsDataRemote changedSettings = DocumentToUserSettingsData(document);

            lock (settingsRemoteLock)
            {
                // Accepts a snapshot only when it belongs to this user or matches the cached
                // settings Id; null snapshots and ones for other users are ignored.
                if (settingsRemote == null && changedSettings != null && changedSettings.Id == userId)
                {
                    this.settingsRemote = changedSettings;
                }
                else if (changedSettings != null && settingsRemote?.Id == changedSettings.Id)
                {
                    settingsRemote = changedSettings;
                }
            }
        }

        #endregion
        
        #region New Method

        /// <summary>
        /// Maps Firestore document object to the UserSettingsDataRemote model
        /// Because model inside Firestore is same as in EF core DB, we just directly deserialize the object
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private static UserSettingsDataRemote DocumentToUserSettingsData(DocumentSnapshot document)
        {
            // Converts through a JSON round trip, so field names in the document must match the
            // model's JSON names.
            return JsonConvert.DeserializeObject<UserSettingsDataRemote>(
                JsonConvert.SerializeObject(document.ToDictionary(ServerTimestampBehavior.None)));
        }

        /// <summary>
        /// Converts dictionary of key value pair to ExpandoObject which is expected to pass to firestore database
        /// </summary>
        /// <param name="changedAttributes"></param>
        /// <returns></returns>
        private static ExpandoObject ToExpandoObject(Dictionary<string, object> changedAttributes)
        {
            // Converts through JSON so that nested values become plain nested objects that
            // Firestore accepts.
            string json = JsonConvert.SerializeObject(changedAttributes);
            return JsonConvert.DeserializeObject<ExpandoObject>(json);
        }
        #endregion
    }
}
