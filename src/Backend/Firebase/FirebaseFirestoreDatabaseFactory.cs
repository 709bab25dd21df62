/*
 * Builds Firestore document wrappers for a given collection and document id, all sharing one app
 * provider checked for null at construction. Each call returns a new instance that starts its own
 * initialisation and listener.
 */
using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Firebase
{
    [UsedImplicitly]
    public class FirebaseFirestoreDatabaseFactory : IFirebaseFirestoreDatabaseFactory
    {
        private readonly IFirebaseAppProvider firebaseAppProvider;

        public FirebaseFirestoreDatabaseFactory(IFirebaseAppProvider firebaseAppProvider)
        {
            this.firebaseAppProvider = firebaseAppProvider ?? throw new ArgumentNullException(nameof(firebaseAppProvider));
        }

        public IFirebaseFirestoreDatabase Create(string collection, string documentId)
        {
            return new FirebaseFirestoreDatabase(firebaseAppProvider, collection, documentId);
        }
    }
}
