/*
 * Uploads file bytes to Firebase Storage and reports the stored path and MD5 hash. Construction
 * starts initialisation in the background. PublishAsync first awaits CheckInitAsync, which throws
 * FirebaseInitException unless the app provider reports Initialized. It then builds the object
 * path from the optional root directory, relative path and file name, and uploads with the content
 * type and any custom metadata.
 */
using System;
using Sydenor.Backend.Firebase.Exceptions;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.Utils.Threading;
using Firebase.Storage;
using Sydenor.Utils.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Firebase implementation for remote store.
    /// </summary>
    public class FirebaseRemoteStorage : IRemoteStorage
    {
        private readonly IFirebaseAppProvider firebaseAppProvider;
        /// <summary>
        /// Optional prefix; null or empty places files directly under the storage root.
        /// </summary>
        private readonly string rootDirectory;
        private readonly OnlyOneTask<FirebaseStorage> initTask;

        private FirebaseStorage storage;

        public FirebaseRemoteStorage(IFirebaseAppProvider firebaseAppProvider, string rootDirectory = null)
        {
            this.firebaseAppProvider = firebaseAppProvider ?? throw new ArgumentException("IFirebaseAppProvider is null.");
            this.rootDirectory = rootDirectory;
            this.initTask = new OnlyOneTask<FirebaseStorage>(InitAsync);
            this.initTask.GetOrInvokeAsync().AsyncCall();
        }

        public async Task<StoragePublishResult> PublishAsync(StorageFileItem fileItem)
        {
            await CheckInitAsync();

            var storageReference = GetStorageReference(fileItem);
            var metadata = new MetadataChange { ContentType = fileItem.ContentType };
            // Custom metadata is attached only when the item supplies some.
            if (fileItem.Metadata != null)
            {
                metadata.CustomMetadata = fileItem.Metadata;
            }

            var firebaseItem = await storageReference.PutBytesAsync(fileItem.Binary, metadata);
            // The returned path is the one Firebase reports for the stored object, not the
            // reference built here.
            return new StoragePublishResult { Md5Hash = firebaseItem.Md5Hash, RemoteFilePath = firebaseItem.Path };
        }

        private async Task<FirebaseStorage> InitAsync()
        {
            storage = FirebaseStorage.GetInstance(await firebaseAppProvider.GetFirebaseAppAsync());
            return storage;
        }

        private async Task CheckInitAsync()
        {
            // Fast path once storage is cached; otherwise it waits for a running init and throws
            // if the provider is not Initialized.
            if (storage != null)
            {
                return;
            }

            await initTask.AwaitIfRunningAsync();
            if (firebaseAppProvider.InitializeStatus != FirebaseInitStatus.Initialized)
            {
                throw new FirebaseInitException(firebaseAppProvider.InitializeStatus, message: $"FirebaseStorage cannot be initialized.");
            }
        }

        private StorageReference GetStorageReference(StorageFileItem fileItem)
        {
            var rootRef = storage.RootReference;
            if (!string.IsNullOrEmpty(rootDirectory))
            {
                rootRef = rootRef.Child(rootDirectory);
            }

            // For example, rootDirectory "uploads", RelativePath "a/b" and FileName "x.png" give
            // the reference uploads/a/b/x.png.
            return rootRef.Child(fileItem.RelativePath).Child(fileItem.FileName);
        }
    }
}
