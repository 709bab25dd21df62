namespace Sydenor.Backend.Firebase
{
    /// <summary>
    /// Creates new instance of FirebaseFirestoreDatabase
    /// </summary>
    public interface IFirebaseFirestoreDatabaseFactory
    {
        /// <summary>
        /// Creates new instance of FirebaseFirestoreDatabase
        /// </summary>
        /// <param name="collection">collection name in firestore database</param>
        /// <param name="documentId">document id of collection</param>
        /// <returns>new instance of FirebaseFirestoreDatabase</returns>
        IFirebaseFirestoreDatabase Create(string collection, string documentId);
    }
}
