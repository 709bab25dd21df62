// Stand-in for Firebase.Firestore: a document database kept on this machine in "FirebaseFirestore.json"
// under Application.persistentDataPath, so documents last from one start to the next. Writes merge into
// the stored document and every listener of that document is called with the new snapshot, as the real
// service does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Firebase.Firestore
{
    /// <summary>
    /// How server timestamps that are not yet set are read; this store has none.
    /// </summary>
    public enum ServerTimestampBehavior
    {
        None
    }

    /// <summary>
    /// How a write treats the fields already stored.
    /// </summary>
    public sealed class SetOptions
    {
        private SetOptions()
        {
        }

        /// <summary>
        /// The written fields are merged into the document (maps field by field); other fields stay.
        /// </summary>
        public static SetOptions MergeAll { get; } = new SetOptions();
    }

    /// <summary>
    /// The documents of one app, by path "collection/document".
    /// </summary>
    public sealed class FirebaseFirestore
    {
        private static readonly Dictionary<FirebaseApp, FirebaseFirestore> Instances = new Dictionary<FirebaseApp, FirebaseFirestore>();

        private readonly object sync = new object();
        private readonly Dictionary<string, Dictionary<string, object>> documents = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, List<ListenerRegistration>> listeners = new Dictionary<string, List<ListenerRegistration>>();

        /// <summary>
        /// Reads the documents kept by earlier runs.
        /// </summary>
        private FirebaseFirestore()
        {
            if (File.Exists(FilePath))
            {
                foreach (KeyValuePair<string, ExpandoObject> document in JsonConvert.DeserializeObject<Dictionary<string, ExpandoObject>>(File.ReadAllText(FilePath)))
                {
                    documents.Add(document.Key, (Dictionary<string, object>)Copy(document.Value));
                }
            }
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "FirebaseFirestore.json");

        /// <summary>
        /// The same database for every call with the same app.
        /// </summary>
        public static FirebaseFirestore GetInstance(FirebaseApp app)
        {
            lock (Instances)
            {
                if (!Instances.TryGetValue(app, out FirebaseFirestore instance))
                {
                    instance = new FirebaseFirestore();
                    Instances.Add(app, instance);
                }

                return instance;
            }
        }

        public CollectionReference Collection(string path)
        {
            return new CollectionReference(this, path);
        }

        internal Task Set(string path, object data)
        {
            Dictionary<string, object> fields = ToFields(data);
            List<ListenerRegistration> toCall;
            DocumentSnapshot snapshot;
            lock (sync)
            {
                if (!documents.TryGetValue(path, out Dictionary<string, object> stored))
                {
                    stored = new Dictionary<string, object>();
                    documents.Add(path, stored);
                }

                Merge(stored, fields);
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(documents, Formatting.Indented));
                snapshot = SnapshotOf(path);
                toCall = listeners.TryGetValue(path, out List<ListenerRegistration> list) ? list.ToList() : new List<ListenerRegistration>();
            }

            foreach (ListenerRegistration registration in toCall)
            {
                registration.Deliver(snapshot);
            }

            return Task.CompletedTask;
        }

        internal ListenerRegistration Listen(string path, Action<DocumentSnapshot> callback)
        {
            var registration = new ListenerRegistration(this, path, callback, SynchronizationContext.Current);
            DocumentSnapshot snapshot;
            lock (sync)
            {
                if (!listeners.TryGetValue(path, out List<ListenerRegistration> list))
                {
                    list = new List<ListenerRegistration>();
                    listeners.Add(path, list);
                }

                list.Add(registration);
                snapshot = SnapshotOf(path);
            }

            // A new listener is told the document's state at once, even when it does not exist.
            registration.Deliver(snapshot);
            return registration;
        }

        internal void Remove(ListenerRegistration registration)
        {
            lock (sync)
            {
                if (listeners.TryGetValue(registration.Path, out List<ListenerRegistration> list))
                {
                    list.Remove(registration);
                }
            }
        }

        private DocumentSnapshot SnapshotOf(string path)
        {
            return new DocumentSnapshot(documents.TryGetValue(path, out Dictionary<string, object> stored) ? (Dictionary<string, object>)Copy(stored) : null);
        }

        private static Dictionary<string, object> ToFields(object data)
        {
            if (data is IDictionary<string, object> map)
            {
                return (Dictionary<string, object>)Copy(map);
            }

            throw new ArgumentException("A document is written from a map of field names to values.", nameof(data));
        }

        private static void Merge(Dictionary<string, object> target, Dictionary<string, object> source)
        {
            foreach (KeyValuePair<string, object> field in source)
            {
                if (field.Value is Dictionary<string, object> inner && target.TryGetValue(field.Key, out object existing) && existing is Dictionary<string, object> stored)
                {
                    Merge(stored, inner);
                }
                else
                {
                    target[field.Key] = field.Value;
                }
            }
        }

        /// <summary>
        /// Copies maps and lists deeply, so what callers hold never shares state with the store.
        /// </summary>
        private static object Copy(object value)
        {
            switch (value)
            {
                case IDictionary<string, object> map:
                    return map.ToDictionary(pair => pair.Key, pair => Copy(pair.Value));
                case string _:
                    return value;
                case IEnumerable list:
                    return list.Cast<object>().Select(Copy).ToList();
                default:
                    return value;
            }
        }
    }

    public sealed class CollectionReference
    {
        private readonly FirebaseFirestore database;
        private readonly string path;

        internal CollectionReference(FirebaseFirestore database, string path)
        {
            this.database = database;
            this.path = path;
        }

        public DocumentReference Document(string id)
        {
            return new DocumentReference(database, path + "/" + id);
        }
    }

    public sealed class DocumentReference
    {
        private readonly FirebaseFirestore database;
        private readonly string path;

        internal DocumentReference(FirebaseFirestore database, string path)
        {
            this.database = database;
            this.path = path;
        }

        public Task SetAsync(object documentData, SetOptions options)
        {
            return database.Set(path, documentData);
        }

        /// <summary>
        /// Calls back with the current snapshot and then after every change, on the
        /// synchronization context that was current here (else on the writer's thread).
        /// </summary>
        public ListenerRegistration Listen(Action<DocumentSnapshot> callback)
        {
            return database.Listen(path, callback);
        }
    }

    /// <summary>
    /// A document's fields at one moment; a document that does not exist has none.
    /// </summary>
    public sealed class DocumentSnapshot
    {
        private readonly Dictionary<string, object> fields;

        internal DocumentSnapshot(Dictionary<string, object> fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// The fields, or null when the document does not exist.
        /// </summary>
        public Dictionary<string, object> ToDictionary(ServerTimestampBehavior serverTimestampBehavior)
        {
            return fields;
        }
    }

    /// <summary>
    /// One listener of a document; Stop ends its calls.
    /// </summary>
    public sealed class ListenerRegistration
    {
        private readonly FirebaseFirestore database;
        private readonly Action<DocumentSnapshot> callback;
        private readonly SynchronizationContext context;
        private volatile bool stopped;

        internal ListenerRegistration(FirebaseFirestore database, string path, Action<DocumentSnapshot> callback, SynchronizationContext context)
        {
            this.database = database;
            Path = path;
            this.callback = callback;
            this.context = context;
        }

        internal string Path { get; }

        public void Stop()
        {
            stopped = true;
            database.Remove(this);
        }

        internal void Deliver(DocumentSnapshot snapshot)
        {
            if (context != null)
            {
                context.Post(_ => Call(snapshot), null);
            }
            else
            {
                Call(snapshot);
            }
        }

        private void Call(DocumentSnapshot snapshot)
        {
            if (!stopped)
            {
                callback(snapshot);
            }
        }
    }
}
