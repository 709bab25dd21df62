/*
 * Creates remote storage objects that share one Firebase app provider and differ only in the root
 * folder, which is chosen from the destination type. The provider is required at construction, and
 * each CreateStorage call returns a new FirebaseRemoteStorage.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Firebase;

namespace Sydenor.Backend.Network.Storage
{
    [UsedImplicitly]
    public class FirebaseRemoteStorageFactory : IRemoteStorageFactory
    {
        private const string SydenorAppRootDirectory = "sydenor_app";
        private const string TrainingActivityMediaDirectory = "activity_media";
        private const string TrainingSessionMediaDirectory = "session_media";
        private readonly IFirebaseAppProvider firebaseAppProvider;

        public FirebaseRemoteStorageFactory(IFirebaseAppProvider firebaseAppProvider)
        {
            // A null provider throws ArgumentNullException here rather than failing later inside a
            // storage call.
            this.firebaseAppProvider =
                firebaseAppProvider ?? throw new ArgumentNullException(nameof(firebaseAppProvider));
        }

        /// <summary>
        /// Each destination gets its own folder under the app root, for example
        /// "sydenor_app/activity_media". Unknown types fall back to the root folder.
        /// </summary>
        public IRemoteStorage CreateStorage(StorageDestinationType destinationType)
        {
            var rootDirectory = destinationType switch
            {
                StorageDestinationType.TrainingActivityMedia => $"{SydenorAppRootDirectory}/{TrainingActivityMediaDirectory}",
                StorageDestinationType.TrainingSessionMedia => $"{SydenorAppRootDirectory}/{TrainingSessionMediaDirectory}",
                _ => SydenorAppRootDirectory,
            };

            return new FirebaseRemoteStorage(firebaseAppProvider, rootDirectory);
        }
    }
}
