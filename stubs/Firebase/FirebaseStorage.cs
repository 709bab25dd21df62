// Stand-in for Firebase.Storage: a file store whose uploads are answered with the path and MD5
// hash as the service does. Nothing reads a file back, so the bytes are not kept.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    /// <summary>
    /// Metadata given with an upload.
    /// </summary>
    public class MetadataChange
    {
        public string ContentType { get; set; }

        public IDictionary<string, string> CustomMetadata { get; set; }
    }

    /// <summary>
    /// Metadata of a stored file.
    /// </summary>
    public class StorageMetadata
    {
        internal StorageMetadata(string path, string md5Hash)
        {
            Path = path;
            Md5Hash = md5Hash;
        }

        /// <summary>
        /// The full path in the bucket, e.g. "logs/2/a/x.json".
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Base64 MD5 of the stored bytes.
        /// </summary>
        public string Md5Hash { get; }
    }

    /// <summary>
    /// The files of one app's bucket.
    /// </summary>
    public sealed class FirebaseStorage
    {
        private static readonly Dictionary<FirebaseApp, FirebaseStorage> Instances = new Dictionary<FirebaseApp, FirebaseStorage>();

        private FirebaseStorage()
        {
            RootReference = new StorageReference(this, string.Empty);
        }

        public StorageReference RootReference { get; }

        /// <summary>
        /// The same store for every call with the same app.
        /// </summary>
        public static FirebaseStorage GetInstance(FirebaseApp app)
        {
            lock (Instances)
            {
                if (!Instances.TryGetValue(app, out FirebaseStorage instance))
                {
                    instance = new FirebaseStorage();
                    Instances.Add(app, instance);
                }

                return instance;
            }
        }

        internal StorageMetadata Put(string path, byte[] bytes)
        {
            using (MD5 hasher = MD5.Create())
            {
                return new StorageMetadata(path, Convert.ToBase64String(hasher.ComputeHash(bytes)));
            }
        }
    }

    /// <summary>
    /// A path in the bucket.
    /// </summary>
    public sealed class StorageReference
    {
        private readonly FirebaseStorage storage;
        private readonly string path;

        internal StorageReference(FirebaseStorage storage, string path)
        {
            this.storage = storage;
            this.path = path;
        }

        /// <summary>
        /// The path below this one; slashes at either end of the part are dropped.
        /// </summary>
        public StorageReference Child(string pathString)
        {
            string part = (pathString ?? string.Empty).Trim('/');
            if (part.Length == 0)
            {
                return this;
            }

            return new StorageReference(storage, path.Length == 0 ? part : path + "/" + part);
        }

        /// <summary>
        /// Uploads the bytes to this path, replacing a file already there.
        /// </summary>
        public Task<StorageMetadata> PutBytesAsync(byte[] bytes, MetadataChange customMetadata)
        {
            return Task.FromResult(storage.Put(path, bytes));
        }
    }
}
