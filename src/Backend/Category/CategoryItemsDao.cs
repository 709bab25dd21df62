/*
 * Persists one user's category items of one type as a single JSON dictionary keyed by item id.
 * Each call loads the whole dictionary, changes it and writes it back. After every save,
 * SavedEvent listeners receive the full dictionary, and the save methods return its item count.
 * The overload that takes a category id also brings each item's category membership in line with
 * the latest list for that category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Category
{
    public class CategoryItemsDao<T> : BaseDao where T : CategoryItemDataBase, new()
    {
        private readonly string type;

        private readonly int userId;
        /// <summary>
        /// Raised through ExceptionUtils.SafeInvoke after every SaveInternal, with this DAO as
        /// sender and the saved dictionary.
        /// </summary>
        private WeakEvent<EventHandler<Dictionary<int, T>>> savedEvent;

        public event EventHandler<Dictionary<int, T>> SavedEvent
        {
            add => this.savedEvent += value;
            remove => this.savedEvent -= value;
        }

        public CategoryItemsDao(int userId, string type, IStorageManager storage = null) : base(storage)
        {
            this.userId = userId;
            this.type = type;
        }

        public int AddOrUpdate(T data)
        {
            Dictionary<int, T> loaded = LoadInternal();

            // An item whose id is already stored replaces the stored item entirely.
            loaded[data.Id] = data;

            return SaveInternal(loaded);
        }

        public int AddOrUpdate(IEnumerable<T> data)
        {
            Dictionary<int, T> loaded = LoadInternal();

            foreach (T t in data)
            {
                loaded[t.Id] = t;
            }

            return SaveInternal(loaded);
        }

        /// <summary>
        /// Items in data gain categoryId and keep the categories of their stored versions. Stored
        /// items that are absent from data lose categoryId. Example: stored item 5 in categories
        /// [1,2], after a refresh of category 1 that lacks item 5, ends up in [2].
        /// </summary>
        public int AddOrUpdate(IEnumerable<T> data, int categoryId)
        {
            Dictionary<int, T> loaded = LoadInternal();

            foreach (T t in data)
            {
                if (t.Categories == null)
                {
                    t.Categories = new List<int>();
                }

                if (!t.Categories.Contains(categoryId))
                {
                    t.Categories.Add(categoryId);
                }

                if (loaded.TryGetValue(t.Id, out T loadedData))
                {
                    if (loadedData.Categories != null)
                    {
                        // Union keeps the incoming order first and drops duplicates, so [3] merged
                        // with a stored [1,3] becomes [3,1].
                        t.Categories = t.Categories.Union(loadedData.Categories).ToList();
                    }
                }

                loaded[t.Id] = t;
            }

            foreach (KeyValuePair<int, T> pair in loaded)
            {
                if (pair.Value.Categories != null && pair.Value.Categories.Contains(categoryId))
                {
                    if (!data.Any(x => x.Id == pair.Key))
                    {
                        loaded[pair.Key].Categories.Remove(categoryId);
                    }
                }
            }

            return SaveInternal(loaded);
        }

        public virtual int Delete(Func<T, bool> filter = null)
        {
            Dictionary<int, T> loaded = LoadInternal();

            // A null filter clears every item; RemoveAll relies on this.
            if (filter == null)
            {
                loaded.Clear();
            }
            else
            {
                // The ids are copied into a list first so that the dictionary is not modified
                // while it is being enumerated.
                foreach (int id in loaded.Values.Where(filter).Select(d => d.Id).ToList())
                {
                    loaded.Remove(id);
                }
            }

            return SaveInternal(loaded);
        }

        public override void RemoveAll() => Delete();

        public List<T> Load(Func<T, bool> filter = null) =>
            filter != null
                ? LoadInternal().Values.Where(filter).ToList()
                : LoadInternal().Values.ToList();

        /// <summary>
        /// Returns default, which is null for these class items, when the id is not stored.
        /// </summary>
        public T Load(int id) => LoadInternal().GetValueOrDefault(id);

        protected int SaveInternal(Dictionary<int, T> data)
        {
            storage.SaveJson(GetKey(), data);
            ExceptionUtils.SafeInvoke(savedEvent, new object[] { this, data });
            return data.Count;
        }

        /// <summary>
        /// A missing entry loads as an empty dictionary instead of null.
        /// </summary>
        protected Dictionary<int, T> LoadInternal() => storage.LoadJson<Dictionary<int, T>>(GetKey()) ?? new Dictionary<int, T>();

        /// <summary>
        /// The type string is passed to CreateUserKey for both parts that follow the user id.
        /// </summary>
        public string GetKey() => StorageManager.CreateUserKey(this.userId, type, this.type);
    }
}
