/*
 * Keeps one Firestore document in step with the app: it merges settings into the document and
 * raises DocumentCallback whenever the document changes. The constructor starts an initialisation
 * task and then Subscribe, which waits for it through CheckInitAsync and attaches a snapshot
 * listener. Subscribe and AddOrUpdateDocument both return silently when initialisation fails, so a
 * failed setup leaves no listener and drops writes. Dispose stops the listener.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Firebase.Firestore;
using Sydenor.Backend.Firebase.Exceptions;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Utils.Threading;

namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Firebase implementation for fire store database.
    /// </summary>
    public class FirebaseFirestoreDatabase : IFirebaseFirestoreDatabase, IDisposable
    {
        private readonly IFirebaseAppProvider firebaseAppProvider;
        private readonly string collection;
        private readonly string documentId;
        private readonly OnlyOneTask<FirebaseFirestore> initTask;

        private FirebaseFirestore database;
        /// <summary>
        /// Null until Subscribe attaches the listener, and null again after Dispose.
        /// </summary>
        private ListenerRegistration listenerRegistration;

        public event EventHandler<DocumentSnapshot> DocumentCallback;

        public FirebaseFirestoreDatabase(IFirebaseAppProvider firebaseAppProvider, string collection, string documentId)
        {
            this.firebaseAppProvider = firebaseAppProvider ?? throw new ArgumentException("IFirebaseAppProvider is null.");
            this.collection = collection;
            this.documentId = documentId;

            this.initTask = new OnlyOneTask<FirebaseFirestore>(InitAsync);
            this.initTask.GetOrInvokeAsync().AsyncCall();

            // The listener is attached in the background once Firestore is ready. If
            // initialisation fails, no listener is registered.
            Subscribe();
        }

        /// <summary>
        /// Runs as async void so the constructor returns at once; initialisation exceptions are
        /// swallowed here instead of reaching the caller.
        /// </summary>
        private async void Subscribe()
        {
            try
            {
                await CheckInitAsync();
            }
            catch (Exception)
            {
                return;
            }

            var documentReference = GetDocumentReference();
            // Each snapshot of the document is handed to OnSettingsChanged.
            listenerRegistration = documentReference.Listen(OnSettingsChanged);
        }

        private async Task<FirebaseFirestore> InitAsync()
        {
            database = FirebaseFirestore.GetInstance(await firebaseAppProvider.GetFirebaseAppAsync());
            return database;
        }

        /// <summary>
        /// The caller cannot await completion, and the write is skipped without notice when
        /// Firestore is unavailable.
        /// </summary>
        public async void AddOrUpdateDocument(ExpandoObject settings)
        {
            try
            {
                await CheckInitAsync();
            }
            catch (Exception)
            {
                return;
            }

            // MergeAll updates only the fields present in settings and keeps the rest of the
            // document; the write task is started but not awaited.
            GetDocumentReference().SetAsync(settings, SetOptions.MergeAll).AsyncCall();
        }

        /// <summary>
        /// Needs database to be set, so it runs only after CheckInitAsync has passed.
        /// </summary>
        private DocumentReference GetDocumentReference()
        {
            return database.Collection(collection).Document(documentId);
        }

        private async Task CheckInitAsync()
        {
            if (database != null)
            {
                return;
            }

            await initTask.AwaitIfRunningAsync();
            if (firebaseAppProvider.InitializeStatus != FirebaseInitStatus.Initialized)
            {
                throw new FirebaseInitException(firebaseAppProvider.InitializeStatus, message: $"{nameof(FirebaseFirestore)} cannot be initialized.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A call with disposing false does nothing. Clearing the registration after stopping it
        /// makes a repeated Dispose skip the stop.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            listenerRegistration?.Stop();
            listenerRegistration = null;
        }

        /// <summary>
        /// Subclasses can override this to change how snapshots are handled before or instead of
        /// raising the event.
        /// </summary>
        protected virtual void OnSettingsChanged(DocumentSnapshot document)
        {
            DocumentCallback?.Invoke(this, document);
        }
    }
}
