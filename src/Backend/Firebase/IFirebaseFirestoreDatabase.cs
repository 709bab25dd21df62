/*
 * Writes dynamic documents to Firestore and raises DocumentCallback with document snapshots; it
 * must be disposed.
 */
using System;
using System.Dynamic;
using Firebase.Firestore;

namespace Sydenor.Backend.Firebase
{
    public interface IFirebaseFirestoreDatabase : IDisposable
    {
        void AddOrUpdateDocument(ExpandoObject document);

        event EventHandler<DocumentSnapshot> DocumentCallback;
    }
}
